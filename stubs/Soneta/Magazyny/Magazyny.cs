// Stand-in for the ERP host: warehouses (MagazynyModule, Magazyn) and batch kinds.
using Soneta.Business;

namespace Soneta.Magazyny
{
    public enum TypPartii { Brak, MMagazynowyT }

    public class MagazynyModule : Module
    {
        public static MagazynyModule GetInstance(ISessionable o) => o.Session.GetModule<MagazynyModule>();
        public MagazynTable Magazyny => Tbl<MagazynTable>("Magazyny");

        public class MagazynTable : Table<Magazyn>
        {
            public UniqueKey<Magazyn> WgSymbol => new UniqueKey<Magazyn>(this, "Symbol");
            /// <summary>The firm's own warehouse: the first one of the database.</summary>
            public Magazyn Firma => (Magazyn)GetNext();
        }
    }

    public class Magazyn : Row
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public override string ToString() => Symbol;
    }
}
