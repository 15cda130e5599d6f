/*
 * Adds three child cost positions under the selected budget position, one each for materials,
 * subcontractors and labour. Each child is created in its own transaction on the context session,
 * inherits the parent's budget, and takes its symbol and name from the parent's.
 */
using System;
using Soneta.Business;
using Soneta.Zadania.Budzetowanie;
using Soneta.Zadania;

[assembly: Worker(typeof(talsaDex.FunkcjaDodajPozycjeKosztowe), typeof(PozycjaBudzProj))]
namespace talsaDex
{
    public class FunkcjaDodajPozycjeKosztowe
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
        "Dodaj pozycje kosztowe",
        Description = "Generuj protokół odbioru dla tej pozycji",
        Priority = 1000,
        Icon = ActionIcon.AppLink,
        Mode = ActionMode.ReadOnlySession | ActionMode.Menu,
        Target = ActionTarget.ToolbarWithText)]
        public void Funkcja()
        {
            DodajPozycje("MATERIAŁ", "Materiały");
            DodajPozycje("PODWYKONAWCY", "Podwykonawcy");
            DodajPozycje("ROBOCIZNA", "Robocizna");
        }

        /// <summary>
        /// For example, with a parent symbol "A1", the call with "MATERIAŁ" creates "MATERIAŁ.A1"
        /// named "Materiały " plus the parent's name.
        /// </summary>
        private void DodajPozycje(string Symbol, string Nazwa)
        {
            ZadaniaModule zm = ZadaniaModule.GetInstance(Pozycja.Session);

            using (ITransaction ts = cx.Session.Logout(true))
            {
                PozycjaBudzProj nowaPozycja = new PozycjaBudzProj();
                // The row is added to the table before its fields are set.
                zm.PozycjeBudzProj.AddRow(nowaPozycja);

                nowaPozycja.BudzetProjektu = pozycja.BudzetProjektu;
                nowaPozycja.Nadrzedna = Pozycja;

                nowaPozycja.Symbol = Symbol+"."+Pozycja.Symbol;
                nowaPozycja.Nazwa = Nazwa + " " + Pozycja.Nazwa;
                // Only the ROBOCIZNA child becomes labour or services, which is the type
                // FunkcjaUtworzZM shows its action for. The other two children become plain costs.
                nowaPozycja.RodzajPozycjiBudzetu = Symbol == "ROBOCIZNA" ? RodzajPozycjiBudzetu.RobociznaUslugi : RodzajPozycjiBudzetu.Koszt;

                ts.CommitUI();

            }
       

        }

        private Context cx;
        private PozycjaBudzProj pozycja;
    }
}
