// Stand-in for the ERP host: project budgets, their items and amounts, the budget figures (info workers), creating a base budget and copying items.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.Ksiega;
using Soneta.Types;

namespace Soneta.Zadania.Budzetowanie
{
    /// <summary>RobociznaUslugi has the value 1 (the add-on's phase list tests it so).</summary>
    public enum RodzajPozycjiBudzetu { Koszt = 0, RobociznaUslugi = 1, Przychod = 2, Wartosc = 3 }

    /// <summary>What a planned amount of an item is: a cost or a revenue.</summary>
    public enum RodzajKwotyBudzProj { Koszt, Przychod }

    public class BudzetProjektuTable : Table<BudzetProjektu>
    {
        public Key<BudzetProjektu> wgSymbol => new Key<BudzetProjektu>(this, "Symbol");
        public Key<BudzetProjektu> WgProjekt => new Key<BudzetProjektu>(this, "Projekt");
    }

    public class PozycjaBudzProjTable : Table<PozycjaBudzProj>
    {
        public Key<PozycjaBudzProj> wgSymbol => new Key<PozycjaBudzProj>(this, "Symbol");
        public Key<PozycjaBudzProj> WgBudzetProjektu => new Key<PozycjaBudzProj>(this, "BudzetProjektu");
    }

    public class KwotaBudzProjTable : Table<KwotaBudzProj> { }

