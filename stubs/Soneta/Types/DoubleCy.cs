// Stand-in for the ERP host: DoubleCy, a unit price held as a double, with an optional currency symbol.
using System;
using System.Globalization;

namespace Soneta.Types
{
    public struct DoubleCy : IEquatable<DoubleCy>
    {
        readonly double value;
        readonly string symbol;

        public DoubleCy(double value, string symbol = null)
        {
            this.value = value;
            this.symbol = string.IsNullOrEmpty(symbol) ? null : symbol;
        }

        public double Value => value;
        /// <summary>The currency symbol, or "" when the price has none.</summary>
        public string Symbol => symbol ?? "";

        public static explicit operator DoubleCy(decimal value) => new DoubleCy((double)value);
        public static explicit operator DoubleCy(double value) => new DoubleCy(value);
        /// <summary>An amount can be used as a price; the symbol is kept.</summary>
        public static implicit operator DoubleCy(Currency c) => new DoubleCy((double)c.Value, c.Symbol);

        public static bool operator ==(DoubleCy a, DoubleCy b) => a.Equals(b);
        public static bool operator !=(DoubleCy a, DoubleCy b) => !a.Equals(b);

        public bool Equals(DoubleCy other) =>
            value == other.value && (symbol == null || other.symbol == null || symbol == other.symbol);
        public override bool Equals(object obj) => obj is DoubleCy d && Equals(d);
        public override int GetHashCode() => value.GetHashCode();

        /// <summary>"12.50", "12.3456", or "12.50 EUR" when the price has a symbol.</summary>
        public override string ToString() =>
            value.ToString("0.00######", CultureInfo.InvariantCulture) + (symbol == null ? "" : " " + symbol);

        /// <summary>Reads "12.50" or "12.50 EUR".</summary>
        public static DoubleCy Parse(string s)
        {
            string[] parts = (s ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 1 || parts.Length > 2)
                throw new FormatException("Not a price: '" + s + "'");
            return new DoubleCy(double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                parts.Length == 2 ? parts[1] : null);
        }
    }
}
