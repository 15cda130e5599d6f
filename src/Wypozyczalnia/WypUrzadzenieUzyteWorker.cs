/*
 * Wraps a used-device row, exposing its quantity, outstanding quantity, device and state through
 * the row's features and fields, plus an action that returns the row's task. Changing the quantity
 * keeps the outstanding quantity in step and is checked against how many units of the device are
 * available.
 */
using System;
using Soneta.Zadania;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Types;

[assembly: Worker(typeof(talsaDex.Wypozyczalnia.WypUrzadzenieUzyteWorker), typeof(UrzadzenieUzyte))]
namespace talsaDex.Wypozyczalnia
{
    public class WypUrzadzenieUzyteWorker
    {

        #region WorkerProperties

        [Context]
        public UrzadzenieUzyte UrzadzenieUzyte { get; set; }

        public int Ilosc
        {
            get
            {
                return (int)UrzadzenieUzyte.Features["Ilosc"];
            }
            set
            {
                // Tasks whose definition symbol is PU skip the availability check and leave the
                // outstanding quantity untouched.
                if (UrzadzenieUzyte.Zadanie.Definicja.Symbol != "PU")
                {
                    int staraIlosc = (int)UrzadzenieUzyte.Features["Ilosc"];
                    UrzadzenieWypWorker utworker = new UrzadzenieWypWorker();
                    utworker.Urzadzenie = Urzadzenie;

                    // Only the increase is checked. With 2 units on the row and 2 available,
                    // setting 5 needs 3 and is silently ignored; with 4 available, Ilosc becomes 5
                    // and the outstanding amount rises by 3.
                    int k = value - staraIlosc;

                    if (k > utworker.IloscDostepna)
                    {
                        return;
                    }

                    UrzadzenieUzyte.Features["Ilosc"] = value;
                    UrzadzenieUzyte.Features["IloscDoZwrotu"] = IloscDoZwrotu + (value - staraIlosc);
                }
                else
                {
                    UrzadzenieUzyte.Features["Ilosc"] = value;
                }
          
            }
        }

        public int IloscDoZwrotu
        {
            get
            {
                return (int)UrzadzenieUzyte.Features["IloscDoZwrotu"];
            }
        }

        public Urzadzenie Urzadzenie
        {
            get { return UrzadzenieUzyte.Urzadzenie; }
            set
            {
                // The device is set before the quantity, so the availability check looks at the
                // new device; an empty row then gets 1 unit through the same check.
                UrzadzenieUzyte.Urzadzenie = value;
                if (Ilosc == 0)
                {
                    Ilosc = 1;
                }
            }
        }

        public string StanString
        {
            get
            {
                return Stan.Nazwa;
            }
            set
            {
                StanZadania stan_tmp = null;
                // The last state in the task definition with a matching name wins; an unknown name
                // leaves the state unchanged.
                foreach (StanZadania stan in UrzadzenieUzyte.Zadanie.Definicja.Stany)
                {
                    if (stan.Nazwa == value)
                        stan_tmp = stan;
                }

                if (stan_tmp != null)
                {
                    Stan = stan_tmp;
                }
                
            }
        }

        public StanZadania Stan
        {
            get { return UrzadzenieUzyte.StanZadania; }
            set { UrzadzenieUzyte.StanZadania = value; }
        }


        #endregion

        #region WorkerFunctions
        [Action("Pokaz zadanie", Target =ActionTarget.ToolbarWithText, Mode = ActionMode.SingleSession)]
        public Zadanie PokaZadanie()
        {
            return UrzadzenieUzyte.Zadanie;
        }
        #endregion

    }

}
