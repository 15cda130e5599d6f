/*
 * Holds the filter values for the contracts view: a period that starts as the current month, a
 * contractor and an operator. Only a change of the period raises OnChanged.
 */
using System;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Types;
using Soneta.CRM;
using Soneta.Core;
using Soneta.Business.App;
using Soneta.Ksiega;
using Soneta.Handel;
using Soneta.Zadania.Budzetowanie;


namespace talsaDex
{
    public class KontraktyParms : ContextBase
    {
        const String Key = "KontraktyParms";

		Soneta.Types.FromTo _okres = FromTo.Month(Date.Today);

		public KontraktyParms(Context context) : base(context)
		{}

		public Soneta.Types.FromTo Okres {
			get { return _okres; }
			set {
				_okres = value; OnChanged(EventArgs.Empty);
			}
		}

        public Kontrahent Kontrahent { get; set; }
        public Operator Operator { get; set; }
    }
}
