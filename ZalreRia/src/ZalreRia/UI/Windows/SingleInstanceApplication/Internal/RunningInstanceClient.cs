/*
 * WCF proxy for IRunningInstance over a named pipe. It reads the static
 * RunningInstanceHost.ServiceAddress, so it has an address only after a RunningInstanceHost has
 * been constructed in this process.
 */
using System.ServiceModel;

namespace ZalreRia.UI.Windows.SingleInstanceApplication.Internal
{
    internal class RunningInstanceClient : ClientBase<IRunningInstance>, IRunningInstance
    {
        internal RunningInstanceClient()
            : base(new NetNamedPipeBinding(), new EndpointAddress(RunningInstanceHost.ServiceAddress))
        {
        }

        public void BringToFront()
        {
            Channel.BringToFront();
        }

        public void CloseApp()
        {
            Channel.CloseApp();
        }
    }
}
