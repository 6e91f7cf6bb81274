/*
 * Models one recurring schedule and computes when it should next run. A schedule is built from a
 * data row, from a task model, or empty with Enabled set, and each instance gets its own random
 * Key. NextRun is worked out again on every read from DateTime.Now, the repeat settings and
 * LastRun. Frequently and Hourly schedules step from LastRun. Daily, weekly and monthly schedules
 * pick a date and then ask GetRunAt for the time of day, which comes from RunAt. Instances sort by
 * NextRun through CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Telrino.Data;

namespace Telrino.Classes {


    /// <summary>
    /// Ordering compares NextRun values, so the sort order depends on the moment it is taken.
    /// </summary>
    public class ScheduleConfiguration : IComparable<ScheduleConfiguration> {
        private bool _enabled;
        private String _key = String.Empty;

        /// <summary>
        /// Only this constructor sets Enabled to true. Each constructor makes a new GUID Key, so
        /// two objects loaded from the same row or task still have different Keys.
        /// </summary>
        public ScheduleConfiguration() {
            _key = System.Guid.NewGuid().ToString();
            Enabled = true;
        }
        /// <summary>
        /// Frequency, RunCount and EndAt are not read from the row and stay 0, so EndIndicator can
        /// only be AfterDateTime or Never for row-loaded schedules.
        /// </summary>
        public ScheduleConfiguration(DataRow dr) {
            _key = System.Guid.NewGuid().ToString();
            DataRowReader reader = new DataRowReader(dr);
            this.RepeatBy = (RepeatBy)reader.GetInt("RepeatBy");
            this.RepeatEvery = reader.GetInt("RepeatEvery");
            this.RepeatInterval = (RepeatInterval)reader.GetInt("RepeatInterval");
            this.RepeatOn = reader.GetString("RepeatOn");
            this.RunAt = reader.GetString("RunAt");
            this.Enabled = reader.GetBool("Enabled");
            this.StartsOn = reader.GetDateTime("StartsOn");
            this.RepeatFrequency = reader.GetInt("RepeatFrequency");

            // Null EndsOn and LastRun columns leave the properties null rather than reading a
            // default date.
            if (!reader.GetIsNull("EndsOn")) {
                this.EndsOn = reader.GetDateTime("EndsOn");
            }

            if (!reader.GetIsNull("LastRun")) {
                this.LastRun = reader.GetDateTime("LastRun");
            }
        }
        public ScheduleConfiguration(Telrino.Models.Task task) {
            _key = System.Guid.NewGuid().ToString();
            // RepeatBy and RepeatEvery are nullable on the task, and .Value throws
            // InvalidOperationException when either is null.
            this.RepeatBy = (RepeatBy)task.RepeatBy.Value;
            this.RepeatEvery = task.RepeatEvery.Value;
            this.RepeatInterval = (RepeatInterval)task.RepeatInterval;
            this.RepeatOn = task.RepeatOn;
            this.RunAt = task.RunAt;
            this.Enabled = task.Enabled;
            this.StartsOn = task.StartsOn;
            this.EndsOn = task.EndsOn;
            this.LastRun = task.LastRun;
            this.RepeatFrequency = task.RepeatFrequency;            
        }

        public String Key {
            get {
                return _key;
            }
        }

        public RepeatInterval RepeatInterval { get; set; }

        public int Frequency { get; set; }

        public RepeatBy RepeatBy { get; set; }

        public int RepeatEvery { get; set; }

        public System.DateTime? StartsOn { get; set; }

        public System.DateTime? LastRun { get; set; }

        public System.DateTime? EndsOn { get; set; }

        public int RunCount { get; set; }

        public int EndAt { get; set; }

     
        public string RepeatOn { get; set; }

        public string RunAt { get; set; }

        public int? RepeatFrequency { get; set; }

        public bool Enabled {
            get {
                return _enabled;
            }
            set {
                _enabled = value;
            }
        }

        /// <summary>
        /// An end date takes precedence over an occurrence count. EndsOn equal to DateTime.MinValue
        /// counts as unset, and with EndAt at 0 or below the schedule never ends.
        /// </summary>
        public EndIndicator EndIndicator {
            get {
                if (this.EndsOn != null) {
                    if (this.EndsOn.Value != System.DateTime.MinValue) {
                        return EndIndicator.AfterDateTime;
                    }
                }
                if (this.EndAt > 0) {
                    return EndIndicator.AfterNumberOfOccurances;
                }
                return EndIndicator.Never;
            }
        }


        /// <summary>
        /// Scans in list order and returns the first entry that is at least val, so a sorted list
        /// yields the smallest such entry. When none qualifies it wraps to arr[0]; for example, [1,
        /// 15] with val 20 gives 1. An empty list returns val unchanged.
        /// </summary>
        private int GetNearestInt(int val, List<int> arr) {
            
            // If there are any values in the array compare them to the input value
            if (arr.Count > 0) {
                // We may just want the initial value assigned to the return variable
                int retVal = arr[0];

                // Now loop through the list and return the number that is equal or greater than the input value
                for (int i = 0; i < arr.Count; i++) {
                    if (arr[i] >= val) {
                        return arr[i];
                    }
                }

                // If there is no value bigger than the input value then return the first value in the array
                return retVal;
            }
            else {
                // Didn't find anything just return the original input value
                return val;
            }
        }



        /// <summary>
        /// Reading this property has a side effect: when StartsOn is in the future, it overwrites
        /// LastRun with StartsOn. It returns null when the interval is Never or the end condition
        /// has been reached.
        /// </summary>
        public DateTime? NextRun {

            get {

                DateTime dt = DateTime.Now;

                if (this.RepeatInterval == Telrino.Classes.RepeatInterval.Never) {
                    return null;
                }

                // The check uses a strict greater-than, so with EndAt 3 a run date is still
                // produced while RunCount is 3 and stops only once RunCount reaches 4.
                if (this.EndIndicator == EndIndicator.AfterNumberOfOccurances && RunCount > EndAt) {
                    return null;
                }


                // AfterDateTime is only reported when EndsOn has a value, so this lifted
                // comparison always has a date to compare against.
                if (this.EndIndicator == EndIndicator.AfterDateTime && dt >= EndsOn) {
                    return null;
                }

                if (this.StartsOn != null) {
                    if (StartsOn > dt) {
                        // Once StartsOn is copied into LastRun, the Frequently and Hourly helpers
                        // step from the start date instead of the current time.
                        this.LastRun = this.StartsOn;
                        dt = dt.SetTime(0, 0, 0, 0);
                    }
                }

                List<int> repeatOnDays = new List<int>();
                // Without any LastRun the current time, or the reset dt, is the base for the
                // interval steps.
                DateTime lastrundate = this.LastRun ?? dt;
                DateTime rundate = lastrundate;

                switch (this.RepeatInterval) {

                    case RepeatInterval.Frequently:
                        // The Frequently and Hourly results are final, because the day-based block
                        // below excludes these two intervals.
                        rundate = lastrundate.RoundUpOrAddSeconds(this.LastRun, this.RepeatEvery);
                        break;
                    case RepeatInterval.Hourly:
                        rundate = lastrundate.RoundUpOrAddHours(this.LastRun, this.RepeatEvery);
                        break;

                    case RepeatInterval.Weekly:
                    case RepeatInterval.Monthly:

                        if (!String.IsNullOrEmpty(this.RepeatOn)) {
                            foreach (string str in this.RepeatOn.Split(',')) {
                                // RepeatOn is a comma list of integers. Convert.ToInt32 tolerates
                                // surrounding spaces but throws FormatException on an empty or
                                // non-numeric item such as the middle of "1,,2".
                                repeatOnDays.Add(Convert.ToInt32(str));
                            }
                        }
                        if (repeatOnDays.Count > 0) {
                            repeatOnDays.Sort();
                            // A 0, which is DayOfWeek.Sunday for weekly schedules, is moved from
                            // the front of the sorted list to its end; for example, "0,3,5"
                            // becomes [3, 5, 0].
                            if (repeatOnDays[0] == 0) {
                                repeatOnDays.RemoveAt(0);
                                repeatOnDays.Add(0);
                            }
                        }
                        break;

                }

                List<TimeSpan> timespans = new List<TimeSpan>();
                TimeSpan starttSpan;
                bool canRunTodayAfterStartTime;

                if (this.RepeatInterval == RepeatInterval.Monthly || this.RepeatInterval == RepeatInterval.Weekly || this.RepeatInterval == RepeatInterval.Daily) {

                    // Day-based intervals ignore the lastrundate computed above and start from the
                    // current moment, or from StartsOn when that is later.
                    bool startsLater = this.StartsOn > DateTime.Now;
                    // startsLater is false when StartsOn is null, because the lifted comparison
                    // with null yields false.
                    rundate = startsLater ? this.StartsOn.Value : DateTime.Now;


                    if (this.RepeatInterval == RepeatInterval.Daily) {

                        GetRunAt(rundate, timespans, out starttSpan, out canRunTodayAfterStartTime);

                        rundate = rundate.SetTime(starttSpan);

                        // ok we've already gone past the start time for today, so increment by [RepeatEvery] days
                        if (!startsLater && !canRunTodayAfterStartTime) {
                            // For example, with RunAt "09:00", the time 10:00 and RepeatEvery 1,
                            // GetRunAt finds no time left today and returns 09:00, so the result
                            // is tomorrow at 09:00. When startsLater is true, StartsOn's own date
                            // is kept.
                            rundate = rundate.AddDays(this.RepeatEvery);
                        }

                    }
                    else if (this.RepeatInterval == RepeatInterval.Weekly) {

                        // Preset to false so that when today is not a listed weekday the search
                        // below still runs.
                        canRunTodayAfterStartTime = false;

                        // DayOfWeek casts to 0 for Sunday through 6 for Saturday, matching the
                        // numbers stored in RepeatOn.
                        if (!startsLater && repeatOnDays.Contains((int)DateTime.Now.DayOfWeek)) {

                            GetRunAt(DateTime.Now, timespans, out starttSpan, out canRunTodayAfterStartTime);

                            rundate = rundate.SetTime(starttSpan);

                        }


                        if (!canRunTodayAfterStartTime && repeatOnDays.Count > 0 && (this.RepeatInterval == RepeatInterval.Weekly || this.RepeatBy == RepeatBy.DayOfTheWeek)) {

                            DateTime runDt = startsLater ? rundate.Date.AddDays(-1) : rundate;
                            double? smallestLower = null;

                            foreach (int pos in repeatOnDays) {

                                DayOfWeek dayOfWeek = (DayOfWeek)pos;

                                DateTime nextOccurrence = runDt.Next(dayOfWeek);
                                TimeSpan tsDev = nextOccurrence - dt;

                                // The first candidate is always taken. A later one replaces it
                                // only when it lies after dt and its gap is no larger than the
                                // smallest positive gap seen so far. For example, if Next yields a
                                // Monday 4.5 days ahead and then a Friday 2 days ahead, Friday
                                // wins.
                                if (!smallestLower.HasValue || (nextOccurrence > dt && tsDev.TotalDays <= smallestLower.Value)) {

                                    rundate = nextOccurrence;

                                    if (tsDev.TotalDays > 0) {
                                        smallestLower = tsDev.TotalDays;
                                    }
                                }
                            }


                            // The time of day is taken for the chosen date. Unless that date is
                            // today, canRunToday comes back false and the time is timespans[0],
                            // which is the earliest listed time or the range start.
                            GetRunAt(rundate.SetTime(0, 0, 0, 0), timespans, out starttSpan, out canRunTodayAfterStartTime);
                            rundate = rundate.SetTime(starttSpan);
                        }

                    }
                    else if (this.RepeatInterval == RepeatInterval.Monthly) {

                        canRunTodayAfterStartTime = false;

                        // Monthly schedules match RepeatOn against the day of the month instead of
                        // the weekday.
                        if (!startsLater && repeatOnDays.Contains(DateTime.Now.Day)) {

                            GetRunAt(DateTime.Now, timespans, out starttSpan, out canRunTodayAfterStartTime);

                            rundate = rundate.SetTime(starttSpan);

                        }

                        // Unlike the weekly branch, this search runs even when repeatOnDays is
                        // empty. In that case the loop does nothing and rundate keeps its current
                        // date.
                        if (!canRunTodayAfterStartTime) {

                            DateTime loopingDate = startsLater ? rundate.AddDays(-1) : rundate;
                            double? smallestLower = null;

                            foreach (int pos in repeatOnDays) {

                                int dayOfMonth = pos;

                                DateTime nextOccurrence = loopingDate.Next(dayOfMonth);
                                TimeSpan tsDev = nextOccurrence - dt;

                                // Uses the same nearest-future selection rule as the weekly search
                                // above.
                                if (!smallestLower.HasValue || (nextOccurrence > dt && tsDev.TotalDays <= smallestLower.Value)) {

                                    rundate = nextOccurrence;

                                    if (tsDev.TotalDays > 0) {
                                        smallestLower = tsDev.TotalDays;
                                    }
                                }


                            }

                            GetRunAt(rundate.SetTime(0, 0, 0, 0), timespans, out starttSpan, out canRunTodayAfterStartTime);
                            rundate = rundate.SetTime(starttSpan);
                        }



                    }

                }

                // For Daily, Weekly and Monthly this is the date chosen above. For Frequently and
                // Hourly it is the stepped value. Any other interval returns LastRun or the base
                // time unchanged.
                return rundate;

            }
        }

        /// <summary>
        /// Turns RunAt into times of day added to the caller's timespans list. RunAt is either a
        /// range "start-end" or a comma list. The method outputs the time to use and whether that
        /// time is still ahead today for dt.
        /// </summary>
        public RunAtRange GetRunAt(DateTime dt, List<TimeSpan> timespans, out TimeSpan nextTimeToRun, out bool canRunToday) {

            RunAtRange runAtRange = RunAtRange.AtSpecificTimes;

            string runOn = this.RunAt;

            if (!String.IsNullOrEmpty(runOn)) {

                // A dash counts as the range separator only after the first character, so a
                // leading dash falls back to comma splitting.
                char splitter = (runOn.IndexOf("-") > 0) ? '-' : ',';

                string[] times = runOn.Split(splitter);
                foreach (string str in times) {

                    if (!String.IsNullOrEmpty(str)) {

                        try {

                            TimeSpan ts = TimeSpan.Parse(str);
                            timespans.Add(ts);

                        }
                        catch {
                            // One unparsable entry discards every time parsed so far, which sends
                            // the method to the 22:00 to 00:00 default below.
                            timespans.Clear();
                            break;
                        }

                    }
                }

                // A range needs exactly two parsed parts, so "08:00-12:00-16:00" yields three
                // times and is treated as specific times.
                if (runOn.IndexOf("-") > -1 && timespans.Count == 2) {
                    runAtRange = RunAtRange.BetweenTimeRange;
                }
                else if (timespans.Count > 0) {
                    runAtRange = RunAtRange.AtSpecificTimes;
                }



            }

            // An empty or fully invalid RunAt defaults to a range from 22:00 to 00:00.
            if (timespans.Count == 0) {
                timespans.Add(new TimeSpan(22, 0, 0));
                timespans.Add(new TimeSpan(0, 0, 0));
                runAtRange = RunAtRange.BetweenTimeRange;
            }

            if (runAtRange == RunAtRange.BetweenTimeRange) {

                TimeSpan tsEnd = timespans[1].GetValueNoMidnight();
                TimeSpan tsStart = timespans[0].GetValueNoMidnight();

                DateTime rundate = DateTime.Now;

                // The step inside a range applies only when dt is today and strictly between the
                // two bounds. Otherwise the range start is used.
                if (rundate.Date == dt.Date && dt.TimeOfDay > tsStart && dt.TimeOfDay < tsEnd) {
                    // RepeatFrequency is used when it is positive; otherwise 10 is the step given
                    // to the rounding helpers.
                    int iSeconds = (this.RepeatFrequency.HasValue && this.RepeatFrequency > 0) ? this.RepeatFrequency.Value : 10;
                    // With a LastRun, dt goes to RoundUpMinutes. Without one, RoundUpOrAddMinutes
                    // receives the null LastRun.
                    if (this.LastRun != null) {
                        DateTime nextRun = dt.RoundUpMinutes(iSeconds);
                        nextTimeToRun = nextRun.TimeOfDay;
                    }
                    else {
                        DateTime nextRun = dt.RoundUpOrAddMinutes(this.LastRun, iSeconds);
                        nextTimeToRun = nextRun.TimeOfDay;
                    }

                    // A stepped time beyond the range end wraps back to the range start.
                    if (nextTimeToRun > tsEnd) {
                        nextTimeToRun = tsStart;
                    }
                }
                else {
                    nextTimeToRun = tsStart;
                }
            }
            else {
                // Picks the earliest time that is not before now, or the earliest time overall
                // when none remains. For example, "14:00,09:00" at 10:00 sorts to [09:00, 14:00]
                // and picks 14:00.
                timespans.Sort();
                nextTimeToRun = timespans[0];
                foreach (TimeSpan ts in timespans) {
                    if (ts >= DateTime.Now.TimeOfDay) {
                        nextTimeToRun = ts;
                        break;
                    }
                }

            }

            // A time counts as runnable today only if it is later than now and dt falls on today.
            // Otherwise the time is reset to timespans[0].
            canRunToday = (DateTime.Now.TimeOfDay < nextTimeToRun && dt.Date == DateTime.Now.Date);
            if (!canRunToday) {
                nextTimeToRun = timespans[0];
            }

            return runAtRange;
        }

        /// <summary>
        /// When either NextRun is null the two schedules compare as equal. Each call can evaluate
        /// NextRun up to four times, along with its LastRun side effect.
        /// </summary>
        public int CompareTo(ScheduleConfiguration other) {
            if ((object)this == other) {
                return 0;
            }
            else {
                if (this.NextRun != null && other.NextRun != null) {

                    return this.NextRun.Value.CompareTo(other.NextRun.Value);

                }
                else {
                    return 0;
                }
            }
        }
    }

}
