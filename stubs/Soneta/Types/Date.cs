// Stand-in for the ERP host: Date, a calendar day without time of day.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>
    /// A day (the date part of a DateTime). default(Date) is Date.Empty, a special value below
    /// MinValue meaning "no date".
    /// </summary>
    public struct Date : IComparable, IComparable<Date>, IEquatable<Date>
    {
        readonly DateTime value;

        public Date(int year, int month, int day) { value = new DateTime(year, month, day); }
        public Date(DateTime dateTime) { value = dateTime.Date; }

        public static readonly Date Empty = default(Date);
        public static readonly Date MinValue = new Date(1900, 1, 1);
        public static readonly Date MaxValue = new Date(9999, 12, 31);
        /// <summary>The open database's date (the machine's until one is opened).</summary>
        public static Date Today { get; internal set; } = new Date(DateTime.Today);

        public bool IsEmpty => value == DateTime.MinValue;
        public int Year => value.Year;
        public int Month => value.Month;
        public int Day => value.Day;

        public Date AddDays(int days) => new Date(value.AddDays(days));

        public static implicit operator DateTime(Date d) => d.value;
        public static explicit operator Date(DateTime d) => new Date(d);

        public static bool operator ==(Date a, Date b) => a.value == b.value;
        public static bool operator !=(Date a, Date b) => a.value != b.value;
        public static bool operator <(Date a, Date b) => a.value < b.value;
        public static bool operator >(Date a, Date b) => a.value > b.value;
        public static bool operator <=(Date a, Date b) => a.value <= b.value;
        public static bool operator >=(Date a, Date b) => a.value >= b.value;

        public bool Equals(Date other) => value == other.value;
        public override bool Equals(object obj) => obj is Date d && Equals(d);
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(Date other) => value.CompareTo(other.value);
        public int CompareTo(object obj) => obj is Date d ? CompareTo(d) : throw new ArgumentException("Not a Date", nameof(obj));

        /// <summary>"2026-11-03"; Date.Empty gives "".</summary>
        public override string ToString() => IsEmpty ? "" : value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads "2026-11-03" ("" gives Date.Empty). Also accepts a date as printed by
        /// DateTime.ToString in the current or invariant culture, or an OLE Automation day number,
        /// which is what spreadsheet cells turn into.
        /// </summary>
        public static Date Parse(string s)
        {
            s = (s ?? "").Trim();
            if (s.Length == 0)
                return Empty;
            DateTime dt;
            if (DateTime.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)
                || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return new Date(dt);
            double oa;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out oa))
                return new Date(DateTime.FromOADate(oa));
            throw new FormatException("Not a date: '" + s + "'");
        }
    }
}
