/*
 * Exposes the service's reads as properties and AddLicenseKey as a method, with TryConnect to
 * reach the service and Close to drop the link. The tests expect the properties to throw
 * InvalidOperationException until TryConnect returns Connected, and LicenseChanged to be raised
 * with the client as sender.
 */
using System;
using System.Threading;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.HardwareLicensing.Client.Contracts
{
    // What applications use to read licensing information from the hardware licensing service.
    public interface ILicensingServiceClient
    {
        bool ServiceIsInstalled { get; }

        LicensingServiceState TryConnect(CancellationToken ct = default(CancellationToken));

        event EventHandler<EventArgs> LicenseChanged;

        int LicenseKeyVersion { get; }

        string LicenseKey { get; }

        LicensedOptions LicensedOptions { get; }

        LicensedOptions2 LicensedOptions2 { get; }

        LanguagePack LanguagePack { get; }

        uint Lcid { get; }

        string ProductSerialNumber { get; }

        DeviceType DeviceType { get; }

        string DeviceDigestJson { get; }

        bool AddLicenseKey(string key);

        string ServiceVersion { get; }

        void Close();
    }
}
