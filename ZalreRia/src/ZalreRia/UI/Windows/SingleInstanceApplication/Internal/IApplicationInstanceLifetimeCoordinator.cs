/*
 * Declares the lifetime operations ApplicationRunner uses and their states. The main path is
 * Started, Initializing, Running, ShuttingDown, Ended, and SecondaryInstance can only move to
 * Ended.
 */
namespace ZalreRia.UI.Windows.SingleInstanceApplication.Internal
{
    internal interface IApplicationInstanceLifetimeCoordinator
    {
        ApplicationLifetimeState State { get; }

        bool BeginInitializing();
        void EndInitializing();
        void BeginShuttingDown();
        void EndShuttingDown();
        void EndSecondaryInstance();
        void ShutDownRunningInstance();
        void BringRunningInstanceToFront();
    }

    internal enum ApplicationLifetimeState
    {
        Started,
        Initializing,
        Running,
        ShuttingDown,
        Ended,
        SecondaryInstance,
    }
}
