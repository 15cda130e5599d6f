/*
 * Creates a base budget for a project and fills it with positions copied from another project. A
 * project with an empty name is first named "Nowy Projekt" in its own transaction, and then the
 * budget is created. Copying is attempted only if the project has a base budget afterwards.
 */
using System;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;

[assembly: Worker(typeof(talsaDex.FunkcjaTworzBudzet), typeof(Projekt))]
namespace talsaDex
{
    public class FunkcjaTworzBudzet
    {
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        [Context]
        public Projekt Projekt
        {
            get { return projekt; }
            set { projekt = value; }
        }

        [Action("Twórz budżet",
        Description = "Inicjuje budżet",
        Priority = 1000,
        Icon = ActionIcon.Highlight,
        Mode = ActionMode.Progress | ActionMode.SingleSession | ActionMode.SingleObject,
        Target = ActionTarget.ToolbarWithText)]
        public void Funkcja()
        {
            // The name is filled in and committed before the budget is created.
            if (Projekt.Nazwa.Length == 0)
            {
                using (ITransaction ts = cx.Session.Logout(true))
                {
                    Projekt.Nazwa = "Nowy Projekt";
                    ts.CommitUI();
                }
            }



            BudzetProjektuUtworzWorker utw = new BudzetProjektuUtworzWorker();
            utw.Budzetowany = Projekt;
            utw.UtworzBudzetProjektu();

            if (Projekt.BudzetPodstawowy != null)
            {
                BudzetProjektuKopiujPozycjeWorker krk = new BudzetProjektuKopiujPozycjeWorker(Context);
                krk.Cel = Projekt;
                krk.Pars = new BudzetProjektuKopiujPozycjeWorker.Params(Context);
                // Only the position structure is copied, without plan values.
                krk.Pars.KopiujWartosciPlanow = false;

                ZadaniaModule zm = ZadaniaModule.GetInstance(Context.Session);
                //PROJEKTY
                krk.Pars.Zrodlo = zm.Projekty[4]; //jakis inny budzet jako wzorzec


                krk.KopiujPozycje();

            }

        }

        /// <summary>
        /// The action is shown only while the project has no base budget.
        /// </summary>
        public static bool IsVisibleFunkcja(Projekt projekt)
        {
            return (projekt.BudzetPodstawowy ==null);
        }
        private Context cx;
        private Projekt projekt;
    }
}
