// Stand-in for the ERP host: the trade module (HandelModule), document definitions, document relations and their enums.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Magazyny;
using Soneta.Towary;

namespace Soneta.Handel
{
    public enum StanDokumentuHandlowego { Bufor, Zatwierdzony }
    public enum KategoriaHandlowa { Inna, FakturaSprzedaży, FakturaZamówieniaOdbiorcy, MaterialowyRozchodZew }
    public enum TypRelacjiHandlowej { OdbiórZObsłudzeLogistyczną, Faktura, Korekta }

    public class HandelModule : Module
    {
        public static HandelModule GetInstance(ISessionable o) => o.Session.GetModule<HandelModule>();
        public DokHandloweTable DokHandlowe => Tbl<DokHandloweTable>("DokHandlowe");
        public PozycjeDokHanTable PozycjeDokHan => Tbl<PozycjeDokHanTable>("PozycjeDokHan");
        public DefDokHandlowychTable DefDokHandlowych => Tbl<DefDokHandlowychTable>("DefDokHandlowych");
        public Table<RelacjaHandlowa> RelacjeHandlowe => Tbl<Table<RelacjaHandlowa>>("RelacjeHandlowe");
        public Table<RelacjaPozycjiHandlowej> RelacjePozycji => Tbl<Table<RelacjaPozycjiHandlowej>>("RelacjePozycji");
        public MagazynyModule Magazyny => MagazynyModule.GetInstance(this);
        public TowaryModule Towary => TowaryModule.GetInstance(this);

        public class DokHandloweTable : Table<DokumentHandlowy>
        {
            public Key<DokumentHandlowy> WgDefinicja => new Key<DokumentHandlowy>(this, "Definicja");
            public Key<DokumentHandlowy> WgData => new Key<DokumentHandlowy>(this, "Data");
        }

        public class PozycjeDokHanTable : Table<PozycjaDokHandlowego>
        {
            public Key<PozycjaDokHandlowego> WgDokument => new Key<PozycjaDokHandlowego>(this, "Dokument");
            public Key<PozycjaDokHandlowego> WgTowar => new Key<PozycjaDokHandlowego>(this, "Towar");
        }

        public class DefDokHandlowychTable : Table<DefDokHandlowego>
        {
            public UniqueKey<DefDokHandlowego> WgSymbolu => new UniqueKey<DefDokHandlowego>(this, "Symbol");
        }
    }

    public class DefDokHandlowego : Row
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public KategoriaHandlowa Kategoria { get; set; }
        public TypPartii TypPartiiMagazynowej { get; set; }
        /// <summary>How an approved document of this definition moves stock: 1 receipt, -1 issue, 0 none.</summary>
        public int KierunekMagazynu { get; set; }
        public override string ToString() => Symbol;
    }

    /// <summary>A relation of a parent (Nadrzedny) and a child (Podrzedny) row of a given type.</summary>
    public abstract class Relacja<T> : Row where T : Row
    {
        public TypRelacjiHandlowej Typ { get; set; }
        public T Nadrzedny { get; set; }
        public T Podrzedny { get; set; }
    }
    public class RelacjaHandlowa : Relacja<DokumentHandlowy> { }
    public class RelacjaPozycjiHandlowej : Relacja<PozycjaDokHandlowego> { }

    /// <summary>The rows related to one row, children or parents: [typ] gives the first, Wg(typ) all (null: of any type).</summary>
    public class Relacje<T> where T : Row
    {
        readonly Table table;
        readonly T row;
        readonly bool podrzedne;
        internal Relacje(Table table, T row, bool podrzedne) { this.table = table; this.row = row; this.podrzedne = podrzedne; }

        public T this[TypRelacjiHandlowej typ] => Wg(typ).FirstOrDefault();
        public IEnumerable<T> Wg(TypRelacjiHandlowej? typ) => table.Cast<Relacja<T>>()
            .Where(r => (typ == null || r.Typ == typ) && (podrzedne ? r.Nadrzedny : r.Podrzedny) == row)
            .Select(r => podrzedne ? r.Podrzedny : r.Nadrzedny).ToList();

        internal static void Usun(Table table, T row)
        {
            foreach (var r in table.Cast<Relacja<T>>().Where(r => r.Nadrzedny == row || r.Podrzedny == row).ToList()) r.Delete();
        }
    }
}
