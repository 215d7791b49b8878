using System;
using System.ServiceModel;

namespace ZalreRia.UI.Windows.SingleInstanceApplication.Internal
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class RunningInstanceHost : IRunningInstance
    {
        internal const string LocalPipe = @"net.pipe://localhost/";

        private readonly IRunningInstance _delegate;

        public RunningInstanceHost(string applicationName, IRunningInstance runningInstanceDelegate)
        {
            ServiceName = applicationName;
            ServiceAddress = LocalPipe + ServiceName;
            _delegate = runningInstanceDelegate;
        }

        /// <summary>
        /// Static, so constructing another host overwrites both values for the whole process.
        /// </summary>
        internal static string ServiceName { get; private set; }
        internal static string ServiceAddress { get; private set; }

        public void BringToFront()
        {
            _delegate.BringToFront();
        }

        public void CloseApp()
        {
            _delegate.CloseApp();
        }
    }
}
