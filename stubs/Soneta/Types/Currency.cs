// Stand-in for the ERP host: Currency, a money amount with an optional currency symbol.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>
    /// A decimal amount and a symbol such as "PLN". An amount made from a bare decimal has no
    /// symbol; it adds to and compares equal with an amount of any symbol.
    /// </summary>
    public struct Currency : IEquatable<Currency>
    {
        readonly decimal value;
        readonly string symbol;

        public Currency(decimal value) : this(value, null) { }
        public Currency(decimal value, string symbol)
        {
            this.value = value;
            this.symbol = string.IsNullOrEmpty(symbol) ? null : symbol;
        }

        public static readonly Currency Zero = new Currency(0m);

        public decimal Value => value;
        /// <summary>The currency symbol, or "" when the amount has none.</summary>
        public string Symbol => symbol ?? "";

        public static implicit operator Currency(decimal value) => new Currency(value);

        public static Currency operator +(Currency a, Currency b) => new Currency(a.value + b.value, CommonSymbol(a, b));
        public static Currency operator -(Currency a, Currency b) => new Currency(a.value - b.value, CommonSymbol(a, b));
        public static bool operator ==(Currency a, Currency b) => a.Equals(b);
        public static bool operator !=(Currency a, Currency b) => !a.Equals(b);

        static string CommonSymbol(Currency a, Currency b)
        {
            if (a.symbol == null) return b.symbol;
            if (b.symbol == null || b.symbol == a.symbol) return a.symbol;
            throw new InvalidOperationException("Cannot combine amounts in " + a.symbol + " and " + b.symbol);
        }

        public bool Equals(Currency other) =>
            value == other.value && (symbol == null || other.symbol == null || symbol == other.symbol);
        public override bool Equals(object obj) => obj is Currency c && Equals(c);
        public override int GetHashCode() => value.GetHashCode();

        /// <summary>"1234.50", or "1234.50 EUR" when the amount has a symbol.</summary>
        public override string ToString() =>
            value.ToString("0.00", CultureInfo.InvariantCulture) + (symbol == null ? "" : " " + symbol);

        /// <summary>Reads "1234.50" or "1234.50 EUR".</summary>
        public static Currency Parse(string s)
        {
            string[] parts = (s ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 1 || parts.Length > 2)
                throw new FormatException("Not an amount: '" + s + "'");
            return new Currency(decimal.Parse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture),
                parts.Length == 2 ? parts[1] : null);
        }
    }
}
