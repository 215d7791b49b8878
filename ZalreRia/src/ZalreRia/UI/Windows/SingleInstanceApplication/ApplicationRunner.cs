/*
 * Runs a WPF application as a single instance. A lifetime coordinator keyed by the application
 * name decides whether this process becomes the running instance. A secondary launch disposes and
 * shuts down its own application, ends its coordinator, and then asks the running instance to come
 * to the front. The primary launch wraps Flush and Dispose in the coordinator's shutdown
 * transitions on Application.Exit, marks initialization finished, and only then calls Start.
 */
using System.Diagnostics;
using System.Windows;
using ZalreRia.UI.Windows.SingleInstanceApplication.Internal;

namespace ZalreRia.UI.Windows.SingleInstanceApplication
{
    public static class ApplicationRunner
    {
        public static void Start(ISingleInstanceApplication singleInstanceApplication, TraceSource traceSource)
        {
            var lifetimeCoordinator = new ApplicationInstanceLifetimeCoordinator(
                singleInstanceApplication.ApplicationName, new RunningInstanceDelegate(singleInstanceApplication), traceSource);

            // Either the transition lock timed out, or this process could not become the running
            // instance. If BeginInitializing failed, State is still Started, and
            // EndSecondaryInstance still works because Started to Ended is an allowed transition.
            if (!lifetimeCoordinator.BeginInitializing() || lifetimeCoordinator.State == ApplicationLifetimeState.SecondaryInstance)
            {
                singleInstanceApplication.Dispose();
                singleInstanceApplication.Application.Shutdown();
                lifetimeCoordinator.EndSecondaryInstance();
                lifetimeCoordinator.BringRunningInstanceToFront();
                return;
            }

            // The handler's BeginShuttingDown needs State to be Running, which EndInitializing
            // below sets before Start is called.
            singleInstanceApplication.Application.Exit += (sender, args) =>
                {
                    lifetimeCoordinator.BeginShuttingDown();
                    singleInstanceApplication.Flush();
                    singleInstanceApplication.Dispose();
                    lifetimeCoordinator.EndShuttingDown();
                };

            lifetimeCoordinator.EndInitializing();
            singleInstanceApplication.Start();
        }

        /// <summary>
        /// Adapter handed to the coordinator so requests from other launches reach this process's
        /// ISingleInstanceApplication.
        /// </summary>
        private class RunningInstanceDelegate : IRunningInstance
        {
            private readonly ISingleInstanceApplication _singleInstanceApplication;

            public RunningInstanceDelegate(ISingleInstanceApplication singleInstanceApplication)
            {
                _singleInstanceApplication = singleInstanceApplication;
            }

            public void BringToFront()
            {
                // Dispatcher.Invoke runs Activate on the application's UI thread and blocks until
                // it finishes, whatever thread delivers the request.
                _singleInstanceApplication.Application.Dispatcher.Invoke(new ActivateDelegate(Activate));
            }

            public void CloseApp()
            {
            }

            private void Activate()
            {
                _singleInstanceApplication.Activate();
            }

            private delegate void ActivateDelegate();
        }
    }
}
