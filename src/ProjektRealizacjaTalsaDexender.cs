using Soneta.Business;
using Soneta.Handel;
using Soneta.Zadania;


[assembly: Worker(typeof(talsaDex.ProjektRealizacjaTalsaDexender), typeof(Projekt))]
namespace talsaDex
{
    /// <summary>
    /// Lists the project's realisation documents: the PROT acceptance protocols whose DokProjekt
    /// feature is this project (FunkcjaProtokolOdbioru makes them; invoices are issued from them).
    /// </summary>
    class ProjektRealizacjaTalsaDexender
    {
        [Context]
        public Projekt Projekt { get; set; }

        public View RealizacjaDok
        {
            get
            {
                HandelModule hm = HandelModule.GetInstance(Projekt.Session);
                RowCondition cond = new FieldCondition.Equal("Features.DokProjekt", Projekt);
                return hm.DokHandlowe.WgDefinicja[hm.DefDokHandlowych.WgSymbolu["PROT"]][cond].CreateView();
            }
        }
    }
}
