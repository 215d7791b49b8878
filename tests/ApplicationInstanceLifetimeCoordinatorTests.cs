/*
 * Walks an ApplicationInstanceLifetimeCoordinator through its lifetime states and checks that an
 * out-of-order call is rejected. Each test uses a fresh GUID-based application name, so no run
 * sees another's instance.
 */
using System;
using System.Diagnostics;
using ZalreRia.UI.Windows.SingleInstanceApplication.Internal;
using Xunit;

namespace Tests
{
    public class ApplicationInstanceLifetimeCoordinatorTests
    {
        private static ApplicationInstanceLifetimeCoordinator CreateCoordinator(string applicationName) =>
            new ApplicationInstanceLifetimeCoordinator(applicationName, null, new TraceSource("Tests"));

        [Fact]
        public void FirstInstance_GoesFromStartedThroughRunningToEnded()
        {
            // "N" formats the GUID as 32 hex digits without dashes, keeping the name usable in a
            // pipe address.
            string applicationName = "Tests." + Guid.NewGuid().ToString("N");
            var coordinator = CreateCoordinator(applicationName);
            Assert.Equal(ApplicationLifetimeState.Started, coordinator.State);

            // No other instance can hold this new name, so BeginInitializing is expected to return
            // true here.
            Assert.True(coordinator.BeginInitializing());
            Assert.Equal(ApplicationLifetimeState.Initializing, coordinator.State);
            // After BeginInitializing, the static ServiceAddress is expected to be the named-pipe
            // address built from the application name.
            Assert.Equal("net.pipe://localhost/" + applicationName, RunningInstanceHost.ServiceAddress);

            coordinator.EndInitializing();
            Assert.Equal(ApplicationLifetimeState.Running, coordinator.State);
            coordinator.BeginShuttingDown();
            Assert.Equal(ApplicationLifetimeState.ShuttingDown, coordinator.State);
            coordinator.EndShuttingDown();
            Assert.Equal(ApplicationLifetimeState.Ended, coordinator.State);
        }

        [Fact]
        public void IllegalTransition_ThrowsAndKeepsTheState()
        {
            var coordinator = CreateCoordinator("Tests." + Guid.NewGuid().ToString("N"));

            // EndInitializing straight from Started skips Initializing, so it must throw and leave
            // State untouched.
            Assert.Throws<LifetimeStateTransitionException>(() => coordinator.EndInitializing());
            Assert.Equal(ApplicationLifetimeState.Started, coordinator.State);
        }
    }
}
