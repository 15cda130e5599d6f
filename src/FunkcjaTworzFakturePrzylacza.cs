/*
 * Creates an "FK" sales document from a connection task. The customer, subcontractor and project
 * come from the task, and one line priced from the task's "PrzWartZlec" feature is added. A second
 * transaction then links the document back to the task and fills in the description lines. The
 * created document is returned.
 */
using Soneta.CRM;
using Soneta.Zadania;
using Soneta.Business;
using Soneta.Types;
using Soneta.Handel;
using Soneta.Business.Db;
using Soneta.Towary;
using Soneta.Core;

[assembly: Worker(typeof(talsaDex.FunkcjaTworzFakturePrzylacza), typeof(Zadanie))]
namespace talsaDex
{
    public class FunkcjaTworzFakturePrzylacza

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

        [Action("Twórz fakturę przyłącza",
            Description = "Twórz fakturę FK ze zlecenia przyłącza", Priority = 1000,
            Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.Create)]
        public DokumentHandlowy Funkcja()
        {
           DokumentHandlowy dok = null;
            using (ITransaction t = this.cx.Session.Logout(true))
            {
                HandelModule hm = HandelModule.GetInstance(this.cx.Session);
                dok = new DokumentHandlowy();
                dok.Definicja = hm.DefDokHandlowych.WgSymbolu["FK"];
                // The document uses the company warehouse and is added to the DokHandlowe table
                // before its customer and features are set.
                dok.Magazyn = hm.Magazyny.Magazyny.Firma;
                hm.DokHandlowe.AddRow(dok);
                //wyp[elanienie danych
                dok.Kontrahent = (Kontrahent)Zadanie.Kontrahent;
                dok.Features["Podwykonawca"] = (Kontrahent)Zadanie.Features["ZadWykonawca"];
                dok.Features["DokPrzyłącz"] = Zadanie.Projekt;

                // The issue date comes from the task feature "PrzyDataWystawieniaFakt", read with
                // Date.Today as the second index argument. When the result is empty, the document
                // keeps its own operation date and delivery term.
                Date termin = (Date)Zadanie.Features["PrzyDataWystawieniaFakt", Date.Today];
                if (termin != Date.Empty)
                {
                    dok.DataOperacji = termin;
                    dok.Dostawa.Termin = termin;
                }


                PozycjaDokHandlowego pozycja = new PozycjaDokHandlowego(dok);
                hm.PozycjeDokHan.AddRow(pozycja);
                // The single line uses the product with code "ENERGETYKA 23%".
                pozycja.Towar = TowaryModule.GetInstance(this.cx.Session).Towary.WgKodu["ENERGETYKA 23%"];
                string uwagi=  Zadanie.Uwagi.ToString();
                // The task's Uwagi is cut to its first 70 characters before it is added to the
                // line name, so a 100-character note loses its last 30.
                if (uwagi.Length > 70) uwagi = uwagi.Substring(0, 70);
                pozycja.PełnaNazwa = "Wykonanie robót elektroenergetycznych w m. " + uwagi;
                pozycja.Cena = (Currency)Zadanie.Features["PrzWartZlec"];
                t.CommitUI();
            }
            // This second transaction runs after the document and its line are committed. It links
            // the task as DokZlecenie and appends four description lines.
            using (ITransaction t = this.cx.Session.Logout(true))
            {
                dok.Features["DokZlecenie"] = Zadanie;
                // Without an "Umowa" task on the project the contract number stays blank.
                dok.Opis.Add("Wg Umowy nr " + ((Zadanie)Zadanie.Projekt.Features["Umowa"])?.Nazwa);
                dok.Opis.Add("Zlec.Nr " + Zadanie.Nazwa);
                dok.Opis.Add("Płatnik: Przykładowy Operator S.A. Oddz. w Mieście, 00-950 Miasto ul. Przykładowa 1");
                dok.Opis.Add("ZAMÓWIENIE NP " );
             t.CommitUI();
            }
            return dok;

        }

        public static bool IsVisibleFunkcja(Zadanie Zadanie)
        {
            // Shown only for active "PRZY" tasks that have a subcontractor whose code is not
            // "ALVETIX".
            return Zadanie.Aktywny &&
                Zadanie.Definicja.Symbol == "PRZY" && Zadanie.Features["ZadWykonawca"]  != null
                && ((Kontrahent)Zadanie.Features["ZadWykonawca"]).Kod !="ALVETIX";
        }

    }
}
