using System;
using System.Collections.Generic;
using System.Threading;
using Microscopic_Traffic_Simulator___Model.Utilities;

namespace Microscopic_Traffic_Simulator___Model.SimulationControl
{
    /// <summary>
    /// Discrete-event simulation: the actions of the event generators are performed in the order
    /// of their model times. Run performs them on a background thread, paced so that model time
    /// runs SimulationSpeed times as fast as the wall clock.
    /// </summary>
    public class Simulation : IDisposable
    {
        private List<ISimulationEventsGenerator> simulationEventsGenerators;

        private Heap<SimulationEventGeneratorKey, ISimulationEventsGenerator> eventsQueue
            = new Heap<SimulationEventGeneratorKey, ISimulationEventsGenerator>();

        /// <summary>
        /// Every action is performed and every state change is made while this lock is held.
        /// </summary>
        private object sync = new object();

        /// <summary>
        /// Increased by each Run, StepForward, Pause, Stop and Dispose. A background loop acts only
        /// while the value it was started with is the current one.
        /// </summary>
        private int runId;

        private Random random;

        /// <summary>
        /// The model time referenceModelTime was reached at the wall-clock time referenceWallTime.
        /// The pacing of a run is measured from this pair.
        /// </summary>
        private DateTime referenceWallTime;
        private TimeSpan referenceModelTime;

        private int usedSeed;
        public int UsedSeed { get { return usedSeed; } }

        private SimulationState simulationState = SimulationState.SimulationStopped;
        public SimulationState SimulationState { get { return simulationState; } }

