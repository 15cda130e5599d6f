// Stand-in for the ERP host: Percent, a fraction shown as a percentage (50% = 0.5).
using System;
using System.Globalization;

namespace Soneta.Types
{
    public struct Percent : IEquatable<Percent>
    {
        readonly decimal value;

        /// <summary>Takes the fraction: new Percent(0.5m) is 50%.</summary>
        public Percent(decimal fraction) { value = fraction; }

        public static readonly Percent Zero = new Percent(0m);
        public static readonly Percent Hundred = new Percent(1m);

        public static Percent operator +(Percent a, Percent b) => new Percent(a.value + b.value);
        public static decimal operator *(decimal d, Percent p) => d * p.value;
        public static bool operator ==(Percent a, Percent b) => a.value == b.value;
        public static bool operator !=(Percent a, Percent b) => a.value != b.value;

        public bool Equals(Percent other) => value == other.value;
        public override bool Equals(object obj) => obj is Percent p && Equals(p);
        public override int GetHashCode() => value.GetHashCode();

        /// <summary>"50%", "12.5%", "0%".</summary>
        public override string ToString() =>
            (value * 100m).ToString("0.############", CultureInfo.InvariantCulture) + "%";

        /// <summary>Reads "50%" (the sign may be left out: "50" is also 50%).</summary>
        public static Percent Parse(string s)
        {
            s = (s ?? "").Trim();
            if (s.EndsWith("%"))
                s = s.Substring(0, s.Length - 1).TrimEnd();
            return new Percent(decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture) / 100m);
        }
    }
}
