/*
 * Adds two actions to tasks of the progress-report definition. One creates a child task with
 * definition "PP" under the current task and returns it. The other cleans the monthly progress
 * features of the current task.
 */
using System;
using Soneta.Business;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Business.Db;

[assembly: Worker(typeof(talsaDex.FunkcjaDodajPostepPrac), typeof(Zadanie))]
namespace talsaDex
{
    public class FunkcjaDodajPostepPrac
    {
        Context cx;
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        Zadanie zadanie;
        [Context]
        public Zadanie Zadanie
        {
            get { return zadanie; }
            set { zadanie = value; }
        }
        [Action("Dodaj PP",
            Target = ActionTarget.ToolbarWithText,
            Mode = ActionMode.SingleSession)]
        public Zadanie Funkcja()
        {
            Zadanie noveZadanie =new Zadanie();
            using (ITransaction t = Zadanie.Session.Logout(true))
            {
                noveZadanie = new Zadanie();
                var modul = ZadaniaModule.GetInstance(Zadanie.Session);                
                // The definition is looked up by the symbol "PP", and the new task gets the
                // current task as Nadrzedne before it is added to the Zadania table.
                noveZadanie.Definicja = modul.DefZadan.WgSymbolu["PP"];
                noveZadanie.Nadrzedne=Zadanie;
                modul.Zadania.AddRow(noveZadanie);
                t.CommitUI();
            }
            return noveZadanie;
        }


        /// <summary>
        /// Unlike the other progress actions, this check does not require the task to be active.
        /// </summary>
        public static bool IsVisibleFunkcja(Zadanie Zadanie)
        {
            return Zadanie.Definicja.Symbol==PrzylaczaZleceniaCRMViewInfo.DEF_ZAD;
        }

        [Action("Narzędzia/Napraw PP",          
            Target = ActionTarget.Menu,
            Mode=ActionMode.SingleSession)]
        public void UzupelnijPostep()
        {
            using (ITransaction t = Zadanie.Session.Logout(true))
            {
                // Covers the same 60 "PPI" slots that OstatniPostepPracId scans, removing line
                // feeds, tabs and carriage returns from each stored text.
                for(int i=1;i<=60;i++) {
                    Zadanie.Features["PPI" + i] = ((string)(Zadanie.Features[@"PPI" + i]))
    .Replace("\n", string.Empty)
    .Replace("\t", string.Empty)
    .Replace("\r", string.Empty) ;
                    }
                t.CommitUI();
            }
        }
        }
}
