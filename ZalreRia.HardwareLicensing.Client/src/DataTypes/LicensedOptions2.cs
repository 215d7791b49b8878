/*
 * A second set of licensed option bits, read by its own call; None is zero.
 */
using System;

namespace ZalreRia.HardwareLicensing.DataTypes
{
    [Flags]
    public enum LicensedOptions2
    {
        None = 0
    }
}
