/*
 * Runs a process's lifetime as a state machine whose allowed moves are keys in a dictionary of
 * transition functions; any other move throws. A named system mutex, shared by every process using
 * the same application name, serializes startup and shutdown. The mutex is held from Initializing
 * until Running, and again from ShuttingDown until Ended. While holding it at startup, the process
 * tries to set itself up as the running instance, and failure marks it SecondaryInstance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ZalreRia.UI.Windows.SingleInstanceApplication.Internal
{
    internal class ApplicationInstanceLifetimeCoordinator : IApplicationInstanceLifetimeCoordinator
    {
        /// <summary>
        /// Keys are (from, to) pairs. Each function performs the move, sets State itself and
        /// returns whether it succeeded.
        /// </summary>
        private readonly Dictionary<Tuple<ApplicationLifetimeState, ApplicationLifetimeState>, Func<bool>> _transitionsActions;
        private readonly Mutex _applicationLifetimeTransitionLock;
        private readonly RunningInstanceService _runningInstanceService;
        private readonly TraceSource _traceSource;
        /// <summary>
        /// Records whether this object took the mutex, so TransitionToEnded releases it only then;
        /// ReleaseMutex on an unowned mutex throws. Mutex ownership belongs to the waiting thread,
        /// so releases must happen on the thread that acquired it.
        /// </summary>
        private bool _lockAcquired;

        public ApplicationInstanceLifetimeCoordinator(string applicationName, IRunningInstance runningInstanceDelegate, TraceSource traceSource)
        {
            _transitionsActions = new Dictionary<Tuple<ApplicationLifetimeState, ApplicationLifetimeState>, Func<bool>>
                {
                    { Tuple.Create(ApplicationLifetimeState.Started, ApplicationLifetimeState.Initializing), TransitionToInitializing },
                    { Tuple.Create(ApplicationLifetimeState.Initializing, ApplicationLifetimeState.Running), TransitionToRunning },
                    { Tuple.Create(ApplicationLifetimeState.Running, ApplicationLifetimeState.ShuttingDown), TransitionToShuttingDown },
                    { Tuple.Create(ApplicationLifetimeState.ShuttingDown, ApplicationLifetimeState.Ended), TransitionToEnded },
                    { Tuple.Create(ApplicationLifetimeState.SecondaryInstance, ApplicationLifetimeState.Ended), TransitionToEnded },
                    { Tuple.Create(ApplicationLifetimeState.Started, ApplicationLifetimeState.Ended), TransitionToEnded }
                };
            // With initiallyOwned false, creating the mutex does not take it. Every process
            // passing the same applicationName opens the same named mutex.
            _applicationLifetimeTransitionLock = new Mutex(false, applicationName + ".LifetimeTransitionLock");
            _runningInstanceService = new RunningInstanceService(applicationName, runningInstanceDelegate);
            _traceSource = traceSource;
        }

        /// <summary>
        /// Not set in the constructor, so it starts as Started, the enum's first value.
        /// </summary>
        public ApplicationLifetimeState State { get; private set; }

        public bool BeginInitializing()
        {
            // Returns false only when the mutex wait times out. Becoming a secondary instance
            // still returns true, so callers must also check State.
            return TransitionToState(ApplicationLifetimeState.Initializing);
        }

        public void EndInitializing()
        {
            // Throws LifetimeStateTransitionException unless State is Initializing, for example
            // when it is SecondaryInstance.
            TransitionToState(ApplicationLifetimeState.Running);
        }

        public void BeginShuttingDown()
        {
            TransitionToState(ApplicationLifetimeState.ShuttingDown);
        }

        public void EndShuttingDown()
        {
            TransitionToState(ApplicationLifetimeState.Ended);
        }

        /// <summary>
        /// Accepted from SecondaryInstance and also from Started, the state left behind when
        /// BeginInitializing timed out.
        /// </summary>
        public void EndSecondaryInstance()
        {
            TransitionToState(ApplicationLifetimeState.Ended);
        }

        public void ShutDownRunningInstance()
        {
            _runningInstanceService.CloseApplication();
        }

        public void BringRunningInstanceToFront()
        {
            _runningInstanceService.BringRunningInstanceToFront();
        }

        private bool TransitionToState(ApplicationLifetimeState nextState)
        {
            // For example, State Running with nextState ShuttingDown forms the key mapped to
            // TransitionToShuttingDown, while (Running, Ended) is absent and throws.
            var transition = Tuple.Create(State, nextState);

            if (!_transitionsActions.ContainsKey(transition))
                throw new LifetimeStateTransitionException(State, nextState);

            _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Transitioning to state '{0}' from state '{1}'.", nextState, State);
            var transitionSucceeded = _transitionsActions[transition]();

            if (transitionSucceeded)
                _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Transition succeeded.");
            else
                _traceSource.TraceEvent(TraceEventType.Warning, 0, "LifetimeCoordinator: Transition failed '{0}' -> '{1}'.", State, nextState);

            // The states differ when a startup timeout leaves State at Started, or when
            // TransitionToInitializing sets SecondaryInstance instead of Initializing.
            if (nextState != State)
                _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Transition to alternate state {0} instead of '{1}'.", State, nextState);

            return transitionSucceeded;
        }

        private bool TransitionToInitializing()
        {
            try
            {
                // Waits at most 5 seconds, for example while another process holds the mutex
                // during its own startup or shutdown.
                _lockAcquired = _applicationLifetimeTransitionLock.WaitOne(TimeSpan.FromSeconds(5));
                if (!_lockAcquired)
                {
                    _traceSource.TraceEvent(TraceEventType.Warning, 0, "LifetimeCoordinator: Attempt to aqcuire lifetime transition lock failed.");
                    return false;
                }
                _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Locked lifetime transition lock.");
            }
            catch (AbandonedMutexException)
            {
                // The wait still took ownership of the mutex.
                _lockAcquired = true;
                _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Acquired abandoned mutex, proceeding to initialize as normal.");
            }

            // Runs while the mutex is held, so two launches cannot pass this check at the same
            // time.
            if (!_runningInstanceService.TrySetupAsRunningInstance())
            {
                _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCorrdinator: Attempt to set up this process as the running instance failed.");
                State = ApplicationLifetimeState.SecondaryInstance;
                // Returns true even though this process is secondary, and _lockAcquired stays
                // true, so TransitionToEnded releases the mutex.
                return true;
            }

            _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCorrdinator: Set up this process as the running instance. (running instance service is running)");
            State = ApplicationLifetimeState.Initializing;
            return true;
        }

        private bool TransitionToRunning()
        {
            // Once this is released, a later launch can take the mutex and find this process
            // already set up as the running instance.
            _applicationLifetimeTransitionLock.ReleaseMutex();
            _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Released lifetime transition lock.");
            State = ApplicationLifetimeState.Running;
            return true;
        }

        private bool TransitionToShuttingDown()
        {
            // The service closes before the mutex is taken, so once the mutex is free again a new
            // launch can become the running instance.
            _runningInstanceService.Dispose();
            _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Closed running instance service.");

            // TimeSpan.Zero means no waiting. If another process holds the mutex, Environment.Exit
            // ends this process with code 0 and the lines after it never run.
            _lockAcquired = _applicationLifetimeTransitionLock.WaitOne(TimeSpan.Zero);
            if (!_lockAcquired)
            {
                _traceSource.TraceEvent(TraceEventType.Warning, 0, "LifetimeCoordinator: Failed to aqcuire lifetime transition lock. Terminating.");
                Environment.Exit(0);
            }
            _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Locked lifetime transition lock.");

            State = ApplicationLifetimeState.ShuttingDown;
            return true;
        }

        private bool TransitionToEnded()
        {
            // False only after a startup wait that timed out. A successful ShuttingDown transition
            // sets it again after Running released the mutex.
            if (_lockAcquired)
            {
                _applicationLifetimeTransitionLock.ReleaseMutex();
                _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Released lifetime transition lock.");
            }

            // Closes this process's handle; Ended has no outgoing transitions, so the mutex is
            // never used again.
            _applicationLifetimeTransitionLock.Dispose();
            _traceSource.TraceEvent(TraceEventType.Information, 0, "LifetimeCoordinator: Disposed lifetime transition lock.");

            State = ApplicationLifetimeState.Ended;
            return true;
        }
    }

    /// <summary>
    /// Thrown for any (from, to) pair missing from the transition table.
    /// </summary>
    internal class LifetimeStateTransitionException : Exception
    {
        internal LifetimeStateTransitionException(ApplicationLifetimeState fromState, ApplicationLifetimeState toState)
            : base(string.Format("Illegal application lifetime state transition: From {0} to {1}.", fromState, toState))
        {
        }
    }
}
