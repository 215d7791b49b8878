/*
 * Result of a connection attempt: service absent, not connected, or connected.
 */
namespace ZalreRia.HardwareLicensing.Client.Contracts
{
    public enum LicensingServiceState
    {
        NotInstalled,
        Closed,
        Connected
    }
}
