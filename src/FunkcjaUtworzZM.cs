/*
 * Creates a ZM trade document for a labour or services budget position and returns it. The
 * document uses the company warehouse, takes its contractor from the position's project, and
 * records that project and the position as features, all in one transaction on the context
 * session.
 */
using System;
using Soneta.Business;
using Soneta.Zadania.Budzetowanie;
using Soneta.Handel;
using Soneta.Zadania;

[assembly: Worker(typeof(talsaDex.FunkcjaUtworzZM), typeof(PozycjaBudzProj))]
namespace talsaDex
{
    public class FunkcjaUtworzZM
    {
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        [Context]
        public PozycjaBudzProj Pozycja
        {
            get { return pozycja; }
            set { pozycja = value; }
        }

        [Action(
        "Twrórz ZM",
        Description = "Dodaj zapotrzebowanie materiałowe",
        Priority = 1000,
        Icon = ActionIcon.Configuration,
        Mode = ActionMode.ReadOnlySession | ActionMode.Menu,
        Target = ActionTarget.ToolbarWithText)]
        public DokumentHandlowy Funkcja()
        {
            // The document is created inside the transaction and returned after the commit.
            DokumentHandlowy dok = null;
            HandelModule hm = HandelModule.GetInstance(Pozycja.Session);

            using (ITransaction ts = cx.Session.Logout(true))
            {
                dok = new DokumentHandlowy();
                dok.Magazyn = hm.Magazyny.Magazyny.Firma;
                dok.Definicja = hm.DefDokHandlowych.WgSymbolu["ZM"];
                hm.DokHandlowe.AddRow(dok);

                // The contractor comes from the project that owns the position's budget.
                dok.Kontrahent = (Soneta.CRM.Kontrahent)Pozycja.BudzetProjektu.Projekt.Kontrahent;
                dok.Features["DokProjekt"] = (Projekt)Pozycja.BudzetProjektu.Projekt;
                dok.Features["DokPozycjaBudżetu"] = Pozycja;

                ts.CommitUI();
            }

            return dok;

        }

        /// <summary>
        /// The action is visible only for positions of the labour or services type, such as the
        /// ROBOCIZNA children made by FunkcjaDodajPozycjeKosztowe.
        /// </summary>
        public static bool IsVisibleFunkcja(PozycjaBudzProj Pozycja)
        {
            return Pozycja.RodzajPozycjiBudzetu == RodzajPozycjiBudzetu.RobociznaUslugi;
        }

        private Context cx;
        private PozycjaBudzProj pozycja;

        
    }
}
