using System.ServiceModel;

namespace ZalreRia.HardwareLicensing.Client.Contracts
{
    // Duplex callback contract through which the service notifies its clients.
    public interface ILicensingServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnLicenseChanged();
    }
}
