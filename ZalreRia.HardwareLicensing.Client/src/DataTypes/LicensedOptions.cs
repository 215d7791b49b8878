/*
 * Licensed option bits, combined with bitwise OR; None, zero, means no bit set.
 */
using System;

namespace ZalreRia.HardwareLicensing.DataTypes
{
    [Flags]
    public enum LicensedOptions
    {
        None = 0
    }
}
