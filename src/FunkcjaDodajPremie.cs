/*
 * Creates one PREMIA task for each employee chosen in the CPremiaParms form. Each task is added
 * and committed in its own transaction on the context session, and the month, budget, position and
 * amount are all taken from the same form values.
 */
using System;
using Soneta.Business;
using Soneta.Zadania;

[assembly: Worker(typeof(talsaDex.FunkcjaDodajPremie), typeof(Zadanie))]
namespace talsaDex
{
    public class FunkcjaDodajPremie
    {

        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        [Context]
        public Zadanie[] Zadania
        {
            get { return zadania; }
            set { zadania = value; }
        }

        [Context]
        public CPremiaParms Parms
        {
            get { return parms; }
            set { parms = value; }
        }

        [Action(
       "Dodaj premię",
       Description = "Dodaj premię",
       Priority = 1000,
       Icon = ActionIcon.Money,
       Mode = ActionMode.ReadOnlySession | ActionMode.Menu,
       Target = ActionTarget.ToolbarWithText)]
        public void Funkcja()
        {
            ZadaniaModule zm = ZadaniaModule.GetInstance(cx.Session);

            foreach (Soneta.Kadry.Pracownik pr in Parms.Pracownicy)
            {
                // One transaction per employee, so each task is committed separately.
                using (ITransaction ts = cx.Session.Logout(true))
                {
                    Zadanie zad = new Zadanie();
                    zad.Definicja = zm.DefZadan.WgSymbolu["PREMIA"];
                    zm.Zadania.AddRow(zad);


                    zad.Features["MiesiacRozliczenia"] = Parms.Miesiac;
                    // The form's objects are stored as they are, without fetching them again,
                    // because the tasks are created in the same context session. The feature names
                    // are shared with CPParms.
                    zad.Features[CPParms.F_ZadBudzet] = Parms.Budzet;
                    zad.Features[CPParms.F_ZadFazaBudżetu] = Parms.FazaProjektu;
                    zad.Features[CPParms.F_ZadPracownik] = pr;
                    zad.Features["KwotaPremii"] = Parms.Kwota;

                    ts.CommitUI();
                }

            }


        }

        private Context cx;
        private Zadanie[] zadania;
        private CPremiaParms parms;
    }
}
