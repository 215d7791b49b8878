/*
 * Opens a duplex WCF channel over a local named pipe to the licensing service and exposes the
 * resulting proxy as Service. Open builds a fresh binding, address and proxy around the caller's
 * callback on each attempt and pings the service. A failed ping discards the proxy and sleeps 250
 * ms before the next try, for up to 100 tries or until cancellation. Close tears the proxy down,
 * and aborts it when a graceful close is skipped or throws.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using ZalreRia.HardwareLicensing.Client.Contracts;

namespace ZalreRia.HardwareLicensing.Client
{
    // Connection and proxy object to use net pipes as duplex communiation protocol
    public class LicensingServiceConnection : IDisposable, ILicensingServiceConnection
    {
        /// <summary>
        /// A fixed pipe on the local machine.
        /// </summary>
        private const string EndPointAddress = "net.pipe://localhost/ZalreRia.HardwareLicensing.Service/";

        private readonly ILicensingServiceCallback _licensingServiceCallback;

        private LicensingServiceProxy _licensingService;

        private Binding _binding;

        private EndpointAddress _endPointAddress;

        public LicensingServiceConnection(ILicensingServiceCallback callback)
        {
            _licensingServiceCallback = callback;
        }

        /// <summary>
        /// Null before a successful Open and after Close.
        /// </summary>
        public ILicensingService Service => _licensingService;

        public bool Open(CancellationToken ct = default(CancellationToken))
        {
            var result = false;
            var tries = 0;
            // Cancellation is only checked between attempts, not during the ping or the sleep. The
            // 100 sleeps alone add up to 25 s, and each ping may also wait on the binding's
            // one-minute timeouts.
            while (!result && tries < 100 && !ct.IsCancellationRequested)
            {
                tries++;
                _binding = CreateBinding();
                _endPointAddress = new EndpointAddress(EndPointAddress);

                // The callback object receives the service's duplex calls for the lifetime of this
                // proxy.
                var context = new InstanceContext(_licensingServiceCallback);
                _licensingService = new LicensingServiceProxy(context, _binding, _endPointAddress);

                try
                {
                    // Ping is the only reachability check, and any exception from it counts as a
                    // failed attempt.
                    _licensingService.Ping();
                    result = true;
                }
                catch (Exception)
                {
                    // Close also nulls the proxy, so Service is null when every attempt fails.
                    Close();
                    Thread.Sleep(250);
                    continue;
                }

                break;
            }

            return result;
        }

        public void Close()
        {
            if (_licensingService == null)
            {
                return;
            }

            try
            {
                // A faulted WCF channel cannot be closed gracefully, so only Abort is used for it.
                if (_licensingService.State != CommunicationState.Faulted)
                {
                    _licensingService.Close();
                }
            }
            finally
            {
                // Runs whether Close succeeded, threw or was skipped. Nulling the proxy makes
                // later Close calls return early.
                if (_licensingService.State != CommunicationState.Closed)
                {
                    _licensingService.Abort();
                }

                _licensingService = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
            if(disposeManaged)
            {
                Close();
            }
        }

        /// <summary>
        /// A fresh binding is built for every attempt. ReceiveTimeout is infinite so the duplex
        /// session stays open while idle between calls and licence-change notifications; message
        /// sizes are capped at 64 KB.
        /// </summary>
        private static Binding CreateBinding() =>
            new NetNamedPipeBinding
            {
                CloseTimeout = TimeSpan.FromMinutes(1),
                OpenTimeout = TimeSpan.FromMinutes(1),
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(1),
                TransactionFlow = false,
                TransferMode = TransferMode.Buffered,
                TransactionProtocol = TransactionProtocol.OleTransactions,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = 512 * 1024,
                MaxBufferSize = 65536,
                MaxConnections = 10,
                MaxReceivedMessageSize = 65536,
                ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxDepth = 32,
                    MaxStringContentLength = 8192,
                    MaxArrayLength = 16384,
                    MaxBytesPerRead = 4096,
                    MaxNameTableCharCount = 16384,
                },
                Security = new NetNamedPipeSecurity
                {
                    Mode = NetNamedPipeSecurityMode.None,
                    Transport = new NamedPipeTransportSecurity { ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign }
                }
            };
    }
}
