/*
 * Extends a device with views of its loans, disposals and receipts, all read from one
 * UrzadzenieWypWorker bound to the device from the context. The selected-row properties hold the
 * row picked in each list. The Pokaz methods return that row's task, or null when nothing is
 * picked.
 */
using Soneta.Zadania;
using Soneta.Business;
using Soneta.Types;
using Soneta.Business.Db;

[assembly: Worker(typeof(talsaDex.Wypozyczalnia.UrzadzenieWypExtender), typeof(Urzadzenie))]
namespace talsaDex.Wypozyczalnia
{
    public class UrzadzenieWypExtender
    {
        #region WorkerFields

        UrzadzenieWypWorker worker;

        #endregion

        #region CompUtils


        /// <summary>
        /// The context must hold a device; the worker is bound once here, so every view refers to
        /// this device.
        /// </summary>
        public UrzadzenieWypExtender(Context cx)
        {
            Urzadzenie = (Urzadzenie)cx[typeof(Urzadzenie)];
            worker = new UrzadzenieWypWorker();
            worker.Urzadzenie = Urzadzenie;


            

        }

        public bool WszystkieWypozyczenia { get; set; }

        #endregion
    

        #region WorkerProps
        public Urzadzenie Urzadzenie { get; set; }

        /// <summary>
        /// The flag chooses between all loans and only current ones; it starts false, so current
        /// loans are shown until it is set.
        /// </summary>
        public View Wypozyczenia
        {
            get
            {
                if (WszystkieWypozyczenia)
                {
                    return worker.WszystkieWypozyczenia;
                }
                return worker.AktualneWypozyczenia;
            }
        }
        #endregion

        #region WorkerFunctions

        #region Dodatkowe
        public View Likwidacje
        {
            get { return worker.Likwidacje; }
        }

        public View Przyjecia
        {
            get { return worker.Przyjecia; }
        }
        #endregion

        //wypozyczenie
        public UrzadzenieUzyte WypWyp { get; set; }

        //przyjęcie
        public UrzadzenieUzyte WybPrzyjecie { get; set; }

        //likwidacja
        public UrzadzenieUzyte WybLikwidacja { get; set; }
        #endregion



        #region Przejscia
        public Zadanie PokazWypozyczenie()
        {
            if (WypWyp != null)
            {
                return WypWyp.Zadanie;
            }
            return null;
        }

        public Zadanie PokazLikwidacje()
        {
            if (WybLikwidacja != null)
            {
                return WybLikwidacja.Zadanie;
            }
            return null;
        }

        public Zadanie PokazPrzyjecie()
        {
            if (WybPrzyjecie != null)
            {
                return WybPrzyjecie.Zadanie;
            }
            return null;
        }
        #endregion
             




    }
}
