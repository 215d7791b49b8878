/*
 * Numeric codes for the hardware service: a button-type enum and integer custom commands for jack,
 * temperature, button, switch and power suspend/resume events.
 */
namespace Utility
{
    /// <summary>
    /// Power is 1 and Home is 2.
    /// </summary>
    public enum HardwareButtonType : int
    {
        Power = 0x00000001,
        Home = 0x00000002,
    }

    public static class HardwareServiceCustomCommands
    {
        /// <summary>
        /// The commands run consecutively from 0x81 to 0x8B, eleven values in all, and each is
        /// distinct so a receiver can tell the events apart.
        /// </summary>
        public const int JACKINSERTEDCOMMAND = 0x00000081;
        public const int JACKREMOVEDCOMMAND = 0x00000082;
        public const int HIGHTEMPERATURECOMMAND = 0x00000083;
        public const int CRITICALTEMPERATURECOMMAND = 0x00000084;
        public const int SHUTDOWNTEMPERATURECOMMAND = 0x00000085;
        public const int HOMEBUTTONPRESSEDCOMMAND = 0x00000086;
        public const int POWERBUTTONPRESSEDCOMMAND = 0x00000087;
        public const int SWITCH1PRESSEDCOMMAND = 0x00000088;
        public const int SWITCH2PRESSEDCOMMAND = 0x00000089;
        public const int SIGNALPOWERSUSPENDCOMMAND = 0x0000008A;
        public const int SIGNALPOWERRESUMECOMMAND = 0x0000008B;
    }
}
