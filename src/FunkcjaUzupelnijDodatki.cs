/*
 * Fills in allowance values on an active KP task from a four-field form. Only non-zero fields are
 * written, so leaving a field at zero keeps whatever the task already has. When every field is
 * zero, no transaction is opened at all.
 */
using System;
using Soneta.Business;
using Soneta.Types;
using Soneta.Zadania;

[assembly: Worker(typeof(talsaDex.FunkcjaUzupelnijDodatki), typeof(Zadanie))]
namespace talsaDex
{
    public class DodatkiParms: ContextBase
    {
        public DodatkiParms(Context context)
        : base(context)
    {
            bus = Soneta.Business.Db.BusinessModule.GetInstance(context.Session);
    }


        [Caption("Dodatek K [godz]")]
        public decimal DodK { get; set; }


        [Caption("Dodatek KO [godz]")]
        public decimal DodKO { get; set; }

        [Caption("Dodatek B [szt]")]
        public decimal DodB { get; set; }

        [Caption("Dodatek D [szt]")]
        public decimal DodD { get; set; }

        /// <summary>
        /// True when at least one of the four allowances is non-zero.
        /// </summary>
        public bool NieZerowe
        {
            get
            {
                return (DodK == 0 && DodKO == 0 && DodB == 0 && DodD ==0) == false;
            }
        }


        private Soneta.Business.Db.BusinessModule bus;
    }
    public class FunkcjaUzupelnijDodatki
    {
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        [Context]
        public Zadanie Zadanie
        {
            get { return zadanie; }
            set { zadanie = value; }
        }

        [Context]
        public DodatkiParms Parms
        {
            get { return parms; }
            set { parms = value; }
        }

        [Action(
       "Uzupełnij Dodatki",
       Description = "Uzupełnij Dodatki",
       Priority = 1000,
       Icon = ActionIcon.Square,
       Mode = ActionMode.ReadOnlySession | ActionMode.Menu,
       Target = ActionTarget.ToolbarWithText)]
        public void Funkcja()
        {
            // With all fields at zero, the action returns without opening a transaction.
            if (Parms.NieZerowe)
            {
                using (ITransaction ts = cx.Session.Logout(true))
                {
                    // Each allowance is written only when it is non-zero, so a zero entry can
                    // never clear an existing value.
                    if (Parms.DodK != 0)
                    {
                        Zadanie.Features["ZadDodK"] = Parms.DodK;
                    }
                    if (Parms.DodKO != 0)
                    {
                        Zadanie.Features["ZadDodKO"] = Parms.DodKO;
                    }
                    if (Parms.DodB != 0)
                    {
                        Zadanie.Features["ZadDodB"] = Parms.DodB;
                    }
                    if (Parms.DodD != 0)
                    {
                        Zadanie.Features["ZadDodD"] = Parms.DodD;
                    }
                   

                    ts.CommitUI();
                }
            }


        }

        /// <summary>
        /// The action is shown only for active tasks with the KP definition.
        /// </summary>
        public static bool IsVisibleFunkcja(Zadanie Zadanie)
        {
            return Zadanie.Definicja.Symbol == "KP" && Zadanie.Aktywny == true;
        }

        private Context cx;
        private Zadanie zadanie;
        private DodatkiParms parms;
    }
}
