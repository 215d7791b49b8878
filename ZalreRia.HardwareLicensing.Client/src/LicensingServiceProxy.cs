/*
 * Passes each ILicensingService call unchanged to the WCF duplex channel, so results and faults
 * come straight from the service, with no caching or retry here. The callback object inside the
 * InstanceContext given to the constructor receives the service's OnLicenseChanged notices over
 * that same channel.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using ZalreRia.HardwareLicensing.Client.Contracts;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.HardwareLicensing.Client
{
    // Duplex WCF proxy to the licensing service; each call goes through the channel.
    public class LicensingServiceProxy : DuplexClientBase<ILicensingService>, ILicensingService
    {
        /// <summary>
        /// The binding must support duplex calls for the callback contract to work; nothing here
        /// opens the channel explicitly.
        /// </summary>
        public LicensingServiceProxy(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        public void Ping() => Channel.Ping();

        public int GetLicenseKeyVersion() => Channel.GetLicenseKeyVersion();

        public string GetLicenseKey() => Channel.GetLicenseKey();

        public LicensedOptions GetLicensedOptions() => Channel.GetLicensedOptions();

        public LicensedOptions2 GetLicensedOptions2() => Channel.GetLicensedOptions2();

        public LanguagePack GetLanguagePack() => Channel.GetLanguagePack();

        public uint GetLcid() => Channel.GetLcid();

        public string GetProductSerialNumber() => Channel.GetProductSerialNumber();

        public DeviceType DeviceType() => Channel.DeviceType();

        public string DeviceDigestJson() => Channel.DeviceDigestJson();

        public bool AddLicenseKey(string key) => Channel.AddLicenseKey(key);

        public string ServiceVersion() => Channel.ServiceVersion();
    }
}
