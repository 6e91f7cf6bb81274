/*
 * Checks ScheduleConfiguration.NextRun for each repeat interval, for schedules built from data
 * rows and task models, and for end conditions and sort order. It then runs Scheduler's background
 * loop, and round-trips the task parameter classes through their string form. Expected times are
 * computed from the current clock, so each case chooses times relative to now that hold whatever
 * hour the test runs. The Scheduler tests use a Sleep of 100 and bound every wait with a timeout,
 * so a scheduler that never fires fails instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Telrino.Classes;
using Telrino.Tasks;
using Xunit;

namespace Telrino.Tests
{
    [Collection(SampleInstall.Collection)]
    public class SchedulingTests
    {
        [Fact]
        public void NextRunOfDailyWeeklyMonthlyAndFrequentSchedules()
        {
            // A last run ten seconds back keeps a 60-second schedule's next run in the future.
            DateTime now = DateTime.Now, today = now.Date, lastRun = now.AddSeconds(-10);

            var frequent = new ScheduleConfiguration { RepeatInterval = RepeatInterval.Frequently, RepeatEvery = 60, LastRun = lastRun };
            Assert.Equal(lastRun.AddSeconds(60), frequent.NextRun);
            frequent = new ScheduleConfiguration { RepeatInterval = RepeatInterval.Frequently, RepeatEvery = 900, LastRun = now.AddHours(-1) };
            // With the last run an hour back, lastRun plus 900 seconds is already past, so the
            // expected next run is a future time within 900 seconds that falls on a whole multiple
            // of 900 seconds since midnight: at 10:07 it is 10:15.
            TimeSpan step = frequent.NextRun.Value - now;
            Assert.True(step > TimeSpan.Zero && step <= TimeSpan.FromSeconds(900) && Math.Round(frequent.NextRun.Value.TimeOfDay.TotalSeconds) % 900 == 0);

            var daily = new ScheduleConfiguration { RepeatInterval = RepeatInterval.Daily, RepeatEvery = 2, RunAt = "15:00,03:00", LastRun = lastRun };
            // The RunAt times are listed out of order; the expected run is the earliest of 03:00
            // and 15:00 still ahead today, and after 15:00 it skips RepeatEvery = 2 days, so at
            // 16:00 it is 03:00 two days later.
            DateTime expected = now.Hour < 3 ? today.AddHours(3) : now.Hour < 15 ? today.AddHours(15) : today.AddDays(2).AddHours(3);
            Assert.Equal(expected, daily.NextRun);

            // RepeatOn lists the weekdays three days and one day ahead, out of order, and today's
            // weekday is not among them; the run is the earlier time, 08:00, on the nearer day,
            // tomorrow.
            var weekly = new ScheduleConfiguration { RepeatInterval = RepeatInterval.Weekly, RunAt = "10:00,08:00", LastRun = lastRun,
                RepeatOn = (int)today.AddDays(3).DayOfWeek + "," + (int)today.AddDays(1).DayOfWeek };
            Assert.Equal(today.AddDays(1).AddHours(8), weekly.NextRun);

            // The chosen day is today's day plus one, wrapped past 28 (28 gives 1, 31 gives 4), so
            // it exists in every month; when it is not after today, the expected run moves to next
            // month.
            int day = today.Day % 28 + 1;
            // A RunAt range such as 21:00-23:00 is expected to run at its start, 21:00.
            var monthly = new ScheduleConfiguration { RepeatInterval = RepeatInterval.Monthly, RunAt = "21:00-23:00", RepeatOn = day.ToString(), LastRun = lastRun };
            // This is the first of the current month; the day offset below is added to it.
            DateTime month = today.AddDays(1 - today.Day);
            Assert.Equal((day > today.Day ? month : month.AddMonths(1)).AddDays(day - 1).AddHours(21), monthly.NextRun);
            // Next(15) from the last day of a month gives the 15th of the following month, not a
            // day in the month it started from.
            Assert.Equal(new DateTime(2024, 2, 15), new DateTime(2024, 1, 31).Next(15));

            // Schedules that start in some days run from their start: on it, or on the first
            // chosen weekday from it.
            daily = new ScheduleConfiguration { RepeatInterval = RepeatInterval.Daily, RepeatEvery = 1, RunAt = "03:00", StartsOn = today.AddDays(3) };
            Assert.Equal(today.AddDays(3).AddHours(3), daily.NextRun);
            // The start is day 3 at 23:59 and the chosen weekday is day 2's, so the first match
            // from the start is that weekday a week later, on day 9, at 08:00.
            weekly = new ScheduleConfiguration { RepeatInterval = RepeatInterval.Weekly, RunAt = "08:00", StartsOn = today.AddDays(3).AddHours(23).AddMinutes(59),
                RepeatOn = ((int)today.AddDays(2).DayOfWeek).ToString() };
            Assert.Equal(today.AddDays(9).AddHours(8), weekly.NextRun);
        }

        [Fact]
        public void SchedulesFromRowsAndTasksEndAndOrderByNextRun()
        {
            DateTime now = DateTime.Now, lastRun = now.AddSeconds(-10);
            var table = new DataTable();
            table.Columns.Add("RepeatInterval", typeof(int));
            table.Columns.Add("RepeatEvery", typeof(int));
            table.Columns.Add("LastRun", typeof(DateTime));
            table.Columns.Add("EndsOn", typeof(DateTime));
            // A DBNull EndsOn leaves this row's schedule open; the next row's EndsOn of yesterday
            // ends its schedule, so its NextRun is null.
            var frequent = new ScheduleConfiguration(table.Rows.Add(1, 60, lastRun, DBNull.Value));
            var ended = new ScheduleConfiguration(table.Rows.Add(1, 60, lastRun, now.AddDays(-1)));
            // The assertions below expect this task model to give no NextRun, and the weekly one
            // to run tomorrow at 12:00.
            var never = new ScheduleConfiguration(new Models.Task { RepeatInterval = 0, RepeatBy = 0, RepeatEvery = 1 });
            var weekly = new ScheduleConfiguration(new Models.Task { RepeatInterval = 4, RepeatBy = 1, RepeatEvery = 1, RunAt = "12:00",
                RepeatOn = ((int)now.AddDays(1).DayOfWeek).ToString(), EndsOn = now.AddYears(1) });

            Assert.Null(ended.NextRun);
            Assert.Null(never.NextRun);
            // With EndAt 3, a RunCount of 3 still leaves a next run; at 4 NextRun becomes null.
            var counted = new ScheduleConfiguration { RepeatInterval = RepeatInterval.Frequently, RepeatEvery = 60, LastRun = lastRun, EndAt = 3, RunCount = 3 };
            Assert.NotNull(counted.NextRun);
            counted.RunCount = 4;
            Assert.Null(counted.NextRun);
            Assert.Equal(now.Date.AddDays(1).AddHours(12), weekly.NextRun);
            var schedules = new List<ScheduleConfiguration> { weekly, frequent };
            // Sort compares schedules by their next run, so the row-built schedule comes before
            // tomorrow's weekly one.
            schedules.Sort();
            Assert.Equal(new[] { frequent, weekly }, schedules);
        }

        [Fact]
        public void SchedulerRunsADueScheduleReportsHandlerErrorsAndStops()
        {
            // The last run was 900 ms ago and the schedule repeats every second, so it falls due
            // about 100 ms after Start.
            var schedule = new ScheduleConfiguration { RepeatInterval = RepeatInterval.Frequently, RepeatEvery = 1, LastRun = DateTime.Now.AddMilliseconds(-900) };
            // The due schedule is the second one: the first is an hour away.
            var scheduler = new Scheduler(new ScheduleConfiguration { RepeatInterval = RepeatInterval.Frequently, RepeatEvery = 3600, LastRun = DateTime.Now }) { Sleep = 100 };
            // Added after the constructor's schedule, this one sits at index 1, which the handler
            // expects as pos.
            scheduler.Schedules.Add(schedule);
            var done = new ManualResetEvent(false);
            int calls = 0, errors = 0;
            // The first call throws, so the scheduler has to report it through SchedulerError and
            // call again on a later pass; only the second call sets done.
            scheduler.RunScheduledTask += (pos, s) =>
            {
                Assert.Same(schedule, scheduler.Schedules[pos]);
                if (++calls == 1) throw new InvalidOperationException("first run fails");
                done.Set();
                return true;
            };
            scheduler.SchedulerError += (pos, s, ex) => errors++;
            scheduler.Start();
            Assert.True(done.WaitOne(5000));
            scheduler.Stop();

            Assert.Equal(2, calls);
            Assert.Equal(1, errors);
            // There were two calls but only one counted run, and LastRun was moved to within the
            // last two seconds.
            Assert.Equal(1, schedule.RunCount);
            Assert.True(schedule.LastRun > DateTime.Now.AddSeconds(-2));
        }

        [Fact]
        public void SchedulerNeverRunsANeverSchedule()
        {
            var scheduler = new Scheduler(new ScheduleConfiguration { RepeatInterval = RepeatInterval.Never }) { Sleep = 100 };
            int calls = 0;
            scheduler.RunScheduledTask += (pos, s) => { calls++; return true; };
            scheduler.Start();
            // 700 ms covers about seven passes at Sleep 100, and none of them may call the
            // handler.
            Thread.Sleep(700);
            scheduler.Stop();
            Assert.Equal(0, calls);
        }

        [Fact]
        public void ParameterStringsRoundTrip()
        {
            // The pairs are key=value, with single quotes around a value that holds a space; they
            // are parsed, written back with ToString and parsed again, and LogID, not given, stays
            // 0.
            var basic = new TaskParameters(new TaskParameters(new[] { "id=7", "tenantid=3", "useproxyifconfigured=True", "servername='srv 1'" }).ToString());
            Assert.Equal(new object[] { 7, 3, true, "srv 1", 0 }, new object[] { basic.ID, basic.TenantID, basic.UseProxyIfConfigured, basic.ServerName, basic.LogID });

            // UserName is not set and comes back as an empty string; OutputRoot keeps its
            // backslash.
            var eod = new EndOfDayParameters(new EndOfDayParameters { TaskID = 5, Live = true, ShippingKeyID = 9, EntryFacilityZip = "12345",
                DateClosed = new DateTime(2024, 3, 5), OriginName = "A B", OutputRoot = @"C:\out" }.ToString());
            Assert.Equal(new object[] { 5, true, 9, "12345", new DateTime(2024, 3, 5), "A B", @"C:\out", "" },
                new object[] { eod.TaskID, eod.Live, eod.ShippingKeyID, eod.EntryFacilityZip, eod.DateClosed, eod.OriginName, eod.OutputRoot, eod.UserName });

            // The password holds '=' to check that a value containing the pair separator survives
            // the round trip.
            var close = new ConsolidatedCloseParameters(new ConsolidatedCloseParameters { UserID = 2, CarrierID = 4, ConsolidatedShipmentTypeID = 6,
                SecurityCredentialsPassword = "p=w", RecipientCountry = "CA", ShipDate = "2024-03-05" }.ToString());
            Assert.Equal(new object[] { 2, 4, 6, "p=w", "CA", "2024-03-05" },
                new object[] { close.UserID, close.CarrierID, close.ConsolidatedShipmentTypeID, close.SecurityCredentialsPassword, close.RecipientCountry, close.ShipDate });

            // A token with no '=', and a carrierid of 'x' given to EndOfDayParameters, both throw
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => new TaskParameters("id='1' noequals' "));
            Assert.Throws<ApplicationException>(() => new EndOfDayParameters("carrierid='x' "));
        }
    }
}
