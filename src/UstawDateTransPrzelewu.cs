/*
 * Adds an action on bank transfers that writes a date entered by the user into the transfer's
 * "DataTransmisji" feature. DataTransParms is the parameter form holding that date, and it is
 * injected into the action through its [Context] property.
 */
using System;
using Soneta.Kasa;
using Soneta.Business;
using Soneta.Types;




[assembly: Worker(typeof(talsaDex.FunkcjaUstawDateTransmisji), typeof(Przelew))]
namespace talsaDex
{
    public class DataTransParms : ContextBase
    {
        public DataTransParms(Context context) : base(context)
        {
        }

        [Caption("Data Transmisji")]
        public Date DataTransmisji { get; set; }
    }
    public class FunkcjaUstawDateTransmisji
    {
        Context cx;
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        Przelew przelew;
        [Context]
        public Przelew Przelew
        {
            get { return przelew; }
            set { przelew = value; }
        }
        DataTransParms parms;
        [Context]
        public DataTransParms Parms
        {
            get { return parms; }
            set { parms = value; }
        }

        /// <summary>
        /// The action is allowed in a read-only session as well; the edit itself happens in a
        /// transaction opened with Logout(true).
        /// </summary>
        [Action("Ustaw Datę Transmisji", Description = "Uzupełnij Dodatki", Priority = 1000,
        Icon = ActionIcon.Ok6, Mode = ActionMode.ReadOnlySession | ActionMode.SingleSession,
        Target = ActionTarget.ToolbarWithText)]
        public void Funkcja()
        {
            using (ITransaction t = cx.Session.Logout(true))
            {
                // The date is written as entered, and the feature is overwritten each time the
                // action runs.
                Przelew.Features[@"DataTransmisji"] = Parms.DataTransmisji;            
                t.CommitUI();
            }
        }

    }
}
