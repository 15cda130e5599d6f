// Stand-in for the ERP host: Kadry — employees.
using Soneta.Business;

namespace Soneta.Kadry
{
    public class KadryModule : Module
    {
        public static KadryModule GetInstance(ISessionable o) => o.Session.GetModule<KadryModule>();
        public PracownikTable Pracownicy => Tbl<PracownikTable>("Pracownicy");

        public class PracownikTable : Table<Pracownik>
        {
            /// <summary>[nazwisko] or [nazwisko, imię] gives the employees of that name.</summary>
            public Key<Pracownik> WgNazwiska => new Key<Pracownik>(this, "Nazwisko", "Imie");
        }
    }

    public class Pracownik : Row
    {
        public string Imie { get; set; }
        public string Nazwisko { get; set; }
        public override string ToString() => Nazwisko + " " + Imie;
    }
}