        private TimeSpan currentModelTime;
        public TimeSpan CurrentModelTime
        {
            get { return currentModelTime; }
            private set
            {
                if (currentModelTime != value)
                {
                    currentModelTime = value;
                    if (ModelTimeChanged != null)
                        ModelTimeChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A running simulation pauses when its model time reaches this time. TimeSpan.MaxValue
        /// means no time alarm.
        /// </summary>
        private TimeSpan modelTimeToPause = TimeSpan.MaxValue;
        public TimeSpan ModelTimeToPause
        {
            get { return modelTimeToPause; }
            set
            {
                lock (sync)
                {
                    modelTimeToPause = value;
                    Monitor.PulseAll(sync);
                }
            }
        }

        private double simulationSpeed = 1;
        public double SimulationSpeed
        {
            get { return simulationSpeed; }
            set
            {
                double oldSimulationSpeed;
                lock (sync)
                {
                    oldSimulationSpeed = simulationSpeed;
                    if (simulationState == SimulationState.SimulationRunning && !isMaxSimulationSpeed)
                        SetReferenceTimes(DateTime.Now, ModelTimeAt(DateTime.Now));
                    simulationSpeed = value;
                    Monitor.PulseAll(sync);
                }
                if (SimulationSpeedChanged != null)
                    SimulationSpeedChanged(this, new SimulationSpeedChangeEventArgs()
                    {
                        OldSimulationSpeed = oldSimulationSpeed,
                        NewSimulationSpeed = value
                    });
            }
        }

        /// <summary>
        /// At max speed the actions are performed without waiting.
        /// </summary>
        private bool isMaxSimulationSpeed;
        public bool IsMaxSimulationSpeed
        {
            get { return isMaxSimulationSpeed; }
            set
            {
                lock (sync)
                {
                    if (simulationState == SimulationState.SimulationRunning && isMaxSimulationSpeed && !value)
                        SetReferenceTimes(DateTime.Now, currentModelTime);
                    isMaxSimulationSpeed = value;
                    Monitor.PulseAll(sync);
                }
                if (IsMaxSimulationSpeedChange != null)
                    IsMaxSimulationSpeedChange(this, EventArgs.Empty);
            }
        }

        public event EventHandler ModelTimeChanged;
        public event EventHandler<SimulationSpeedChangeEventArgs> SimulationSpeedChanged;
        public event EventHandler IsMaxSimulationSpeedChange;
        /// <summary>
        /// Raised on the background thread when a run pauses by itself at an alarm.
        /// </summary>
        public event EventHandler SimulationPaused;
        public event EventHandler SingleSimulationActionPerformed;

        public Simulation(List<ISimulationEventsGenerator> simulationEventsGenerators)
        {
            this.simulationEventsGenerators = simulationEventsGenerators;
        }

        public void Run(int? seed = null)
        {
            lock (sync)
            {
                int id = PrepareRunOrStep(seed);
                simulationState = SimulationState.SimulationRunning;
                referenceWallTime = DateTime.Now;
                var thread = new Thread(() => RunLoop(id));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Performs the actions due at the next model time and leaves the simulation paused.
        /// </summary>
        public void StepForward(int? seed = null)
        {
            lock (sync)
            {
                PrepareRunOrStep(seed);
                simulationState = SimulationState.SimulationPaused;
                if (eventsQueue.Count > 0)
                {
                    TimeSpan nextActionTime = eventsQueue.Top.Key.Time;
                    while (eventsQueue.Count > 0 && eventsQueue.Top.Key.Time == nextActionTime)
                        PerformNextAction();
                }
                referenceModelTime = currentModelTime;
            }
            if (SingleSimulationActionPerformed != null)
                SingleSimulationActionPerformed(this, EventArgs.Empty);
        }

        public void Pause()
        {
            Interlocked.Increment(ref runId);
            lock (sync)
            {
                if (simulationState == SimulationState.SimulationRunning)
                {
                    // The run goes on from the model time that the wall clock had reached.
                    referenceModelTime = isMaxSimulationSpeed ? currentModelTime : ModelTimeAt(DateTime.Now);
                    simulationState = SimulationState.SimulationPaused;
                }
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// No action is performed after Stop returns. The next Run starts afresh.
        /// </summary>
        public void Stop()
        {
            Interlocked.Increment(ref runId);
            lock (sync)
            {
                simulationState = SimulationState.SimulationStopped;
                eventsQueue.Clear();
                CurrentModelTime = TimeSpan.Zero;
                modelTimeToPause = TimeSpan.MaxValue;
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Ends any background loop, starts from model time zero when stopped and clears a time
        /// alarm that has already been reached. Returns the id of the new run.
        /// </summary>
        private int PrepareRunOrStep(int? seed)
        {
            int id = Interlocked.Increment(ref runId);
            Monitor.PulseAll(sync);
            if (simulationState == SimulationState.SimulationStopped)
            {
                usedSeed = seed ?? new Random().Next();
                random = new Random(usedSeed);
                eventsQueue.Clear();
                CurrentModelTime = TimeSpan.Zero;
                referenceModelTime = TimeSpan.Zero;
                foreach (ISimulationEventsGenerator simulationEventsGenerator in simulationEventsGenerators)
                    ScheduleNextAction(simulationEventsGenerator);
            }
            if (modelTimeToPause <= currentModelTime)
                modelTimeToPause = TimeSpan.MaxValue;
            return id;
        }

        private void ScheduleNextAction(ISimulationEventsGenerator simulationEventsGenerator)
        {
            TimeSpan timeToNextAction = simulationEventsGenerator.GetTimeToNextAction(random);
            if (timeToNextAction != TimeSpan.MaxValue)
                eventsQueue.Push(new SimulationEventGeneratorKey(currentModelTime + timeToNextAction,
                    simulationEventsGenerator.Priority), simulationEventsGenerator);
        }

        private ISimulationEventsGenerator PerformNextAction()
        {
            var nextAction = eventsQueue.Pop();
            CurrentModelTime = nextAction.Key.Time;
            nextAction.Value.PerformAction(random);
            ScheduleNextAction(nextAction.Value);
            return nextAction.Value;
        }

        private void RunLoop(int id)
        {
            bool pausedByItself = false;
            while (!pausedByItself)
            {
                lock (sync)
                {
                    if (id != runId)
                        return;
                    if (eventsQueue.Count > 0)
                    {
                        TimeSpan nextActionTime = eventsQueue.Top.Key.Time;
                        bool isModelTimeToPauseReached = nextActionTime > modelTimeToPause;
                        // An alarm set to a time already passed pauses at once, without going back.
                        if (isModelTimeToPauseReached)
                            nextActionTime = modelTimeToPause > currentModelTime ? modelTimeToPause : currentModelTime;
                        if (!isMaxSimulationSpeed)
                        {
                            TimeSpan timeToWait = WallTimeOf(nextActionTime) - DateTime.Now;
                            if (timeToWait > TimeSpan.Zero)
                            {
                                // Pause, Stop and changes of the speed or the alarm wake the wait.
                                Monitor.Wait(sync, timeToWait);
                                continue;
                            }
                        }
                        if (isModelTimeToPauseReached)
                            CurrentModelTime = nextActionTime;
                        else if (!PerformNextAction().IsPauseScheduled)
                            continue;
                    }
                    simulationState = SimulationState.SimulationPaused;
                    referenceModelTime = currentModelTime;
                    pausedByItself = true;
                }
            }
            if (SimulationPaused != null)
                SimulationPaused(this, EventArgs.Empty);
        }

        private void SetReferenceTimes(DateTime wallTime, TimeSpan modelTime)
        {
            referenceWallTime = wallTime;
            referenceModelTime = modelTime;
        }

        private TimeSpan ModelTimeAt(DateTime wallTime)
        {
            return referenceModelTime + (wallTime - referenceWallTime).Multiply(simulationSpeed);
        }

        private DateTime WallTimeOf(TimeSpan modelTime)
        {
            return referenceWallTime + (modelTime - referenceModelTime).Divide(simulationSpeed);
        }

        public void Dispose()
        {
            Interlocked.Increment(ref runId);
            lock (sync)
                Monitor.PulseAll(sync);
        }
    }
}
