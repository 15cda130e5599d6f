/*
 * Row action on a device that handles its return. It asks UrzadzenieWypWorker for the device's
 * current loan usage and, if there is one, passes it together with the context parameters to
 * FunkcjaZwrotUrzadzenia, whose Zwroc performs the return. The companion visibility check reports
 * true only when the worker finds exactly one current loan.
 */
using System;
using Soneta.Types;
using Soneta.Business;
using Soneta.Core;
using Soneta.Zadania;

[assembly: Worker(typeof(talsaDex.Wypozyczalnia.FunkcjaZwrotUrzadzeniaUrzadzenie), typeof(Urzadzenie))]
namespace talsaDex.Wypozyczalnia
{
	public class FunkcjaZwrotUrzadzeniaUrzadzenie
	{
		[Context]
		public Urzadzenie Urzadzenie
		{
			get;
			set;
		}
		[Context]
		public FunkcjaZwrotUrzadzenia.ZwrotUrzadzeniaParms Parms
		{
			get;
			set;
		}


		[Action("Zwrot", Mode = ActionMode.SingleSession, Target = ActionTarget.Row,    Icon = ActionIcon.ACCEPT)]
		public void Zwroc()
		{
			// An error during the return is passed on, so the user sees it.
			try
			{
				UrzadzenieWypWorker wypzycz = new UrzadzenieWypWorker();
				wypzycz.Urzadzenie = Urzadzenie;
				// With no current loan usage the action ends without doing anything.
				var uu = wypzycz.AktualneWypUU;
				if (uu != null)
				{
					FunkcjaZwrotUrzadzenia zwrotUrzadzenia = new FunkcjaZwrotUrzadzenia();
					zwrotUrzadzenia.Parms = Parms;
					zwrotUrzadzenia.UrzadzenieUzyte = uu;
					zwrotUrzadzenia.Zwroc();
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Returns true only for exactly one current loan; none or several give false.
		/// </summary>
		static public bool IsVisibleZwroc(Urzadzenie Urzadzenie)
		{
			UrzadzenieWypWorker wypzycz = new UrzadzenieWypWorker();
			wypzycz.Urzadzenie = Urzadzenie;
			return wypzycz.AktualneWypozyczenia.Count == 1;
		}
	}

}
