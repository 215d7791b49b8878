/*
 * One link to the service: Open reports success, Service carries calls, Close ends it.
 */
using System.Threading;

namespace ZalreRia.HardwareLicensing.Client.Contracts
{
    public interface ILicensingServiceConnection
    {
        ILicensingService Service { get; }

        bool Open(CancellationToken ct = default(CancellationToken));

        void Close();
    }
}
