/*
 * Declares the calls a client can make on the licensing service: reads of the license key and its
 * version, both option sets, the language pack, Lcid, serial number, device type and digest, and
 * service version, plus one write, AddLicenseKey. None is marked one-way, so every call waits for
 * the service's reply.
 */
using System.ServiceModel;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.HardwareLicensing.Client.Contracts
{
    // Service contract of the hardware licensing service; the service calls back through ILicensingServiceCallback.
    [ServiceContract(CallbackContract = typeof(ILicensingServiceCallback))]
    public interface ILicensingService
    {
        /// <summary>
        /// Takes and returns nothing, so a call that completes shows only that the channel and
        /// service answered.
        /// </summary>
        [OperationContract]
        void Ping();

        [OperationContract]
        int GetLicenseKeyVersion();

        [OperationContract]
        string GetLicenseKey();

        [OperationContract]
        LicensedOptions GetLicensedOptions();

        [OperationContract]
        LicensedOptions2 GetLicensedOptions2();

        [OperationContract]
        LanguagePack GetLanguagePack();

        [OperationContract]
        uint GetLcid();

        [OperationContract]
        string GetProductSerialNumber();

        [OperationContract]
        DeviceType DeviceType();

        [OperationContract]
        string DeviceDigestJson();

        [OperationContract]
        bool AddLicenseKey(string key);

        [OperationContract]
        string ServiceVersion();
    }
}
