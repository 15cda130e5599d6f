/*
 * A parameter object for choosing revenue items of a project budget. Pozycje is required, and
 * GetListPozycje supplies the candidates: items of the BudzetProjektu found in the context whose
 * kind is Przychod. Static fields hold feature-name strings.
 */
using System;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kadry;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Soneta.Ksiega;
using Soneta.Core;



namespace talsaDex
{
    public class POParms : ContextBase
    {
        Context cx;
        ZadaniaModule zm;
        public POParms(Context context)
           : base(context)
        {
            this.cx = context;
            zm = ZadaniaModule.GetInstance(context.Session);
        }
        [Required]
        [Caption("Pozycje")]
        public PozycjaBudzProj[] Pozycje
        {
            get;
            set;
        }

        public Object GetListPozycje()
        {
            RowCondition condition = new FieldCondition.Equal("RodzajPozycjiBudzetu", RodzajPozycjiBudzetu.Przychod);
            // The budget is read from the context stored by the constructor at the moment the list
            // is requested.
            BudzetProjektu budzet = (BudzetProjektu)cx[typeof(BudzetProjektu)];
            return zm.PozycjeBudzProj.WgBudzetProjektu[budzet][condition];
        }
        public static string F_TYPDNIA = "ZadTypDnia";
        public static string F_ZadBudzet = "ZadBudzet";
        public static string F_ZadFazaBudżetu = "ZadFazaBudżetu";
        public static string F_ZadPracownik = "Pracownik";
    }
}
