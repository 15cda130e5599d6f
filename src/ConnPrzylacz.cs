/*
 * Adds actions to projects and tasks in the Soneta Business platform that read and write the
 * connection order task, which a project exposes through its "ZleceniePrzylacz" feature. Each
 * worker class receives its Context and the selected row through [Context] properties, and its
 * IsVisibleFunkcja method decides whether the action is offered. PostepPracParms is the shared
 * parameter form for progress entries. It finds the task either directly or through the project,
 * and maps a year and month to a slot number MId. The two progress actions then store the edited
 * text in the task feature "PPI" followed by that slot number, inside an editing transaction
 * committed with CommitUI.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Magazyny;
using System.Web;
using Soneta.Core;
using System.IO.Compression;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using Soneta.Handel;
using Soneta.Business.Db;

[assembly: Worker(typeof(talsaDex.FunkcjaUstawUzytkownikaPrzylacza), typeof(Projekt))]
[assembly: Worker(typeof(talsaDex.FunkcjaDodajAdnotacjeProjekt), typeof(Projekt))]
[assembly: Worker(typeof(talsaDex.FunkcjaDodajPostepPracProjekt), typeof(Projekt))]
[assembly: Worker(typeof(talsaDex.FunkcjaDodajPostepPracZlecenia), typeof(Zadanie))]
namespace talsaDex
{
    /// <summary>
    /// Copies the project's Prowadzacy into Wykonujacy of the project's connection order task.
    /// </summary>
    public class FunkcjaUstawUzytkownikaPrzylacza
    {
        Context cx;
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        Projekt projekt;
        [Context]
        public Projekt Projekt
        {
            get { return projekt; }
            set { projekt = value; }
        }

        [Action("Techniczne/Ustaw prowadzącego na przylaczu",
            Description = "Ustaw Prowadzacego przylacza", Priority = 1000,
            Mode = ActionMode.SingleSession, Target = ActionTarget.Menu,Icon=ActionIcon.Default)]
        public void Funkcja()
        {
            using (ITransaction t = Projekt.Session.Logout(true))
            {
                Zadanie zad = (Zadanie)Projekt.Features["ZleceniePrzylacz"];
                zad.Wykonujacy= Projekt.Prowadzacy;
                t.CommitUI();
            }
        }
        /// <summary>
        /// The try/catch turns any exception raised while reading the feature into false, so the
        /// action is hidden instead of failing.
        /// </summary>
        public static bool IsVisibleFunkcja(Projekt Projekt)
        {
            try
            {
                return (Projekt.Features["ZleceniePrzylacz"] != null);
            } catch
            {
                return false;
            }
        }
    }


    /// <summary>
    /// Edits the project's connection order task. Its Opis gets the entered text, and its
    /// realisation date history gets a new entry when the date was changed.
    /// </summary>
    public class FunkcjaDodajAdnotacjeProjekt
    {
        Context cx;
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        Projekt projekt;
        [Context]
        public Projekt Projekt
        {
            get { return projekt; }
            set { projekt = value; }
        }

        [Context]
        public AdnotacjeParms Parms { get; set; }
        [Action("Dodaj adnotacje",
            Description = "Dodaj adnotacje", Priority = 1000,
            Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.Default)]
        public void Funkcja()
        {
            // Ustaw runs through the session's ExecuteSpecialAccessSection instead of being called
            // directly; the edit itself is the same.
            Projekt.Session.ExecuteSpecialAccessSection(new Method(Ustaw));
        }
        public void Ustaw()
        {
            using (ITransaction t = Projekt.Session.Logout(true))
            {
                Zadanie zad = (Zadanie)Projekt.Features["ZleceniePrzylacz"];
                zad.Opis = Parms.Tekst;
                // The history entry is written only when the entered date differs from terminOrg,
                // so confirming the form with the date unchanged adds nothing to the history.
                if (Parms.terminOrg != Parms.Termin)
                {
                    // The feature is a HistoryFeature indexed by date, and the new value is stored
                    // under today's date.
                    var h = (HistoryFeature)zad.Features["PrzyDataRealizacjiZlec"];
                    h[Date.Today] = Parms.Termin;
                }

                t.CommitUI();
            }

        }
        
        public static bool IsVisibleFunkcja(Projekt Projekt)
        {
            try
            {
                return (Projekt.Features["ZleceniePrzylacz"] != null);
            }
            catch
            {
                return false;
            }
        }

    }




    /// <summary>
    /// Parameter form shared by both "Dodaj postęp prac" actions. It works out which task is
    /// edited, which monthly slot is selected and what text that slot already holds.
    /// </summary>
    public class PostepPracParms : ContextBase
    {
        public PostepPracParms(Context cx)
            : base(cx)
        {
            bm = BusinessModule.GetInstance(cx.Session);
            // A task in the context is used directly. Otherwise the task is taken from the
            // project's "ZleceniePrzylacz" feature. With neither in the context, z stays null.
            if (cx.Contains(typeof(Zadanie)))
                cx.Get<Zadanie>(out z);
            else if (cx.Contains(typeof(Projekt)))
            {
                cx.Get<Projekt>(out projekt);
                z = (Zadanie)projekt.Features["ZleceniePrzylacz"];
            }
            // rokmiesiac already holds YearMonth.Today from its initializer, so the form opens on
            // the current month's stored text and slot.
            tekst = (MemoText)GetTextForMonth(z, RokMiesiac);
            MId = GetMontId(z, RokMiesiac);
        }
        /// <summary>
        /// Zwraca Tekst do wyświetlania
        /// </summary>
        public static string GetTextForMonth(Zadanie Zad, YearMonth miesiac)
        {
            int id = GetMontId(Zad, miesiac);
            return (string)Zad.Features[@"PPI" + id];
        }
        /// <summary>
        /// The slot number counts months from January of the task's "PrzylaczeRok" year, starting
        /// at 1. With PrzylaczeRok Y, March of year Y+1 gives (1 * 12) + 3 = 15. Any month before
        /// year Y gives 0 or less, and the method returns 0.
        /// </summary>
        public static int GetMontId(Zadanie Zad, YearMonth miesiac)
        {
            int rok = (int)Zad.Features["PrzylaczeRok"];
            int v = (miesiac.Year - rok) * 12 + miesiac.Month;
            if (v > 0) return v;
            return 0;
        }
        /// <summary>
        /// Inverse of GetMontId: slot 15 is January of PrzylaczeRok plus 14 months, which is March
        /// of the following year.
        /// </summary>
        public static YearMonth GetYearMonth(Zadanie Zad, int montId)
        {
            int rok = (int)Zad.Features["PrzylaczeRok"];
            YearMonth ym = new YearMonth(rok, 1);
            return ym.AddMonths(montId - 1);
        }
        /// <summary>
        /// id ostatniej wypelnionej pozycji
        /// </summary>
        public static  int OstatniPostepPracId(Zadanie Zad)
        {
            // Scans slots 1 to 60 and keeps the highest one whose text is not empty; returns 0
            // when every slot is empty.
            int found = 0;
            for (int i = 1; i <= 60; i++)
            { 
                    if ((string)Zad.Features[@"PPI" + i] !="")
                    {
                        found = i;
                    }
            }
            return found;
        }
        BusinessModule bm;
        Zadanie z;

        /// <summary>
        /// Initial month of the form; the constructor reads it through RokMiesiac.
        /// </summary>
        YearMonth rokmiesiac=YearMonth.Today;
        Projekt projekt;
        string wzor;
        MemoText tekst;
        
        [Caption("Rok i mieisiąc")]
        [Priority(1)]
        public YearMonth RokMiesiac
        { get { return rokmiesiac; }
            // Changing the month reloads the stored text and slot number for that month, so any
            // unsaved edit in Tekst is replaced.
            set {
                rokmiesiac = value;
                tekst = (MemoText)GetTextForMonth(z, value);
                MId = GetMontId(z, value);
                OnChanged(EventArgs.Empty);
            }
        }

        [Caption("Wzór tekstu")]
        [Priority(2)]
        public string WzorTekstu
        {
            get { return wzor; }
            // Choosing a template replaces the whole edited text with the template.
            set {
                wzor = value;
                tekst = (MemoText)value;
                OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Supplies the choice list for WzorTekstu, matched by the GetList name prefix, from the
        /// business dictionary entries under "F.PPI".
        /// </summary>
        public string[] GetListWzorTekstu()
        {
            return bm.Dictionary.GetValues("F.PPI");
        }

        [Caption("Postęp prac")]
        public MemoText Tekst
        {
            get { return tekst; }
            set { tekst = value; OnChanged(EventArgs.Empty); }
        }
        /// <summary>
        /// Slot number derived from RokMiesiac; the actions write the text to the feature "PPI" +
        /// MId.
        /// </summary>
        [Caption("Miesiąc projektu")]
        [System.ComponentModel.ReadOnly(true)]
        public int MId { get; set; }

    }

    /// <summary>
    /// Saves the progress text for the chosen month on the project's connection order task.
    /// </summary>
    public class FunkcjaDodajPostepPracProjekt
    {
        Context cx;
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        Projekt projekt;
        [Context]
        public Projekt Projekt
        {
            get { return projekt; }
            set { projekt = value; }
        }

        [Context]
        public PostepPracParms Parms { get; set; }
        [Action("Dodaj postęp prac",
            Description = "Uzupełnij Postęp Prac", Priority = 1000,
            Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.Default)]
        public void Funkcja()
        {
            Projekt.Session.ExecuteSpecialAccessSection(new Method(Ustaw));
        }
        public void Ustaw()
        {
            using (ITransaction t = Projekt.Session.Logout(true))
            {
                Zadanie zad = (Zadanie)Projekt.Features["ZleceniePrzylacz"];
                // The text is stored as entered, line breaks included, unlike the task-level
                // action below, which strips them.
                zad.Features[@"PPI"+Parms.MId]=Parms.Tekst.ToString();
                t.CommitUI();
            }

        }
       
        public static bool IsVisibleFunkcja(Projekt Projekt)
        {
            try
            {
                return (Projekt.Features["ZleceniePrzylacz"] != null);
            }
            catch
            {
                return false;
            }
        }
    }


    /// <summary>
    /// Performs the same save as the project action, but starts from the task itself and does not
    /// use the special access section.
    /// </summary>
    public class FunkcjaDodajPostepPracZlecenia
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

        [Context]
        public PostepPracParms Parms { get; set; }
        [Action("Dodaj postęp prac",
            Description = "Uzupełnij Postęp Prac", Priority = 1000,
            Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.Default)]
        public void Funkcja()
        {
                using (ITransaction t = Zadanie.Session.Logout(true))
                {
                    // Line feeds, tabs and carriage returns are removed before storing, so
                    // "a\r\nb" is saved as "ab".
                    Zadanie.Features[@"PPI" + Parms.MId] = Parms.Tekst.ToString().Replace("\n",string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty);
                    t.CommitUI();
                }
        }

        /// <summary>
        /// Offered only for active tasks whose definition symbol equals
        /// PrzylaczaZleceniaCRMViewInfo.DEF_ZAD.
        /// </summary>
        public static bool IsVisibleFunkcja(Zadanie Zadanie)
        {
            return Zadanie.Aktywny && Zadanie.Definicja.Symbol == PrzylaczaZleceniaCRMViewInfo.DEF_ZAD;
        }
    }
}
