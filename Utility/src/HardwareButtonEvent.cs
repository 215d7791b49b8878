/*
 * Carries which hardware button produced an event as one value.
 */
namespace Utility
{
	public struct HardwareButtonEvent
	{
		public HardwareButtonType Button;

		public HardwareButtonEvent(HardwareButtonType button)
		{
			Button = button;
		}
	}
}