    public class BudzetProjektu : ZadaniaModule.BudzetProjektuRow
    {
        public Projekt Projekt { get; set; }
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; }
        public override string ToString() => Symbol;
    }

    public class PozycjaBudzProj : Row
    {
        public ZadaniaModule Module => ZadaniaModule.GetInstance(this);
        public BudzetProjektu BudzetProjektu { get; set; }
        public PozycjaBudzProj Nadrzedna { get; set; }
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; }
        public RodzajPozycjiBudzetu RodzajPozycjiBudzetu { get; set; }
        public bool Planowana { get; set; }
        public bool RozliczanieIlosci { get; set; }
        public string SymbolPozycji => Symbol;

        public SubTable<PozycjaBudzProj> Podrzedne => new SubTable<PozycjaBudzProj>(Module.PozycjeBudzProj, new FieldCondition.Equal("Nadrzedna", this));
        /// <summary>Every item below this one, at any depth.</summary>
        public View<PozycjaBudzProj> PodrzedneWszystkie => new View<PozycjaBudzProj>(Module.PozycjeBudzProj, new Podrzedna(this));
        public SubTable<KwotaBudzProj> KwotyBudzProj => new SubTable<KwotaBudzProj>(Module.KwotyBudzProj, new FieldCondition.Equal("PozycjaBudzProj", this));

        public override string ToString() => Symbol;

        class Podrzedna : RowCondition
        {
            readonly PozycjaBudzProj przodek;
            public Podrzedna(PozycjaBudzProj przodek) { this.przodek = przodek; }
            public override bool Match(Row row)
            {
                for (var p = ((PozycjaBudzProj)row).Nadrzedna; p != null; p = p.Nadrzedna)
                    if (p == przodek) return true;
                return false;
            }
        }
    }

    /// <summary>A planned amount of a budget item.</summary>
    public class KwotaBudzProj : Row
    {
        public PozycjaBudzProj PozycjaBudzProj { get; set; }
        public RodzajKwotyBudzProj RodzajKwotyBudzProj { get; set; }
        public Currency Kwota { get; set; }
    }

    /// <summary>
    /// Figures of one budget item. Plan: the item's amounts of that kind. Realisation: the sum of the
    /// analytic descriptions charged to the item, revenue for a Przychod item and cost for any other.
    /// "Narast" adds every item below it.
    /// </summary>
    public class PozycjaBudzProjInfoWorker
    {
        public PozycjaBudzProj PozycjaBudzProj { get; set; }

        static Currency Plan(PozycjaBudzProj p, RodzajKwotyBudzProj rodzaj) =>
            p.KwotyBudzProj.Where(k => k.RodzajKwotyBudzProj == rodzaj).Aggregate(Currency.Zero, (s, k) => s + k.Kwota);

        static Currency Realizacja(PozycjaBudzProj p, bool przychod)
        {
            if ((p.RodzajPozycjiBudzetu == RodzajPozycjiBudzetu.Przychod) != przychod) return Currency.Zero;
            return KsiegaModule.GetInstance(p).OpisAnalityczny.WgPozycjaBudzProj[p].Cast<ElemOpisuAnalitycznego>()
                .Aggregate(Currency.Zero, (s, e) => s + e.Kwota);
        }

        IEnumerable<PozycjaBudzProj> Narast => PozycjaBudzProj.PodrzedneWszystkie.Append(PozycjaBudzProj);
        Currency Suma(System.Func<PozycjaBudzProj, Currency> f) => Narast.Aggregate(Currency.Zero, (s, p) => s + f(p));

        public Currency PlanKwotaKoszt
        {
            get => Plan(PozycjaBudzProj, RodzajKwotyBudzProj.Koszt);
            set
            {
                foreach (var k in PozycjaBudzProj.KwotyBudzProj.Where(k => k.RodzajKwotyBudzProj == RodzajKwotyBudzProj.Koszt).ToList()) k.Delete();
                PozycjaBudzProj.Module.KwotyBudzProj.AddRow(new KwotaBudzProj { PozycjaBudzProj = PozycjaBudzProj, RodzajKwotyBudzProj = RodzajKwotyBudzProj.Koszt, Kwota = value });
            }
        }
        public Currency PlanKwotaPrzychod => Plan(PozycjaBudzProj, RodzajKwotyBudzProj.Przychod);
        public Currency RealizacjaKwotaKoszt => Realizacja(PozycjaBudzProj, false);
        public Currency RealizacjaKwotaPrzychod => Realizacja(PozycjaBudzProj, true);
        public Currency PozostajeKwotaPrzychod => PlanKwotaPrzychod - RealizacjaKwotaPrzychod;

        public Currency PlanKwotaKosztNarast => Suma(p => Plan(p, RodzajKwotyBudzProj.Koszt));
        public Currency PlanKwotaPrzychodNarast => Suma(p => Plan(p, RodzajKwotyBudzProj.Przychod));
        public Currency RealizacjaKwotaKosztNarast => Suma(p => Realizacja(p, false));
        public Currency RealizacjaKwotaPrzychodNarast => Suma(p => Realizacja(p, true));
        public Percent RealizacjaPrzychodNarastProcent =>
            PlanKwotaPrzychodNarast.Value == 0 ? Percent.Zero : new Percent(RealizacjaKwotaPrzychodNarast.Value / PlanKwotaPrzychodNarast.Value);
    }

    /// <summary>Figures of a whole budget: the sums over all its items (each counted once).</summary>
    public class BudzetProjektuInfoWorker
    {
        public BudzetProjektuInfoWorker(Context context) { }
        public BudzetProjektu BudzetProjektu { get; set; }

        Currency Suma(System.Func<PozycjaBudzProjInfoWorker, Currency> f) =>
            (BudzetProjektu?.PozycjeBudzProj ?? Enumerable.Empty<PozycjaBudzProj>())
                .Aggregate(Currency.Zero, (s, p) => s + f(new PozycjaBudzProjInfoWorker { PozycjaBudzProj = p }));

        public Currency PlanKwotaKosztNarast => Suma(w => w.PlanKwotaKoszt);
        public Currency PlanKwotaPrzychodNarast => Suma(w => w.PlanKwotaPrzychod);
        public Currency RealizacjaKwotaKosztNarast => Suma(w => w.RealizacjaKwotaKoszt);
        public Currency RealizacjaKwotaPrzychodNarast => Suma(w => w.RealizacjaKwotaPrzychod);
    }

    /// <summary>Budget actions on something budgeted (a project).</summary>
    public class BudzetProjektuAkcjeWorker
    {
        public IBudzetowany Budzetowany { get; set; }
    }

    public class BudzetProjektuUtworzWorker : BudzetProjektuAkcjeWorker
    {
        /// <summary>Creates the project's base budget unless it has one; returns it.</summary>
        public BudzetProjektu UtworzBudzetProjektu()
        {
            var projekt = (Projekt)Budzetowany;
            var budzet = projekt.BudzetPodstawowy;
            if (budzet == null)
                projekt.Module.BudzetyProjektu.AddRow(budzet = new BudzetProjektu { Projekt = projekt, Symbol = projekt.Numer ?? "", Nazwa = projekt.Nazwa });
            return budzet;
        }
    }

    /// <summary>Copies the items of the source's base budget into the target's base budget, keeping the hierarchy.</summary>
    public class BudzetProjektuKopiujPozycjeWorker
    {
        readonly Context context;
        public BudzetProjektuKopiujPozycjeWorker(Context context) { this.context = context; }

        public IBudzetowany Cel { get; set; }
        public Params Pars { get; set; }

        public class Params : ContextBase
        {
            public Params(Context context) : base(context) { }
            public IBudzetowany Zrodlo { get; set; }
            public bool KopiujWartosciPlanow { get; set; } = true;
        }

        public void KopiujPozycje()
        {
            var cel = ((Projekt)Cel).BudzetPodstawowy;
            foreach (var p in ((Projekt)Pars.Zrodlo).BudzetPodstawowy.PozycjeBudzProj.Where(p => p.Nadrzedna == null).ToList())
                Kopiuj(p, cel, null);
        }

        void Kopiuj(PozycjaBudzProj p, BudzetProjektu cel, PozycjaBudzProj nadrzedna)
        {
            var zm = ZadaniaModule.GetInstance(context);
            var kopia = new PozycjaBudzProj { BudzetProjektu = cel, Nadrzedna = nadrzedna, Symbol = p.Symbol, Nazwa = p.Nazwa, RodzajPozycjiBudzetu = p.RodzajPozycjiBudzetu, RozliczanieIlosci = p.RozliczanieIlosci };
            zm.PozycjeBudzProj.AddRow(kopia);
            if (Pars.KopiujWartosciPlanow)
                foreach (var k in p.KwotyBudzProj.ToList())
                    zm.KwotyBudzProj.AddRow(new KwotaBudzProj { PozycjaBudzProj = kopia, RodzajKwotyBudzProj = k.RodzajKwotyBudzProj, Kwota = k.Kwota });
            foreach (var d in p.Podrzedne.ToList()) Kopiuj(d, cel, kopia);
        }
    }
}
