/*
 * Gives applications access to a local Windows licensing service. On construction the client looks
 * up the service controller through a provider. TryConnect then starts the service if needed,
 * waits for it to run, and opens a connection from the factory, passing the client itself as the
 * callback. A single state value (NotInstalled, Closed, Connected) is checked by every licence
 * property and by AddLicenseKey before the call is forwarded to the connection's service proxy.
 * Callers must get Connected from TryConnect before reading licence data. Close or Dispose drops
 * the connection, and change notifications from the service come in through OnLicenseChanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceProcess;
using System.Threading;
using ZalreRia.HardwareLicensing.Client.Contracts;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.HardwareLicensing.Client
{
    // This is the client to be used by the application(s) to get access to get licensing information from the hardware licensing service.
    [SuppressMessage("Microsoft.Maintainability", "CA1506: AvoidExcessiveClassCoupling", Justification = "This class is not very coupled.")]
    public class LicensingServiceClient : ILicensingServiceClient, IDisposable, ILicensingServiceCallback
    {
        // Concrete implementation for the abstraction of a service controller
        private class DefaultHardwareLicensingServiceControllerProvider : IHardwareLicensingServiceControllerProvider
        {
            /// <summary>
            /// Returns null when no installed service has exactly this name (ordinal,
            /// case-sensitive comparison), which the client constructor turns into the NotInstalled
            /// state.
            /// </summary>
            public IServiceController GetHardwareLicensingServiceController()
            {
                // Try to access the service via its name
                var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "ZalreRiaLicensingService");
                return service == null ? null : new ServiceControllerWrapper(service);
            }

            // Wrapper class around the ServiceController class.
            // The default use the ServiceController of .NET Framework,
            // Conceptually, this class is not necessary, since the .NET
            // ServiceController would be sufficient per se.
            private class ServiceControllerWrapper : IServiceController
            {
                private readonly ServiceController _controller;

                public ServiceControllerWrapper(ServiceController controller)
                {
                    _controller = controller;
                }

                public bool IsRunning => _controller.Status == ServiceControllerStatus.Running;

                public void Start()
                {
                    // ServiceController.Start only requests the start and returns without waiting;
                    // StartServiceIfNecessary does the waiting.
                    _controller.Start();
                }
            }
        }

        // Concrete connection factory
        private class DefaultConnectionFactory : ILicensingServiceConnectionFactory
        {
            /// <summary>
            /// Each call builds a new, unopened connection bound to the given callback; TryConnect
            /// opens it.
            /// </summary>
            public ILicensingServiceConnection CreateConnection(ILicensingServiceCallback callback) => new LicensingServiceConnection(callback);
        }

        /// <summary>
        /// Assigned only in the constructor, so a service installed after this client was built is
        /// not picked up by this instance.
        /// </summary>
        private readonly IServiceController _serviceController;

        private readonly ILicensingServiceConnectionFactory _connectionFactory;

        /// <summary>
        /// Set to a non-null value only when the last Open succeeded; cleared by Close and by a
        /// failed open.
        /// </summary>
        private ILicensingServiceConnection _connection;

        private LicensingServiceState _state;

        public LicensingServiceClient() : this(new DefaultHardwareLicensingServiceControllerProvider(), new DefaultConnectionFactory())
        {
        }

        /// <summary>
        /// The provider is queried once here. A null controller fixes the state at NotInstalled,
        /// which TryConnect and Close both preserve.
        /// </summary>
        public LicensingServiceClient(IHardwareLicensingServiceControllerProvider hardwareLicensingServiceProvider, ILicensingServiceConnectionFactory connectionFactory)
        {
            if (hardwareLicensingServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(hardwareLicensingServiceProvider));
            }

            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _state = LicensingServiceState.Closed;
            _serviceController = hardwareLicensingServiceProvider.GetHardwareLicensingServiceController();

            if (_serviceController == null)
            {
                _state = LicensingServiceState.NotInstalled;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "byte", Justification = "Helper property to get information about the installation state")]
        public bool ServiceIsInstalled => _state != LicensingServiceState.NotInstalled;

        /// <summary>
        /// Only the Closed state attempts a connection. Connected is returned as is without
        /// re-opening, and NotInstalled is returned immediately.
        /// </summary>
        public LicensingServiceState TryConnect(CancellationToken ct = default(CancellationToken))
        {
            if (_state != LicensingServiceState.Closed)
            {
                return _state;
            }

            try
            {
                // Returns false when not installed or when the wait was cancelled or timed out before
                // the service reached Running; the state stays Closed in the second case, so a later
                // call can retry.
                if (!StartServiceIfNecessary(ct))
                {
                    return _state;
                }

                // Passing this as the callback lets service notifications reach OnLicenseChanged.
                _connection = _connectionFactory.CreateConnection(this);
                // Open retries internally and returns false when no ping succeeded before its
                // attempts ran out or ct was cancelled.
                if (_connection != null && _connection.Open(ct))
                {
                    _state = LicensingServiceState.Connected;
                }
                else
                {
                    // The state stays Closed, so a later TryConnect builds a fresh connection.
                    _connection = null;
                }
            }
            catch (Exception e)
            {
                // Any exception, for example from starting the service, is written to the console
                // and swallowed. The state is only changed after a successful Open, so it is still
                // Closed here.
                Console.WriteLine(e);
            }

            return _state;
        }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Generic event")]
        public event EventHandler<EventArgs> LicenseChanged;

        /// <summary>
        /// Each licence property checks the state and then makes a synchronous call to the service.
        /// Nothing is cached, so every read is another round trip.
        /// </summary>
        public int LicenseKeyVersion
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.GetLicenseKeyVersion();
            }
        }

        public string LicenseKey
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.GetLicenseKey();
            }
        }

        public LicensedOptions LicensedOptions
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.GetLicensedOptions();
            }
        }

        public LicensedOptions2 LicensedOptions2
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.GetLicensedOptions2();
            }
        }

        public LanguagePack LanguagePack
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.GetLanguagePack();
            }
        }

        public uint Lcid
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.GetLcid();
            }
        }

        public string ProductSerialNumber
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.GetProductSerialNumber();
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.DeviceType();
            }
        }

        public string DeviceDigestJson
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.DeviceDigestJson();
            }
        }

        /// <summary>
        /// Called by the service through the duplex channel. It does nothing when no handler is
        /// attached.
        /// </summary>
        public void OnLicenseChanged()
        {
            LicenseChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns whatever the service reports for the key. The client does not validate the key
        /// or change its state.
        /// </summary>
        public bool AddLicenseKey(string key)
        {
            ThrowIfStatusIsInvalid();
            return _connection.Service.AddLicenseKey(key);
        }

        public string ServiceVersion
        {
            get
            {
                ThrowIfStatusIsInvalid();
                return _connection.Service.ServiceVersion();
            }
        }

        /// <summary>
        /// Can be called in any state, including repeatedly. It restores Closed so that TryConnect
        /// can connect again, unless no controller exists.
        /// </summary>
        public void Close()
        {
            _connection?.Close();
            _connection = null;
            _state = _serviceController == null ? LicensingServiceState.NotInstalled : LicensingServiceState.Closed;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// There is nothing unmanaged to release, so the finalizer path (false) does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                Close();
            }
        }

        /// <summary>
        /// Returns false when there is no controller. When the service is stopped, it requests a
        /// start and then waits.
        /// </summary>
        private bool StartServiceIfNecessary(CancellationToken ct)
        {
            if (_serviceController == null)
            {
                return false;
            }

            if (!_serviceController.IsRunning)
            {
                _serviceController.Start();

                // Waits at most 30 seconds, as long as Windows gives a service to start, or until
                // cancellation.
                SpinWait.SpinUntil(() => _serviceController.IsRunning || ct.IsCancellationRequested, TimeSpan.FromSeconds(30));
            }

            // The final check decides the result, so a cancelled or timed-out wait returns false
            // even though a start was requested.
            return _serviceController.IsRunning;
        }

        /// <summary>
        /// Connected passes silently. The two other states throw InvalidOperationException with
        /// distinct messages so callers can tell a missing install from a missed TryConnect.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "need to catch all exceptions")]
        private void ThrowIfStatusIsInvalid()
        {
            if (_state == LicensingServiceState.NotInstalled)
            {
                throw new InvalidOperationException("Service is not installed");
            }

            if (_state == LicensingServiceState.Closed)
            {
                throw new InvalidOperationException("Client is not connected. Call TryConnect first.");
            }
        }
    }
}
