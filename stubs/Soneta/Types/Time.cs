// Stand-in for the ERP host: Time, hours and minutes (a time of day or a duration).
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>Whole minutes; may exceed 24 hours or be negative when used as a duration.</summary>
    public struct Time : IEquatable<Time>
    {
        readonly int minutes;

        public Time(int hours, int minutes) { this.minutes = hours * 60 + minutes; }
        public Time(int totalMinutes) { minutes = totalMinutes; }

        public int TotalMinutes => minutes;
        public double TotalHours => minutes / 60.0;

        public static Time operator +(Time a, Time b) => new Time(a.minutes + b.minutes);
        public static Time operator -(Time a, Time b) => new Time(a.minutes - b.minutes);

        public bool Equals(Time other) => minutes == other.minutes;
        public override bool Equals(object obj) => obj is Time t && Equals(t);
        public override int GetHashCode() => minutes;

        /// <summary>"7:30"; a negative duration gives "-1:15".</summary>
        public override string ToString()
        {
            int m = Math.Abs(minutes);
            return (minutes < 0 ? "-" : "") + (m / 60).ToString(CultureInfo.InvariantCulture) + ":" + (m % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>Reads "7:30", "-1:15" or a whole number of hours such as "8".</summary>
        public static Time Parse(string s)
        {
            s = (s ?? "").Trim();
            bool negative = s.StartsWith("-");
            if (negative)
                s = s.Substring(1);
            string[] parts = s.Split(':');
            if (parts.Length > 2)
                throw new FormatException("Not a time: '" + s + "'");
            int total = int.Parse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture) * 60;
            if (parts.Length == 2)
                total += int.Parse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture);
            return new Time(negative ? -total : total);
        }
    }
}
