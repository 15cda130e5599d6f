// Stand-in for the ERP host: Amount, a quantity with a unit as kept in ledger analytics.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>A decimal quantity and a unit symbol such as "szt" ("" when it has none).</summary>
    public struct Amount : IEquatable<Amount>
    {
        readonly decimal value;
        readonly string symbol;

        public Amount(decimal value, string symbol = null)
        {
            this.value = value;
            this.symbol = string.IsNullOrEmpty(symbol) ? null : symbol;
        }

        public string Symbol => symbol ?? "";

        public bool Equals(Amount other) => value == other.value && Symbol == other.Symbol;
        public override bool Equals(object obj) => obj is Amount a && Equals(a);
        public override int GetHashCode() => value.GetHashCode();

        /// <summary>"2.5 szt", or "2.5" without a unit.</summary>
        public override string ToString() =>
            value.ToString("0.############", CultureInfo.InvariantCulture) + (symbol == null ? "" : " " + symbol);

        /// <summary>Reads "2.5 szt" or "2.5".</summary>
        public static Amount Parse(string s)
        {
            string[] parts = (s ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 1 || parts.Length > 2)
                throw new FormatException("Not an amount: '" + s + "'");
            return new Amount(decimal.Parse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture),
                parts.Length == 2 ? parts[1] : null);
        }
    }
}
