/*
 * Adds money and work progress values to a task. Revenue and cost return zero unless the logged-in
 * operator's Szef feature is true. When the task's KontraktAlvetix feature holds a project,
 * revenue and cost come from budget workers for that project. Otherwise, or when that path throws,
 * they are summed from the task's linked CRM documents. The progress properties read text features
 * named "PPI" plus a number that PostepPracParms gives for the task and a month. The month comes
 * from the end of a period taken from the context.
 */
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Types;
using Soneta.Core;
using Soneta.Handel;
using System;
using Soneta.Zadania.Budzetowanie;
using System.Diagnostics;
using Soneta.Business.UI;


[assembly: Worker(typeof(talsaDex.ZleceniePrzylaczWorker), typeof(Zadanie))]
namespace talsaDex
{
    class ZleceniePrzylaczWorker
    {
        [Context]
        public Zadanie Zlecenie { get; set; }

        [Context]
        public Context Cx { get; set; }

        public Currency Przychody
        {
            get
            {
                // The permission check comes first, so other operators get zero without any budget
                // or document lookup.
                if (!pokazac()) return 0m;
                try
                {
                    if (Zlecenie.Features["KontraktAlvetix"] != null)
                    {
                        Projekt projekt = (Projekt)Zlecenie.Features["KontraktAlvetix"];
                        Trace.WriteLine("sprawdzam sprzedaż dla kontraktu " + projekt, "PrzylaczWorjer");
               
                        BudzetAlvetixWorker b = new BudzetAlvetixWorker();
                        b.Projekt = projekt;
                        return b.SprzedazOgolne;
                    }
                }
                catch
                {
                    // Nic nie rób
                }
                // This is reached when there is no KontraktAlvetix project or the budget lookup
                // threw.
                return RazemPrzychodyZadan;
            }

            
        }

        public Currency Koszty
        {
            get
            {
                if (!pokazac()) return 0m;
                try
                {
                    if (Zlecenie.Features["KontraktAlvetix"] != null)
                    {
                        Projekt projekt = (Projekt)Zlecenie.Features["KontraktAlvetix"];
                        Trace.WriteLine("sprawdzam koszt dla kontraktu " + projekt, "PrzylaczWorjer");
                        // Cost is the accumulated realised cost amount of the project's base
                        // budget.
                        BudzetProjektuInfoWorker b = new BudzetProjektuInfoWorker(Cx);
                        b.BudzetProjektu = projekt.BudzetPodstawowy;
                        return b.RealizacjaKwotaKosztNarast;
                    }
                }
                catch
                {
                    // Nic nie rób
                }

                return RazemKosztyZadan;
            }


        } 


        public Currency RazemKosztyZadan
        {
            get
            {
                Currency result = Currency.Zero;
                // Only CRM links marked as costs are summed. Trade documents add their net total,
                // DokEwidencji documents add their net value, and any other document adds the
                // link's own Wartosc. For example, a trade document with net 100 and a registry
                // document with net 50 give 150.
                foreach (DokumentCRM d in Zlecenie.DokumentyCRM)
                {
                    if (d.SumowanieWartosci == Soneta.Core.SumowanieWartosciCRM.Koszty)
                    {
                        if (d.Dokument is DokumentHandlowy)
                        {
                            result += ((DokumentHandlowy)d.Dokument).Suma.NettoCy;
                        }
                        else if (d.Dokument is DokEwidencji)
                        {
                            result += ((DokEwidencji)d.Dokument).WartoscNetto;
                        }
                        else
                        {
                            result += d.Wartosc;
                        }
                    }
                }
                return result;
            }
        }

        public Currency RazemPrzychodyZadan
        {
            get
            {
                Currency result = Currency.Zero;
                // Same rule as RazemKosztyZadan, applied to links marked as revenue.
                foreach (DokumentCRM d in Zlecenie.DokumentyCRM)
                {
                    if (d.SumowanieWartosci == Soneta.Core.SumowanieWartosciCRM.Przychody)
                    {
                        if (d.Dokument is DokumentHandlowy)
                        {
                            result += ((DokumentHandlowy)d.Dokument).Suma.NettoCy;
                        }
                        else if (d.Dokument is DokEwidencji)
                        {
                            result += ((DokEwidencji)d.Dokument).WartoscNetto;
                        }
                        else
                        {
                            result += d.Wartosc;
                        }
                    }
                }
                return result;
            }
        }

  
        private bool pokazac()
        {
            Soneta.Business.App.Operator o = Zlecenie.Session.Login.Operator;
            // The Szef feature of the current login's operator decides visibility.
            return (bool)o.Features["Szef"];
        }



        public FromTo Okres
        {
            get
            {
                // Order of sources: OkresPP of the view parameters, then a FromTo in the context,
                // then the current month.
                if (Cx.Contains(typeof(PrzZlecParams)))
                {
                    PrzZlecParams parms = (PrzZlecParams)Cx[typeof(PrzZlecParams)];
                    return parms.OkresPP;
                }
                else if (Cx.Contains(typeof(FromTo)))
                {
                    return (FromTo)Cx[typeof(FromTo)];
                }
                else
                {
                    return FromTo.Month(Date.Today);
                }
            }
        }

        public YearMonth OkresYM
        {
            get
            {
                // Only the end of the period is used, so a period spanning two months maps to the
                // later month.
                return new YearMonth(Okres.To.Year, Okres.To.Month);
            }
        }

        public String AktualnyPostepPrac
        {
            get {
                // A positive id means progress was recorded for that month, and its text is read
                // from the matching feature, for example id 4 reads PPI4. Otherwise the result is
                // an empty string.
                int ppId = PostepPracParms.GetMontId(Zlecenie, OkresYM);
                if (ppId > 0)
                {
                    return (String)Zlecenie.Features["PPI" + ppId];
                }
                return "";
            }
        }

        public String OstatniPostepPrac
        {
            get
            {
                // The same lookup as above, but for the most recent progress entry regardless of
                // month.
                int ppId = PostepPracParms.OstatniPostepPracId(Zlecenie);
                if (ppId > 0)
                {
                    return (String)Zlecenie.Features["PPI" + ppId];
                }
                return "";
            }
        }

        public YearMonth OstPostepPracRokMiesiac
        {
            get
            {
                int ppId = PostepPracParms.OstatniPostepPracId(Zlecenie);
                if (ppId > 0)
                {
                    return PostepPracParms.GetYearMonth(Zlecenie, ppId);
                }
                // YearMonth.Empty marks a task with no progress entry.
                return YearMonth.Empty;
            }
        }
    }
}
