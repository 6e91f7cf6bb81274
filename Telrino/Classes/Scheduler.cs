/*
 * Runs a list of schedules on one background thread. Start launches the thread only when schedules
 * exist and a RunScheduledTask handler is attached. The loop repeatedly waits, through IsStopping,
 * until the earliest NextRun or a stop signal. When the wait times out, the loop calls the handler
 * with the schedule's index. A true result stamps LastRun and RunCount, which moves that
 * schedule's next NextRun. Stop signals the event and blocks until the thread ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telrino.Classes.Logger;
using System.Diagnostics;

namespace Telrino.Classes {
    public class Scheduler {
     
        private Thread _thread;            
        /// <summary>
        /// This is the same list returned by Schedules. Start checks its count, so schedules added
        /// after Start do not cause a thread to be created.
        /// </summary>
        private List<ScheduleConfiguration> _schedules = new List<ScheduleConfiguration>();
        /// <summary>
        /// The fallback wait in milliseconds, used when no future run time is found.
        /// </summary>
        private int _sleepInterval = 60000;
        /// <summary>
        /// A ManualResetEvent stays signalled once set and is never reset, so after Stop any later
        /// thread's first wait returns at once.
        /// </summary>
        private ManualResetEvent _stopEvent = new ManualResetEvent(false);

      
        /// <summary>
        /// Returning true marks the run as successful, so LastRun and RunCount are updated.
        /// </summary>
        public delegate bool RunScheduledTaskDelegate(int pos, ScheduleConfiguration schedule);
        public event RunScheduledTaskDelegate RunScheduledTask;

        public delegate void SchedulerErrorDelegate(int pos, ScheduleConfiguration schedule, Exception ex);
        public event SchedulerErrorDelegate SchedulerError;

        public Scheduler() {
           
        }

        public Scheduler(ScheduleConfiguration schedule) {
            _schedules.Add(schedule);
        }

        public void Start() {
           
            if (_schedules.Count > 0 && RunScheduledTask != null) {
                _thread = new Thread(Process);
                _thread.Start();
            }
        }

        /// <summary>
        /// Join waits for any handler call in progress to return.
        /// </summary>
        public void Stop() {
            if (_thread != null) {
                _stopEvent.Set();
                _thread.Join();
            }
        }

        
        private void Process() {

            try {

                ScheduleConfiguration nextTaskToRun;

                // IsStopping returns false when its wait times out. A non-null task at that point
                // means its due time has arrived.
                while (!this.IsStopping(out nextTaskToRun)) {

                    if (nextTaskToRun != null) {

                        int taskPos = _schedules.IndexOf(nextTaskToRun);
                        
                        try {

                            bool runSuccessfull = false;

                            if (this.RunScheduledTask != null) {

                                runSuccessfull = RunScheduledTask(taskPos, nextTaskToRun);

                            }

                            // A false return leaves LastRun unchanged, so NextRun is computed from
                            // the same base again.
                            if (runSuccessfull) {
                                nextTaskToRun.LastRun = DateTime.Now;
                                nextTaskToRun.RunCount++;
                            }

                        }
                        catch (Exception ex) {
                            // Handler exceptions are reported per schedule and the loop keeps
                            // running.
                            if (this.SchedulerError != null) {
                                this.SchedulerError(taskPos, nextTaskToRun, ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Reaching this catch ends the worker thread for good.
                TelrinoLog.WriteException(ex);
            }

        }

        public int Sleep {
            get {
                return _sleepInterval;
            }
            set {
                _sleepInterval = value;
            }
        }

        /// <summary>
        /// Returns true once Stop has been signalled. The schedule with the earliest NextRun is
        /// chosen; _schedules[0] is used only when no schedule has a NextRun.
        /// </summary>
        private bool IsStopping(out ScheduleConfiguration nextTaskToRun) {

            nextTaskToRun = null;

            try {

                if (_schedules.Count > 0) {

                    // Schedules without a NextRun are skipped, and _schedules[0] is used only when
                    // none has one.
                    nextTaskToRun = _schedules.Where(s => s.NextRun.HasValue).OrderBy(s => s.NextRun.Value).FirstOrDefault() ?? _schedules[0];

                    DateTime currentDt = DateTime.Now;
                    // .Value throws when NextRun is null, e.g. when the interval is Never. The
                    // catch below then clears nextTaskToRun, logs the error and falls back to the
                    // normal sleep.
                    DateTime runDt = nextTaskToRun.NextRun.Value;
                    TimeSpan ts = runDt - currentDt;

                    if (ts.TotalMilliseconds > 0) {
                        // Returns true if Stop is signalled during the wait. A wait longer than
                        // Int32.MaxValue milliseconds (about 24.8 days) makes WaitOne throw, and
                        // the catch below handles that.
                        return _stopEvent.WaitOne(ts, false);
                    }

                    //next task is in the past -> which can happen depending on the run configuration
                    //we'll just ignore these

                    nextTaskToRun = null;

                    string message = String.Format("The next calculated run date '{0}' is less than the current date '{1}'", runDt, currentDt);
                    TelrinoLog.WriteEventLog(message, EventLogEntryType.Warning);
                }

            }
            catch (Exception exLoop) {
                nextTaskToRun = null;
                TelrinoLog.WriteException(exLoop);
            }
            // Every path that reaches this line has nextTaskToRun set to null, so a timeout here
            // only starts another loop pass.
            return _stopEvent.WaitOne(_sleepInterval, false);

           
        }

        public List<ScheduleConfiguration> Schedules {
            get {
                return _schedules;
            }
        }

    }
}
