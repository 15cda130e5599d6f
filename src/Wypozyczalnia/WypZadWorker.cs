/*
 * Gives a task the quantity of its first used-device row and handles choosing its device, through
 * one WypUrzadzenieUzyteWorker bound to that row. Writing a device sets it on the task. When a row
 * exists, it also rebinds the worker, sets the quantity to 1 through the worker's availability
 * check and sets the task's end date to the largest date.
 */
using Soneta.Zadania;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Types;



[assembly: Worker(typeof(talsaDex.Wypozyczalnia.WypZadWorker), typeof(Zadanie))]
namespace talsaDex.Wypozyczalnia
{
    public class WypZadWorker
    {
        #region WorkerFields
        WypUrzadzenieUzyteWorker worker = new WypUrzadzenieUzyteWorker();
        #endregion
     
        #region WorkerProps

        [Context]
        public Zadanie Wyp { get; set; }

        /// <summary>
        /// Looked up on every access; exceptions give null, and the worker is bound only while it
        /// has no row.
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
            set
            {
                Wyp.Urzadzenie = value;
                if (UrzadzenieUzyte != null)
                {
                    worker.UrzadzenieUzyte = UrzadzenieUzyte;
                    Ilosc = 1;
                    Wyp.DataDo = Date.MaxValue;
                }
                
            }
        }

        /// <summary>
        /// Without a row the quantity reads 0 and writes are dropped.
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
        #endregion
    }
}
