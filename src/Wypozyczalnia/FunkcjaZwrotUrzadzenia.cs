/*
 * Records the return of a quantity of a rented device on a used-device row, and closes the row
 * when nothing is left to return. The parameters constructor finds that row from whatever the
 * context holds and proposes its outstanding quantity. Zwroc then updates the per-date return
 * history, the return card number and the outstanding quantity, and sets the returned state when
 * the outstanding quantity reaches zero.
 */
using System;
using System.Linq;
using Soneta.Zadania;
using Soneta.Kasa;
using Soneta.Types;
using Soneta.Core;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.CRM;


[assembly: Worker(typeof(talsaDex.Wypozyczalnia.FunkcjaZwrotUrzadzenia), typeof(UrzadzenieUzyte))]
namespace talsaDex.Wypozyczalnia
{
    public class FunkcjaZwrotUrzadzenia
    {
        #region CompUtils
        [Context]
        public UrzadzenieUzyte UrzadzenieUzyte { get; set; }



        /// <summary>
        /// The row is taken from the context in this order: the row itself, the first row of a
        /// task, or the current loan of a device. A failure reading the task's first row leaves the
        /// row null and the quantity at 0.
        /// </summary>
        public class ZwrotUrzadzeniaParms : ContextBase
        {
            public ZwrotUrzadzeniaParms(Context cx) : base(cx)
            {
                UrzadzenieUzyte uu = null;
                if (cx.Contains(typeof(UrzadzenieUzyte)))
                {
                    uu = (UrzadzenieUzyte)cx[typeof(UrzadzenieUzyte)];
                }
                else if (cx.Contains(typeof(Zadanie)))
                {
                    Zadanie wyp = (Zadanie)cx[typeof(Zadanie)];
                    try
                    {
                        uu = (UrzadzenieUzyte)wyp.UrzadzeniaUzyte.CreateView().GetFirst();
                    }
                    catch
                    { 

                    }
                }
                else if (cx.Contains(typeof(Urzadzenie)))
                {
                    UrzadzenieWypWorker uw = new UrzadzenieWypWorker();
                    uw.Urzadzenie = (Urzadzenie)cx[typeof(Urzadzenie)];
                    uu = uw.AktualneWypUU;
                    
                }
                // The proposed quantity is the row's whole outstanding amount, so accepting the
                // default returns everything.
                if (uu != null)
                    ilosc = (int)uu.Features["IloscDoZwrotu"];
            }

            int ilosc = 0;
            [Caption("Ilość zwracana"), Priority(1)]
            public int Ilosc
            {
                get { return ilosc; }
                set { ilosc = value; }
            }

            [Caption("Numer kartoteki"), Priority(2)]
            public string NumerKartoteki
            { get; set; }

            Date dataZwr = Date.Today;

            [Caption("Data zwrotu"), Priority(3)]
            public Date DataZwrotu
            {
                get { return dataZwr; }
                set { dataZwr = value; }
            }
        }

        [Context]
        public ZwrotUrzadzeniaParms Parms { get; set; }

        [Action("Zwrot", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.REVERSE)]
        public void Zwroc()
        {
            // Cumulative total already returned as of the return date; e.g. 2 returned earlier
            // plus 3 now stores 5 on this date.
            int ilosc = (int)UrzadzenieUzyte.Features["IloscZwrocona", Parms.DataZwrotu];
            int iloscmod = ilosc + Parms.Ilosc;

            using (ITransaction t = UrzadzenieUzyte.Session.Logout(true))
            {
                HistoryFeature zwrocona = (HistoryFeature)UrzadzenieUzyte.Features["IloscZwrocona"];
                zwrocona[Parms.DataZwrotu] = iloscmod;
                // Each date holds the total returned by then, so a return dated before later
                // returns is added to their totals too.
                foreach (Date d in zwrocona.Dates) if (d > Parms.DataZwrotu) zwrocona[d] = (int)zwrocona[d] + Parms.Ilosc;
                if (!string.IsNullOrEmpty(Parms.NumerKartoteki)) ((HistoryFeature)UrzadzenieUzyte.Features["ZwrNumerKartoteki"])[Parms.DataZwrotu] = Parms.NumerKartoteki;
                 


                //ostatni zwrot?
                // What is due is Ilosc minus the total returned on the latest date; returning more
                // than is due leaves nothing due.
                int doZwrotu = Math.Max(0, (int)UrzadzenieUzyte.Features["Ilosc"] - (int)zwrocona[Date.MaxValue]);
                UrzadzenieUzyte.Features["IloscDoZwrotu"] = doZwrotu;
                // Worked case: Ilosc 5, with 2 returned on one date and 3 on a later one, gives a
                // latest total of 5, so nothing is due and the row is closed.
                if (doZwrotu == 0)
                {
                    WypUrzadzenieUzyteWorker worker = new WypUrzadzenieUzyteWorker();
                    worker.UrzadzenieUzyte = UrzadzenieUzyte;
                    // The state changes only if the task definition has a state named exactly like
                    // this; the task then takes the row's state, whatever it ends up being.
                    worker.StanString = "Zwrócony";
                    UrzadzenieUzyte.Zadanie.StanZadania = UrzadzenieUzyte.StanZadania;

                }


                t.CommitUI();            
            }
        }

        /// <summary>
        /// The action is offered only while the row's state is active.
        /// </summary>
        public static bool IsVisibleZwroc(UrzadzenieUzyte uu)
        {
            return uu.StanZadania.Aktywny;
        }
        #endregion
        
    }

}
