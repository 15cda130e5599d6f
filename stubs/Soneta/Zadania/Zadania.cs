// Stand-in for the ERP host: the tasks module (its tables), tasks, task definitions and task states.
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Types;
using Soneta.Zadania.Budzetowanie;

namespace Soneta.Zadania
{
    public class ZadaniaModule : Module
    {
        public static ZadaniaModule GetInstance(ISessionable o) => o.Session.GetModule<ZadaniaModule>();

        public ZadanieTable Zadania => Tbl<ZadanieTable>("Zadania");
        public DefZadaniaTable DefZadan => Tbl<DefZadaniaTable>("DefZadan");
        public StanZadaniaTable StanyZadania => Tbl<StanZadaniaTable>("StanyZadania");
        public ProjektTable Projekty => Tbl<ProjektTable>("Projekty");
        public DefProjektuTable DefProjektow => Tbl<DefProjektuTable>("DefProjektow");
        public BudzetProjektuTable BudzetyProjektu => Tbl<BudzetProjektuTable>("BudzetyProjektu");
        public PozycjaBudzProjTable PozycjeBudzProj => Tbl<PozycjaBudzProjTable>("PozycjeBudzProj");
        public KwotaBudzProjTable KwotyBudzProj => Tbl<KwotaBudzProjTable>("KwotyBudzProj");
        public UrzadzenieTable Urzadzenia => Tbl<UrzadzenieTable>("Urzadzenia");
        public UrzadzenieUzyteTable UrzadzeniaUzyte => Tbl<UrzadzenieUzyteTable>("UrzadzeniaUzyte");
        public TypUrzadzeniaTable TypyUrzadzen => Tbl<TypUrzadzeniaTable>("TypyUrzadzen");
        public DokumentCRMTable DokumentyCRM => Tbl<DokumentCRMTable>("DokumentyCRM");

        public class ZadanieTable : Table<Zadanie>
        {
            public Key<Zadanie> WgDefinicja => new Key<Zadanie>(this, "Definicja");
        }

        public class DefZadaniaTable : Table<DefZadania>
        {
            public UniqueKey<DefZadania> WgSymbolu => new UniqueKey<DefZadania>(this, "Symbol");
        }

        public class StanZadaniaTable : Table<StanZadania>
        {
            public Key<StanZadania> WgDefinicja => new Key<StanZadania>(this, "Definicja");
        }

        /// <summary>A task's state follows its definition; Aktywny follows the state.</summary>
        public abstract class ZadanieRow : Row
        {
            DefZadania definicja;
            public ZadaniaModule Module => GetInstance(this);

            /// <summary>Setting it on a task in a session puts the task into the definition's first state.</summary>
            public DefZadania Definicja
            {
                get => definicja;
                set
                {
                    definicja = value;
                    if (Session != null && StanZadania?.Definicja != value) StanZadania = value?.PierwszyStan;
                }
            }
            public StanZadania StanZadania { get; set; }
            public bool Aktywny => StanZadania?.Aktywny ?? true;

            protected internal override void OnAdded() => StanZadania ??= Definicja?.PierwszyStan;
        }

        public abstract class DefZadaniaRow : Row
        {
            public string Symbol { get; set; }
            public string Nazwa { get; set; }
            public SubTable<StanZadania> Stany => new SubTable<StanZadania>(GetInstance(this).StanyZadania, new FieldCondition.Equal("Definicja", this));
            public StanZadania PierwszyStan => Stany.OrderBy(s => s.ID).FirstOrDefault();
            public override string ToString() => Symbol;
        }

        public abstract class StanZadaniaRow : Row
        {
            public DefZadania Definicja { get; set; }
            public string Kod { get; set; }
            public string Nazwa { get; set; }
            public bool Aktywny { get; set; }
            public override string ToString() => Nazwa;
        }

        public abstract class BudzetProjektuRow : Row
        {
            public ZadaniaModule Module => GetInstance(this);
            public SubTable<PozycjaBudzProj> PozycjeBudzProj => new SubTable<PozycjaBudzProj>(Module.PozycjeBudzProj, new FieldCondition.Equal("BudzetProjektu", this));
        }
    }

    public class DefZadania : ZadaniaModule.DefZadaniaRow { }

    public class StanZadania : ZadaniaModule.StanZadaniaRow { }

    public class Zadanie : ZadaniaModule.ZadanieRow
    {
        Urzadzenie urzadzenie;
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public string Uwagi { get; set; } = "";
        public Date DataOd { get; set; }
        public Date DataDo { get; set; }
        public TimeSec CzasOd { get; set; }
        public TimeSec CzasDo { get; set; }
        public Operator Prowadzacy { get; set; }
        public Operator Wykonujacy { get; set; }
        public Kontrahent Kontrahent { get; set; }
        public Projekt Projekt { get; set; }
        public Zadanie Nadrzedne { get; set; }

        /// <summary>A new task starts on the current date.</summary>
        protected internal override void OnAdded()
        {
            base.OnAdded();
            if (DataOd.IsEmpty) DataOd = Date.Today;
        }

        /// <summary>Setting it on a task in a session gives the task its used-device row (or moves that row to the device).</summary>
        public Urzadzenie Urzadzenie
        {
            get => urzadzenie ?? UrzadzeniaUzyte.GetFirst()?.Urzadzenie;
            set
            {
                urzadzenie = value;
                if (Session == null || value == null) return;
                var uu = UrzadzeniaUzyte.GetFirst();
                if (uu != null) uu.Urzadzenie = value;
                else Module.UrzadzeniaUzyte.AddRow(new UrzadzenieUzyte { Zadanie = this, Urzadzenie = value, StanZadania = StanZadania });
            }
        }

        public SubTable<UrzadzenieUzyte> UrzadzeniaUzyte => new SubTable<UrzadzenieUzyte>(Module.UrzadzeniaUzyte, new FieldCondition.Equal("Zadanie", this));
        public SubTable<DokumentCRM> DokumentyCRM => new SubTable<DokumentCRM>(Module.DokumentyCRM, new FieldCondition.Equal("Zadanie", this));
        public AttachmentSet Attachments => new AttachmentSet(this);

        /// <summary>The trade document among the task's CRM documents, the default one first.</summary>
        public DokumentHandlowy DokHanHan => DokumentyCRM.OrderByDescending(d => d.Domyslny).Select(d => d.Dokument).OfType<DokumentHandlowy>().FirstOrDefault();

        public override string ToString() => Nazwa ?? base.ToString();
    }
}
