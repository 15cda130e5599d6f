// Stand-in for the ERP host: projects and project definitions of the tasks module.
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Types;
using Soneta.Zadania.Budzetowanie;

namespace Soneta.Zadania
{
    public class ProjektTable : Table<Projekt>
    {
        public Key<Projekt> WgDefinicja => new Key<Projekt>(this, "Definicja");
        public UniqueKey<Projekt> NumerWgNumeruDokumentu => new UniqueKey<Projekt>(this, "Numer");
    }

    public class DefProjektuTable : Table<DefProjektu>
    {
        public UniqueKey<DefProjektu> WgSymbolu => new UniqueKey<DefProjektu>(this, "Symbol");
    }

    public class DefProjektu : Row
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public override string ToString() => Symbol;
    }

    public class Projekt : Row, IBudzetowany
    {
        public ZadaniaModule Module => ZadaniaModule.GetInstance(this);
        public DefProjektu Definicja { get; set; }
        /// <summary>The document number, e.g. "P/4/2026".</summary>
        public string Numer { get; set; }
        public string Seria { get; set; }
        public Date Data { get; set; }
        public string Nazwa { get; set; } = "";
        public Date DataOd { get; set; }
        public Kontrahent Kontrahent { get; set; }
        public Operator Prowadzacy { get; set; }
        public Operator Wykonujacy { get; set; }
        /// <summary>The contractor's representative (a document's OsobaKontrahenta).</summary>
        public Row Przedstawiciel { get; set; }

        public SubTable<Zadanie> Zadania => new SubTable<Zadanie>(Module.Zadania, new FieldCondition.Equal("Projekt", this));
        /// <summary>The project's first budget (lowest ID), or null.</summary>
        public BudzetProjektu BudzetPodstawowy => Module.BudzetyProjektu.WgProjekt[this].Cast<BudzetProjektu>().OrderBy(b => b.ID).FirstOrDefault();

        public override string ToString() => string.IsNullOrEmpty(Numer) ? Nazwa : Numer;
    }
}
