/*
 * Detects the computer coming back from sleep in two ways and reports both through StatusChanged.
 * Windows power-mode notifications map directly to Suspending and Resumed. A one-second timer also
 * compares each tick with the previous one: a gap above ten seconds means ticks were not
 * delivered, and it is reported as ResumedByTimer along with the gap. lastRecordedTime is shared
 * by the timer thread and the resume handler, so each read and write of it happens under syncRoot.
 * Initialize starts both sources once, and Dispose stops them for good.
 */
using System;
using System.Threading;
using System.Timers;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using Microsoft.Win32;

namespace TELBELIO.CalleRen.Core.Services
{
    public class ComputerStatusChangedEventArgs : EventArgs
    {
        public ComputerStatusChangedEventArgs(ComputerStatus status, TimeSpan elapsed)
        {
            Status = status;
            Elapsed = elapsed;
        }

        public ComputerStatus Status { get; private set; }
        public TimeSpan Elapsed { get; private set; }
    }

    public class ComputerStatusService : IDisposable
    {
        private static readonly TimeSpan TimerInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// A normal tick measures about 1 s, so only a stall longer than ten intervals counts as a
        /// wake-up.
        /// </summary>
        private static readonly TimeSpan WakeUpThreshold = TimeSpan.FromSeconds(10);
        // Declared after the intervals: static fields are set in text order, and the constructor
        // reads TimerInterval.
        public static readonly ComputerStatusService Instance = new ComputerStatusService();

        /// <summary>
        /// With no synchronizing object set, Elapsed is raised on thread-pool threads, so
        /// StatusChanged handlers may run there.
        /// </summary>
        private readonly System.Timers.Timer timer;
        private readonly object syncRoot = new object();
        private DateTime lastRecordedTime;
        private bool isInitialized;
        private bool isDisposed;

        public event EventHandler<ComputerStatusChangedEventArgs> StatusChanged;

        private ComputerStatusService()
        {
            timer = new System.Timers.Timer(TimerInterval.TotalMilliseconds);
            timer.AutoReset = true;
            timer.Elapsed += Timer_Elapsed;
            lastRecordedTime = DateTime.Now;
        }

        /// <summary>
        /// Calls after the first, and any call after Dispose, return without effect.
        /// lastRecordedTime is reset so the first tick does not measure the time since
        /// construction.
        /// </summary>
        public void Initialize()
        {
            if (isDisposed)
            {
                return;
            }

            lock (syncRoot)
            {
                if (isInitialized)
                {
                    return;
                }

                lastRecordedTime = DateTime.Now;
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                timer.Start();
                isInitialized = true;
                Logger.Info($"ComputerStatusService initialized, timerInterval: {TimerInterval.TotalSeconds:F1}s, wakeUpThreshold: {WakeUpThreshold.TotalSeconds:F1}s");
            }
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    Logger.Info("Computer status changed: Suspend");
                    RaiseStatusChanged(ComputerStatus.Suspending, TimeSpan.Zero);
                    break;
                case PowerModes.Resume:
                    Logger.Info("Computer status changed: Resume");
                    // Restarting the measurement here means a tick after this event measures from
                    // the resume, not across the sleep. A tick that lands before this event can
                    // still raise ResumedByTimer as well.
                    UpdateLastRecordedTime();
                    RaiseStatusChanged(ComputerStatus.Resumed, TimeSpan.Zero);
                    break;
            }
        }

        /// <summary>
        /// Example: a tick at t followed, after sleep, by one at t+330 s gives elapsed 330 s, which
        /// is above 10 s, so ResumedByTimer is raised with 330 s. The lock covers only the read and
        /// swap, so handlers never run while holding syncRoot.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime now = DateTime.Now;
            TimeSpan elapsed;

            lock (syncRoot)
            {
                elapsed = now - lastRecordedTime;
                lastRecordedTime = now;
            }

            Logger.Info($"ComputerStatusService heartbeat, elapsed: {elapsed.TotalSeconds:F1}s");

            if (elapsed > WakeUpThreshold)
            {
                Logger.Info($"Computer status changed: Resume by timer, elapsed: {elapsed.TotalSeconds:F1}s");
                RaiseStatusChanged(ComputerStatus.ResumedByTimer, elapsed);
            }
        }

        private void UpdateLastRecordedTime()
        {
            lock (syncRoot)
            {
                lastRecordedTime = DateTime.Now;
            }
        }

        private void RaiseStatusChanged(ComputerStatus status, TimeSpan elapsed)
        {
            // Copying the delegate first means an unsubscribe on another thread between the null
            // check and the call cannot leave it null.
            EventHandler<ComputerStatusChangedEventArgs> statusChanged = StatusChanged;
            if (statusChanged == null)
            {
                return;
            }

            statusChanged(this, new ComputerStatusChangedEventArgs(status, elapsed));
        }

        /// <summary>
        /// isDisposed is checked again inside the lock so two concurrent callers cannot both tear
        /// down. Because Initialize returns early once disposed, the service cannot be restarted.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            lock (syncRoot)
            {
                if (isDisposed)
                {
                    return;
                }

                timer.Stop();
                timer.Elapsed -= Timer_Elapsed;
                timer.Dispose();
                SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                isDisposed = true;
                isInitialized = false;
            }
        }
    }
}
