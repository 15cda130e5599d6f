/*
 * Offers the return action on a task. It takes the task's first used-device row and runs the
 * row-level return on it with the same parameters, which the parameters constructor has already
 * filled from that row.
 */
using System;
using Soneta.Zadania;
using Soneta.Kasa;
using Soneta.Types;
using Soneta.Core;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.CRM;


[assembly: Worker(typeof(talsaDex.Wypozyczalnia.FunkcjaZwrotUrzadzeniaZad), typeof(Zadanie))]
namespace talsaDex.Wypozyczalnia
{
    public class FunkcjaZwrotUrzadzeniaZad
    {

        #region COMP
        [Context]
        public Zadanie Wyp { get; set; }


        [Context]
        public FunkcjaZwrotUrzadzenia.ZwrotUrzadzeniaParms Parms { get; set; }

        [Action("Zwrot urządzeń", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.REVERSE)]
        public void Zwroc()
        {
            try
            {
                // Only the first used-device row of the task is returned; an exception in the
                // return is passed on, so a failed return is shown to the user.
                UrzadzenieUzyte uu = (UrzadzenieUzyte)Wyp.UrzadzeniaUzyte.CreateView().GetFirst();
                // A task without rows returns nothing and raises no error.
                if (uu != null)
                {
                    FunkcjaZwrotUrzadzenia fzu = new FunkcjaZwrotUrzadzenia();
                    // The parameters object is shared, not rebuilt, so the quantity, card number
                    // and date entered on the task form are the ones the row-level return uses.
                    fzu.Parms = Parms;
                    fzu.UrzadzenieUzyte = uu;
                    fzu.Zwroc();
                }
            }
            catch
            { 
                throw;
            }
            

        }

        /// <summary>
        /// Shown only while the task itself is active.
        /// </summary>
        public static bool IsVisibleZwroc(Zadanie zad)
        {
            return zad.Aktywny;
        }
        #endregion

    }

}
