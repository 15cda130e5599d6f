/*
 * Adds a toolbar action to tasks (Zadanie) that copies values edited in an AdnotacjeParms object
 * onto the current task inside one transaction. The description always overwrites Opis, while the
 * deadline, contact date and state are written only when they differ from the original values held
 * in the same parameters. The static check offers the action only for active tasks whose
 * definition symbol matches a constant from PrzylaczaZleceniaCRMViewInfo.
 */
using System;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Types;
using Soneta.Business.UI;
using static Soneta.Zadania.ZadaniaModule;

[assembly: Worker(typeof(talsaDex.FunkcjaDodajAdnotacje), typeof(Zadanie))]
namespace talsaDex
{
    public class FunkcjaDodajAdnotacje
    {
        private Context cx;
        private Zadanie zadanie;

        [Context]
        public Context Context
        {
            get
            {
                return cx;
            }
            set
            {
                cx = value;
            }
        }

        [Context]
        public Zadanie Zadanie
        {
            get
            {
                return zadanie;
            }
            set
            {
                zadanie = value;
            }
        }

        /// <summary>
        /// Carries each edited value beside its original, so the comparisons below detect what the
        /// user changed.
        /// </summary>
        [Context]
        public AdnotacjeParms Parms { get; set; }

        [Action(
            "Dodaj adnotacje",
            Description = "Dodaj adnotacje",
            Priority = 1000,
            Icon = ActionIcon.Undo,
            Mode = ActionMode.SingleRecord,
            Target = ActionTarget.ToolbarWithText)]
        public void FunkcjaAdnotacje()
        {
            // Changes are kept only by CommitUI at the end; an exception before it skips the
            // commit.
            using (ITransaction trans = Zadanie.Session.Logout(true))
            {

                Zadanie.Opis = Parms.Tekst;
                

                // The deadline is a history feature keyed by date, so a change stores an entry
                // under today rather than replacing earlier entries.
                if (Parms.terminOrg != Parms.Termin)
                {
                    ((HistoryFeature)Zadanie.Features["PrzyDataRealizacjiZlec"])[Date.Today] = Parms.Termin;
                }

                if (Parms.DataKontaktu != Parms.DataKontaktuOrg)
                {

                    Zadanie.Features["PrzDataKontaktOdb"] = Parms.DataKontaktu;
                }

                if (Parms.StanZlecenia != Parms.StanZleceniaOrg)
                {
                    Zadanie.StanZadania = Parms.StanZlecenia;
                }

                trans.CommitUI();
            }
        }
        public static bool IsVisibleFunkcjaAdnotacje(Zadanie Zadanie)
        {
            return Zadanie.Aktywny && Zadanie.Definicja.Symbol == PrzylaczaZleceniaCRMViewInfo.DEF_ZAD;
        }
    }
}
