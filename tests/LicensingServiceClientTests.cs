/*
 * Drives LicensingServiceClient against one fake that plays controller provider, service
 * controller, connection factory, connection and service at once, so every effect of the client
 * shows up as flags and counters on that single object. The cases cover a missing service,
 * starting a stopped one, a service that never runs, a failed Open followed by a retry, the
 * license-changed callback, and closing then reconnecting. Each test builds its own fake and
 * client, so no state carries over.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZalreRia.HardwareLicensing.Client;
using ZalreRia.HardwareLicensing.Client.Contracts;
using ZalreRia.HardwareLicensing.DataTypes;
using Xunit;

namespace Tests
{
    public class LicensingServiceClientTests
    {
        [Fact]
        public void ServiceNotInstalled_TryConnectReturnsNotInstalled_AndPropertiesThrow()
        {
            var host = new FakeLicensingHost { Installed = false };
            // The one fake fills both constructor arguments.
            var client = new LicensingServiceClient(host, host);

            Assert.False(client.ServiceIsInstalled);
            Assert.Equal(LicensingServiceState.NotInstalled, client.TryConnect());
            // With no controller, reads throw InvalidOperationException instead of returning
            // defaults, and no connection is ever created.
            Assert.Throws<InvalidOperationException>(() => client.LicenseKey);
            Assert.Equal(0, host.ConnectionsCreated);
        }

        [Fact]
        public void TryConnect_StartsAStoppedService_AndReadsWhatTheServiceReturns()
        {
            var host = new FakeLicensingHost();
            var client = new LicensingServiceClient(host, host);

            Assert.True(client.ServiceIsInstalled);
            Assert.Equal(LicensingServiceState.Connected, client.TryConnect());
            // Running starts false, so seeing it true here shows TryConnect called Start and did
            // not return before the fake's delayed start landed.
            Assert.True(host.Running);
            // Each fake call returns a distinct value, so every property is shown to come from its
            // own service call.
            Assert.Equal(3, client.LicenseKeyVersion);
            Assert.Equal("KEY-1", client.LicenseKey);
            Assert.Equal((LicensedOptions)5, client.LicensedOptions);
            Assert.Equal((LicensedOptions2)6, client.LicensedOptions2);
            Assert.Equal((LanguagePack)7, client.LanguagePack);
            Assert.Equal(1053u, client.Lcid);
            Assert.Equal("SN-42", client.ProductSerialNumber);
            Assert.Equal((DeviceType)2, client.DeviceType);
            Assert.Equal("{\"device\":1}", client.DeviceDigestJson);
            Assert.Equal("2.1", client.ServiceVersion);
            // The key must reach the service unchanged and the service's result must come back.
            Assert.True(client.AddLicenseKey("KEY-2"));
            Assert.Equal("KEY-2", host.AddedKey);
        }

        [Fact]
        public void ServiceThatNeverReachesRunning_TryConnectGivesUpAndStaysClosed()
        {
            var host = new FakeLicensingHost { StartsRunning = false };
            var client = new LicensingServiceClient(host, host);

            // TryConnect runs on a worker so the test can bound it: it must give up by itself
            // within 60 seconds, and with the service never running, no connection is created.
            Task<LicensingServiceState> connecting = Task.Run(() => client.TryConnect());

            Assert.True(connecting.Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal(LicensingServiceState.Closed, connecting.Result);
            Assert.Equal(0, host.ConnectionsCreated);
        }

        [Fact]
        public void ConnectionThatFailsToOpen_LeavesTheClientClosed_AndALaterTryConnectConnects()
        {
            var host = new FakeLicensingHost { Running = true };
            // Only the first Open fails; once the queue is empty, Open succeeds.
            host.OpenResults.Enqueue(false);
            var client = new LicensingServiceClient(host, host);

            // A failed Open leaves the client closed so reads throw, yet it does not block the
            // retry, which connects.
            Assert.Equal(LicensingServiceState.Closed, client.TryConnect());
            Assert.Throws<InvalidOperationException>(() => client.ServiceVersion);
            Assert.Equal(LicensingServiceState.Connected, client.TryConnect());
            Assert.Equal("2.1", client.ServiceVersion);
        }

        [Fact]
        public void LicenseChangedCallback_RaisesLicenseChangedWithTheClientAsSender()
        {
            var host = new FakeLicensingHost();
            var client = new LicensingServiceClient(host, host);
            object sender = null;
            client.LicenseChanged += (s, e) => sender = s;
            client.TryConnect();

            // The test fires the callback the client gave to CreateConnection, as the service
            // would.
            host.Callback.OnLicenseChanged();

            // The sender is the client itself, not the callback object the service called.
            Assert.Same(client, sender);
        }

        [Fact]
        public void Close_ClosesTheConnection_AndTryConnectConnectsAgain()
        {
            var host = new FakeLicensingHost();
            var client = new LicensingServiceClient(host, host);
            client.TryConnect();

            // Close must close the open connection once and make reads throw again.
            client.Close();

            Assert.Equal(1, host.ConnectionsClosed);
            Assert.Throws<InvalidOperationException>(() => client.LicenseKey);
            // Reconnecting creates a second connection, and Dispose closes it, taking the closed
            // count to 2.
            Assert.Equal(LicensingServiceState.Connected, client.TryConnect());
            Assert.Equal(2, host.ConnectionsCreated);
            client.Dispose();
            Assert.Equal(2, host.ConnectionsClosed);
        }

        /// <summary>
        /// The Windows service, its controller and the named-pipe connection to it, in one test double.
        /// </summary>
        private class FakeLicensingHost : IHardwareLicensingServiceControllerProvider, IServiceController,
            ILicensingServiceConnectionFactory, ILicensingServiceConnection, ILicensingService
        {
            /// <summary>
            /// Volatile because Start's continuation writes it on a pool thread while the client
            /// may be polling IsRunning on another.
            /// </summary>
            private volatile bool _running;

            public bool Installed { get; set; } = true;
            public bool Running { get => _running; set => _running = value; }
            public bool StartsRunning { get; set; } = true;
            /// <summary>
            /// Results for successive Open calls, first in first out; once empty, Open returns
            /// true.
            /// </summary>
            public Queue<bool> OpenResults { get; } = new Queue<bool>();
            /// <summary>
            /// The callback from the latest CreateConnection, kept so a test can act as the
            /// service.
            /// </summary>
            public ILicensingServiceCallback Callback { get; private set; }
            public int ConnectionsCreated { get; private set; }
            public int ConnectionsClosed { get; private set; }
            public string AddedKey { get; private set; }

            /// <summary>
            /// Null stands for a service that is not installed, matching the provider's contract.
            /// </summary>
            public IServiceController GetHardwareLicensingServiceController() => Installed ? this : null;

            public bool IsRunning => Running;

            // The service reaches Running a little after it was asked to start.
            public void Start() => Task.Delay(50).ContinueWith(t => Running = StartsRunning);

            /// <summary>
            /// Returns the fake itself, so Open, Close and service calls all count on this same
            /// object.
            /// </summary>
            public ILicensingServiceConnection CreateConnection(ILicensingServiceCallback callback)
            {
                Callback = callback;
                ConnectionsCreated++;
                return this;
            }

            public ILicensingService Service => this;

            public bool Open(CancellationToken ct = default(CancellationToken)) => OpenResults.Count == 0 || OpenResults.Dequeue();

            public void Close() => ConnectionsClosed++;

            public void Ping()
            {
            }

            public int GetLicenseKeyVersion() => 3;

            public string GetLicenseKey() => "KEY-1";

            public LicensedOptions GetLicensedOptions() => (LicensedOptions)5;

            public LicensedOptions2 GetLicensedOptions2() => (LicensedOptions2)6;

            public LanguagePack GetLanguagePack() => (LanguagePack)7;

            public uint GetLcid() => 1053;

            public string GetProductSerialNumber() => "SN-42";

            public DeviceType DeviceType() => (DeviceType)2;

            public string DeviceDigestJson() => "{\"device\":1}";

            public bool AddLicenseKey(string key)
            {
                AddedKey = key;
                return true;
            }

            public string ServiceVersion() => "2.1";
        }
    }
}
