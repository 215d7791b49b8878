/*
 * Language pack the service reports; None, zero, is its one named value.
 */
namespace ZalreRia.HardwareLicensing.DataTypes
{
    public enum LanguagePack
    {
        None = 0
    }
}
