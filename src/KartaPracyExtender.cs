/*
 * A worker on Zadanie exposes on/off switches for four allowance features and for night work, plus
 * lookups on the task. The constructor takes the task from the context and turns on each switch
 * whose feature is non-zero, and turns on night work when DataOd is earlier than DataDo. Turning a
 * switch off writes zero into its feature, or sets DataDo to DataOd for night work. Each "nedit"
 * property returns the negation of its switch.
 */
using Soneta.Core;


using Soneta.Kadry;
using Soneta.Zadania;
using Soneta.Handel;
using Soneta.Business;
using Soneta.Business.App;

[assembly: Worker(typeof(talsaDex.KartaPracyExtender), typeof(Zadanie))]
namespace talsaDex
{
    class KartaPracyExtender
    {
        public Zadanie Zadanie;
        bool edk = false;
        bool edko = false;
        bool edb = false;
        bool edd = false;
        bool pracaWnocy;

        #region VariousInit
        /// <summary>
        /// Each allowance feature is unboxed as decimal, so it must hold a decimal value.
        /// </summary>
        public KartaPracyExtender(Context cx)
        {
            Zadanie =(Zadanie)(cx[typeof(Zadanie)]);
            if ((decimal)(Zadanie.Features["ZadDodK"])!=0)
            {
                edk = true;
            }
            if ((decimal)(Zadanie.Features["ZadDodKO"])!=0)
            {
                edko = true;
            }
            if ((decimal)(Zadanie.Features["ZadDodB"])!=0)
            {
                edb = true;
            }
            if ((decimal)(Zadanie.Features["ZadDodD"])!=0)
            {
                edd = true;
            }
            // Equal start and end dates leave night work off.
            if (Zadanie.DataOd < Zadanie.DataDo)
            {
                pracaWnocy = true;
            }
            else
            {
                pracaWnocy = false;
            }
        }
        #endregion

        public bool editDodatekK{
            get { return edk; }
            // Turning the switch off writes 0.0m, keeping the decimal type the constructor
            // unboxes; turning it on leaves the feature as it is.
            set { edk = value;
                if (!edk)
                    Zadanie.Features["ZadDodK"] = 0.0m;
            }
        }
        public bool neditDodatekK
        {
            get { return !editDodatekK; }
        }
        public bool editDodatekKO{
            get { return edko; }
            set { edko = value;
            if (!edko)
            {
                Zadanie.Features["ZadDodKO"] = 0.0m;
            }
            }
        }
        public bool neditDodatekKO
        {
            get { return !editDodatekKO; }
        }
        public bool editDodatekB
        {
            get { return edb; }
            set
            {
                edb = value;
                if (!edb)
                {
                    Zadanie.Features["ZadDodB"] = 0.0m;
                }
            }
        }
        public bool neditDodatekB
        {
            get { return !editDodatekB; }
        }
        public bool editDodatekD
        {
            get { return edd; }
            set
            {
                edd = value;
                if (!edd)
                {
                    Zadanie.Features["ZadDodD"] = 0.0m;
                }
            }
        }
        public bool neditDodatekD
        {
            get { return !editDodatekD; }
        }
        /// <summary>
        /// Czyta czy praca rozpoczyna się w jednym dniu, a kończy w następnym
        /// </summary>
        public bool PracaWnocy
        {
            get { return pracaWnocy; }
            set
            {
                // Turning night work off moves the end date to the start date, so the
                // constructor's test reads false next time; turning it on changes no dates.
                if (!value)
                {
                    Zadanie.DataDo = Zadanie.DataOd;
                }
                pracaWnocy = value;
            }
        }
        public bool neditPracaWnocy
        {
            get { return !PracaWnocy; }
        }

        /// <summary>
        /// Returns the first line of the linked trade document whose "PracaIds" string array
        /// contains this task's ID as text, or null when there is no document or no match.
        /// </summary>
        public PozycjaDokHandlowego PozycjaRozliczenia
        {
            get
            {
                if (Zadanie.DokHanHan != null)
                {
                    foreach (PozycjaDokHandlowego pos in Zadanie.DokHanHan.Pozycje)
                    {
                        string[] pracaIds = (string[]) pos.Features["PracaIds"];
                        for (int i = 0; i < pracaIds.Length; i++)
                        {
                            if (pracaIds[i] == Zadanie.ID.ToString())
                            {
                                return pos;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// True only for tasks of definition "KP".
        /// </summary>
        public bool isAbonament
        {
            get
            {
                return Zadanie.Definicja.Symbol == "KP";
            }
        }
    }
}
