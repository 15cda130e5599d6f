// Stand-in for the ERP host: FromTo, a range of days with both ends included.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Soneta.Types
{
    /// <summary>
    /// Days From..To inclusive. default(FromTo) is FromTo.Empty, which holds no days;
    /// FromTo.All runs from Date.MinValue to Date.MaxValue. Enumerating gives each day in order.
    /// </summary>
    public struct FromTo : IEnumerable<Date>, IEquatable<FromTo>
    {
        readonly Date from;
        readonly Date to;

        public FromTo(Date from, Date to)
        {
            this.from = from;
            this.to = to;
        }

        public static readonly FromTo Empty = default(FromTo);
        public static readonly FromTo All = new FromTo(Date.MinValue, Date.MaxValue);

        /// <summary>The whole month containing the day.</summary>
        public static FromTo Month(Date date)
        {
            YearMonth ym = new YearMonth(date);
            return new FromTo(ym.FirstDay, ym.LastDay);
        }

        public Date From => from;
        public Date To => to;
        public bool IsEmpty => from.IsEmpty && to.IsEmpty;

        public IEnumerator<Date> GetEnumerator()
        {
            if (IsEmpty || to < from)
                yield break;
            for (Date d = from; ; d = d.AddDays(1))
            {
                yield return d;
                if (d >= to)
                    yield break;
            }
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static bool operator ==(FromTo a, FromTo b) => a.Equals(b);
        public static bool operator !=(FromTo a, FromTo b) => !a.Equals(b);

        public bool Equals(FromTo other) => from == other.from && to == other.to;
        public override bool Equals(object obj) => obj is FromTo ft && Equals(ft);
        public override int GetHashCode() => from.GetHashCode() * 31 + to.GetHashCode();

        /// <summary>"2026-11-01..2026-11-30"; FromTo.Empty gives "".</summary>
        public override string ToString() => IsEmpty ? "" : from + ".." + to;

        /// <summary>
        /// Reads "2026-11-01..2026-11-30", a month "2026-11", or a single day "2026-11-03".
        /// "" gives FromTo.Empty.
        /// </summary>
        public static FromTo Parse(string s)
        {
            s = (s ?? "").Trim();
            if (s.Length == 0)
                return Empty;
            int sep = s.IndexOf("..", StringComparison.Ordinal);
            if (sep >= 0)
                return new FromTo(Date.Parse(s.Substring(0, sep)), Date.Parse(s.Substring(sep + 2)));
            if (s.Split('-').Length == 2)
            {
                YearMonth ym = YearMonth.Parse(s);
                return new FromTo(ym.FirstDay, ym.LastDay);
            }
            Date d = Date.Parse(s);
            return new FromTo(d, d);
        }
    }
}
