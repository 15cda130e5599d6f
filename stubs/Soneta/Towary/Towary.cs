// Stand-in for the ERP host: goods (TowaryModule, Towar with its price) and Quantity.
using System.Globalization;
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Towary
{
    public class TowaryModule : Module
    {
        public static TowaryModule GetInstance(ISessionable o) => o.Session.GetModule<TowaryModule>();
        public TowarTable Towary => Tbl<TowarTable>("Towary");

        public class TowarTable : Table<Towar>
        {
            public UniqueKey<Towar> WgKodu => new UniqueKey<Towar>(this, "Kod");
            public Key<Towar> WgNazwy => new Key<Towar>(this, "Nazwa");
        }
    }

    public class Towar : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        /// <summary>The price list's net price, which a new document line takes.</summary>
        public DoubleCy Cena { get; set; }
        public override string ToString() => Kod;
    }

    public struct Quantity
    {
        public Quantity(double value) { Value = value; }
        public double Value { get; }
        public static readonly Quantity Zero = new Quantity(0);

        public static Quantity Min(Quantity a, Quantity b) => a.Value <= b.Value ? a : b;
        public static Quantity operator +(Quantity a, Quantity b) => new Quantity(a.Value + b.Value);
        public static Quantity operator -(Quantity a, Quantity b) => new Quantity(a.Value - b.Value);
        public static implicit operator Amount(Quantity q) => new Amount((decimal)q.Value);

        public static Quantity Parse(string s) => new Quantity(double.Parse(s, CultureInfo.InvariantCulture));
        public override string ToString() => Value.ToString("0.######", CultureInfo.InvariantCulture);
    }
}
