/*
 * Creates a connection tied to the callback object the service notifies.
 */
namespace ZalreRia.HardwareLicensing.Client.Contracts
{
    public interface ILicensingServiceConnectionFactory
    {
        ILicensingServiceConnection CreateConnection(ILicensingServiceCallback callback);
    }
}
