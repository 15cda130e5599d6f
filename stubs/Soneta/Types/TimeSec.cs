// Stand-in for the ERP host: TimeSec, a time with seconds.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>Whole seconds; a Time converts to it without loss.</summary>
    public struct TimeSec : IEquatable<TimeSec>
    {
        readonly int seconds;

        public TimeSec(int hours, int minutes, int seconds) { this.seconds = (hours * 60 + minutes) * 60 + seconds; }

        public static implicit operator TimeSec(Time t) => new TimeSec(0, t.TotalMinutes, 0);

        public bool Equals(TimeSec other) => seconds == other.seconds;
        public override bool Equals(object obj) => obj is TimeSec t && Equals(t);
        public override int GetHashCode() => seconds;

        /// <summary>"7:30:00".</summary>
        public override string ToString()
        {
            int s = Math.Abs(seconds);
            return (seconds < 0 ? "-" : "") + (s / 3600).ToString(CultureInfo.InvariantCulture)
                + ":" + (s / 60 % 60).ToString("00", CultureInfo.InvariantCulture)
                + ":" + (s % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>Reads "7:30:15" or "7:30".</summary>
        public static TimeSec Parse(string s)
        {
            s = (s ?? "").Trim();
            bool negative = s.StartsWith("-");
            if (negative)
                s = s.Substring(1);
            string[] parts = s.Split(':');
            if (parts.Length < 2 || parts.Length > 3)
                throw new FormatException("Not a time: '" + s + "'");
            int h = int.Parse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture);
            int m = int.Parse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture);
            int sec = parts.Length == 3 ? int.Parse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture) : 0;
            TimeSec t = new TimeSec(h, m, sec);
            return negative ? new TimeSec(0, 0, -t.seconds) : t;
        }
    }
}
