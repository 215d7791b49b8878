/*
 * Hosts and calls a named-pipe WCF service so that one copy of the application can be found and
 * reached by later copies. TrySetupAsRunningInstance opens a ServiceHost on
 * RunningInstanceHost.ServiceAddress, and success makes this process the running copy until
 * Dispose aborts that host. BringRunningInstanceToFront and CloseApplication instead open a
 * RunningInstanceClient and make one call through it, and they do nothing when no client can be
 * opened.
 */
using System;
using System.ServiceModel;

namespace ZalreRia.UI.Windows.SingleInstanceApplication.Internal
{
    internal sealed class RunningInstanceService : IDisposable
    {
        private readonly string _applicationName;
        private readonly IRunningInstance _delegate;
        /// <summary>
        /// Null until StartHost runs, and null again after Dispose.
        /// </summary>
        private ServiceHost _host;

        internal RunningInstanceService(string applicationName, IRunningInstance runningInstanceDelegate)
        {
            _applicationName = applicationName;
            _delegate = runningInstanceDelegate;
        }

        public void Dispose()
        {
            // Abort rather than Close, so shutdown does not wait on pending calls. Calling this
            // more than once is harmless.
            _host?.Abort();
            _host = null;
        }

        internal bool TrySetupAsRunningInstance()
        {
            return StartHost();
        }

        internal void BringRunningInstanceToFront()
        {
            InvokeOnRunningInstance(i => i.BringToFront());
        }

        internal void CloseApplication()
        {
            InvokeOnRunningInstance(i => i.CloseApp());
        }

        private static void InvokeOnRunningInstance(Action<RunningInstanceClient> todo)
        {
            var runningInstanceClient = ConnectToRunningInstance();
            // Null means Open failed with a communication or timeout error, or the channel ended
            // in an unusable state, so the call is skipped without any exception.
            if (runningInstanceClient == null)
            {
                return;
            }

            try
            {
                todo(runningInstanceClient);
                runningInstanceClient.Close();
            }
            catch (Exception exception) when (exception is FaultException || exception is CommunicationException || exception is TimeoutException)
            {
                // Abort drops the channel without the graceful close that Close attempts. Other
                // exception types are not caught here and propagate.
                runningInstanceClient.Abort();
            }
        }

        private static RunningInstanceClient ConnectToRunningInstance()
        {
            var runningInstanceClient = new RunningInstanceClient();
            try
            {
                runningInstanceClient.Open();
            }
            catch (Exception exception) when (exception is CommunicationException || exception is TimeoutException)
            {
                runningInstanceClient.Abort();
                return null;
            }

            // Opening is accepted as usable as well as Opened.
            if (runningInstanceClient.State == CommunicationState.Opened || runningInstanceClient.State == CommunicationState.Opening)
            {
                return runningInstanceClient;
            }
            return null;
        }

        private bool StartHost()
        {
            try
            {
                _host = new ServiceHost(new RunningInstanceHost(_applicationName, _delegate));
                _host.AddServiceEndpoint(typeof(IRunningInstance), new NetNamedPipeBinding(), RunningInstanceHost.ServiceAddress);
                // Open throws AddressAlreadyInUseException when another process already listens on
                // this pipe name, and that is how a running copy is detected.
                _host.Open();
                return true;
            }
            catch (AddressAlreadyInUseException)
            {
                return false;
            }
        }
    }
}
