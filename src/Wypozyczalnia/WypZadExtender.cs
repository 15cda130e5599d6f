/*
 * Extends a task with its used-device rows, its quantities and a list of returns, all based on the
 * task's first used-device row. One WypUrzadzenieUzyteWorker is kept per extender and bound to
 * that row, and the quantity properties go through it, so its availability checks apply. Choosing
 * a device on the task binds the worker, sets the quantity to 1 and pushes the task's end date to
 * the largest date.
 */
using Soneta.Business.Db;
using System.Collections.Generic;
using Soneta.Zadania;
using Soneta.Business;
using Soneta.Types;


[assembly: Worker(typeof(talsaDex.Wypozyczalnia.WypZadExtender), typeof(Zadanie))]
namespace talsaDex.Wypozyczalnia
{
    public class WypZadExtender
    {

        #region WorkerFields
        WypUrzadzenieUzyteWorker worker = new WypUrzadzenieUzyteWorker();
        #endregion

        #region WorkerProperties
        [Context]
        public Zadanie Wyp { get; set; }

        public View UrzadzeniaUzyte {
            get
            {
                return Wyp.UrzadzeniaUzyte.CreateView();
            }
        }

        /// <summary>
        /// True only for tasks whose definition symbol is WYP.
        /// </summary>
        public bool isVisible
        {
            get
            {
                return Wyp.Definicja.Symbol == "WYP";
            }
        }

        /// <summary>
        /// Read afresh on each access. The worker is bound only while it has no row, and any
        /// exception while reading gives null.
        /// </summary>
        public UrzadzenieUzyte UrzadzenieUzyte
        {
            get
            {
                try
                {
                    UrzadzenieUzyte uu = (UrzadzenieUzyte)Wyp.UrzadzeniaUzyte.CreateView().GetFirst();
                    if (worker.UrzadzenieUzyte == null)
                    {
                        worker.UrzadzenieUzyte = uu;    
                    }
                    return uu;
                }
                catch { }
                return null;
            }
        }


        public Urzadzenie Urzadzenie
        {
            get { return Wyp.Urzadzenie; }
            // The device goes on the task first; only when the task already has a row are the
            // worker rebound and the quantity and end date reset.
            set
            {
                Wyp.Urzadzenie = value;
                if (UrzadzenieUzyte != null)
                {
                    worker.UrzadzenieUzyte = UrzadzenieUzyte;
                    Ilosc = 1;
                    // The end date is set to the largest date, so the loan has no end date.
                    Wyp.DataDo = Date.MaxValue;
                }
                
            }
        }

        /// <summary>
        /// Both quantity properties give 0 and ignore writes when the task has no row.
        /// </summary>
        public int Ilosc
        {
            get 
            {
                if (UrzadzenieUzyte != null)              
                {
                    return worker.Ilosc;
                }
                return 0;
            }
            set 
            {
                if (UrzadzenieUzyte != null)
                {
                    worker.Ilosc = value;
                }
                 
            }
        }

        public int IloscDoZwrotu
        {
            get
            {
                if (UrzadzenieUzyte != null)
                {
                    return worker.IloscDoZwrotu;
                }
                return 0;
            }
        }

        /// <summary>
        /// One entry per date in the return history, skipping the empty, minimum and maximum
        /// sentinel dates.
        /// </summary>
        public List<ZwrotInfo> Zwroty
        {
            get
            {
                List<ZwrotInfo> list = new List<ZwrotInfo>();
                if (UrzadzenieUzyte != null)
                {
                    HistoryFeature hf = (HistoryFeature)UrzadzenieUzyte.Features["IloscZwrocona"];
                    
                    

                    foreach (Date d in hf.Dates)
                    {
                        if (d == Date.Empty || d == Date.MaxValue || d == Date.MinValue)
                        {
                            continue;
                        }
                        list.Add(new ZwrotInfo(d,UrzadzenieUzyte));
                    }

                }


                return list;
            }
        }

        #endregion

        /// <summary>
        /// Ilosc is the history value on that date, which is the total returned by then, not the
        /// amount returned that day.
        /// </summary>
        public class ZwrotInfo
        {
            public ZwrotInfo(Date d, UrzadzenieUzyte uu)
            {
                Data = d;
                Ilosc = (int)uu.Features["IloscZwrocona",d];
                NrKartoteki = (string)uu.Features["ZwrNumerKartoteki", d];
            }
            public Date Data { get; set; }
            public int Ilosc { get; set; }
            public string NrKartoteki { get; set; }

        }
    }
}
