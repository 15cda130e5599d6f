// Stand-in for the ERP host: YearMonth, a calendar month of a year.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>A year and month. default(YearMonth) is YearMonth.Empty (year 0, month 0).</summary>
    public struct YearMonth : IEquatable<YearMonth>
    {
        readonly int year;
        readonly int month;

        public YearMonth(int year, int month)
        {
            if (month < 1 || month > 12)
                throw new ArgumentOutOfRangeException(nameof(month), "Month must be 1..12");
            this.year = year;
            this.month = month;
        }

        /// <summary>The month containing the day; Date.Empty gives YearMonth.Empty.</summary>
        public YearMonth(Date date)
        {
            year = date.IsEmpty ? 0 : date.Year;
            month = date.IsEmpty ? 0 : date.Month;
        }

        public static readonly YearMonth Empty = default(YearMonth);
        public static YearMonth Today => new YearMonth(Date.Today);

        public bool IsEmpty => month == 0;
        public int Year => year;
        public int Month => month;
        public Date FirstDay => IsEmpty ? Date.Empty : new Date(year, month, 1);
        public Date LastDay => IsEmpty ? Date.Empty : new Date(year, month, DateTime.DaysInMonth(year, month));

        public YearMonth AddMonths(int months)
        {
            int index = year * 12 + (month - 1) + months;
            return new YearMonth(index / 12, index % 12 + 1);
        }

        public bool Equals(YearMonth other) => year == other.year && month == other.month;
        public override bool Equals(object obj) => obj is YearMonth ym && Equals(ym);
        public override int GetHashCode() => year * 12 + month;

        /// <summary>"2026-11"; YearMonth.Empty gives "".</summary>
        public override string ToString() =>
            IsEmpty ? "" : year.ToString("0000", CultureInfo.InvariantCulture) + "-" + month.ToString("00", CultureInfo.InvariantCulture);

        /// <summary>Reads "2026-11"; "" gives YearMonth.Empty.</summary>
        public static YearMonth Parse(string s)
        {
            s = (s ?? "").Trim();
            if (s.Length == 0)
                return Empty;
            string[] parts = s.Split('-');
            if (parts.Length != 2)
                throw new FormatException("Not a year and month: '" + s + "'");
            return new YearMonth(int.Parse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture),
                int.Parse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture));
        }
    }
}
