// Stand-in for the ERP host: the ledger's analytic descriptions (KsiegaModule, ElemOpisuAnalitycznego) of document lines.
using Soneta.Business;
using Soneta.Handel;
using Soneta.Types;
using Soneta.Zadania.Budzetowanie;

namespace Soneta.Ksiega
{
    public class KsiegaModule : Module
    {
        public static KsiegaModule GetInstance(ISessionable o) => o.Session.GetModule<KsiegaModule>();
        public OpisAnalitycznyTable OpisAnalityczny => Tbl<OpisAnalitycznyTable>("OpisAnalityczny");

        public class OpisAnalitycznyTable : Table<ElemOpisuAnalitycznego>
        {
            public Key<ElemOpisuAnalitycznego> WgPozycjaBudzProj => new Key<ElemOpisuAnalitycznego>(this, "PozycjaBudzProj");
            public Key<ElemOpisuAnalitycznego> WgZrodlo => new Key<ElemOpisuAnalitycznego>(this, "Zrodlo");
        }
    }

    /// <summary>An amount of a source line charged to a budget item, under a symbol and a dimension.</summary>
    public abstract class ElemOpisuAnalitycznego : Row
    {
        public PozycjaDokHandlowego Zrodlo { get; set; }
        public BudzetProjektu IBudzetProjektu { get; set; }
        public PozycjaBudzProj PozycjaBudzProj { get; set; }
        public Currency Kwota { get; set; }
        public Amount Ilosc { get; set; }
        public string Symbol { get; set; }
        public string Wymiar { get; set; }
    }

    public class ElementOpisuZrodla : ElemOpisuAnalitycznego
    {
        public ElementOpisuZrodla() { }
        public ElementOpisuZrodla(PozycjaDokHandlowego zrodlo) { Zrodlo = zrodlo; }
    }
}
