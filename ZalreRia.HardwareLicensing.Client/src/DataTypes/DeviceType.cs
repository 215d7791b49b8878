/*
 * Device kind the service reports; None, zero, is its one named value.
 */
namespace ZalreRia.HardwareLicensing.DataTypes
{
    public enum DeviceType
    {
        None = 0
    }
}
