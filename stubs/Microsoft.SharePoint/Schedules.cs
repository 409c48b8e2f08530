// Stand-in for SharePoint: timer job schedules, parsed from the strings a user types.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint
{
    public abstract class SPSchedule
    {
        /// <summary>The first time after <paramref name="last"/> that the schedule is due.</summary>
        internal abstract DateTime NextOccurrence(DateTime last);

        /// <summary>Parses "every N minutes between A and B", "hourly between A and B", "daily at HH:mm:ss" or "daily between HH:mm:ss and HH:mm:ss"; null for anything else.</summary>
        public static SPSchedule FromString(string strSchedule)
        {
            string s = (strSchedule ?? "").Trim().ToLowerInvariant();
            // The between bounds are matched but ignored, so a minute schedule is due exactly N
            // minutes after the last run. In SharePoint these bounds set the window in which each
            // run may start.
            Match m = Regex.Match(s, @"^every (\d+) minutes?( between (\d+) and (\d+))?$");
            if (m.Success && int.Parse(m.Groups[1].Value) > 0) return new SPMinuteSchedule(int.Parse(m.Groups[1].Value));
            m = Regex.Match(s, @"^hourly (between|at) (\d+)( and (\d+))?$");
            if (m.Success && int.Parse(m.Groups[2].Value) < 60) return new SPHourlySchedule(int.Parse(m.Groups[2].Value));
            // Only the start time of a daily window is used; whatever follows "and" is ignored.
            m = Regex.Match(s, @"^daily (at|between) (\d{1,2}:\d{2}(:\d{2})?)( and .*)?$");
            TimeSpan time;
            if (m.Success && TimeSpan.TryParse(m.Groups[2].Value, CultureInfo.InvariantCulture, out time) && time < TimeSpan.FromDays(1)) return new SPDailySchedule(time);
            return null;
        }
    }

    public class SPOneTimeSchedule : SPSchedule
    {
        private readonly DateTime time;
        public SPOneTimeSchedule(DateTime time) { this.time = time; }
        internal override DateTime NextOccurrence(DateTime last) { return last >= time ? DateTime.MaxValue : time; }
        public override string ToString() { return time.ToString("s"); }
    }

    internal class SPMinuteSchedule : SPSchedule
    {
        private readonly int interval;
        public SPMinuteSchedule(int interval) { this.interval = interval; }
        internal override DateTime NextOccurrence(DateTime last) { return last.AddMinutes(interval); }
        public override string ToString() { return "every " + interval + " minutes between 0 and 59"; }
    }

    internal class SPHourlySchedule : SPSchedule
    {
        private readonly int minute;
        public SPHourlySchedule(int minute) { this.minute = minute; }
        internal override DateTime NextOccurrence(DateTime last)
        {
            DateTime next = new DateTime(last.Year, last.Month, last.Day, last.Hour, minute, 0, last.Kind);
            return next > last ? next : next.AddHours(1);
        }
        public override string ToString() { return "hourly between " + minute + " and " + minute; }
    }

    internal class SPDailySchedule : SPSchedule
    {
        private readonly TimeSpan time;
        public SPDailySchedule(TimeSpan time) { this.time = time; }
        internal override DateTime NextOccurrence(DateTime last)
        {
            DateTime next = last.Date + time;
            return next > last ? next : next.AddDays(1);
        }
        public override string ToString() { return "daily at " + time.ToString(@"hh\:mm\:ss"); }
    }
}
