/*
 * Session listener, registered as an ISessionListener service, that writes trace lines for session
 * and row events. Only OnLoaded does more: loaded projects go to sprawdz, which reads the
 * logged-in operator's Kierownik feature and, for a manager, checks whether the project's leader
 * is another operator. Nothing in the session is changed, and every outcome is only traced.
 */
using System;
using Soneta.Business;
using Soneta.Zadania;
using Console = System.Diagnostics.Trace;

[assembly: Service(typeof(ISessionListener), typeof(talsaDex.ZmianaSesjiService))]
namespace talsaDex
{
	internal class ZmianaSesjiService : ISessionListener
	{
		public void BusinessCommit(Session session)
		{
			Console.WriteLine("BusinessCommit 1 state ", "Zmiana OnLoaded");
		}

		public void Created(Session session)
		{
			Console.WriteLine("Created 1 state ", "Zmiana OnLoaded");
		}

		public void OnAdded(Row row)
		{
			Console.WriteLine("OnAdded 1 state " + row.State + " , status " + row.Status + ", " + row, "Zmiana OnLoaded");
		}

		public void OnDeleted(Row row)
		{
			Console.WriteLine("OnDeleted 1 state ", "Zmiana OnLoaded");
		}

		public void OnDeleting(Row row)
		{
			Console.WriteLine("OnDeleting 1 state ", "Zmiana OnLoaded");
		}

		public void OnLoaded(Row row)
		{
			// Only Projekt rows are passed on; all other loaded rows are ignored.
			if (row is Projekt)
				sprawdz(row);
		}

		public void Saved(Session session)
		{
			Console.WriteLine("Saved 1 state ", "Zmiana OnLoaded");
		}

		public void Saving(Session session)
		{
			Console.WriteLine("Saving 1 state ", "Zmiana OnLoaded");
		}

		public void ServerSaved(Session session)
		{
			Console.WriteLine("ServerSaved 1 state ", "Zmiana OnLoaded");
		}

		public void ServerSaving(Session session)
		{
			Console.WriteLine("ServerSaving 1 state ", "Zmiana OnLoaded");
		}

		public void sprawdz(Row row)
		{
			if (row == null)
				return;

			Console.WriteLine("OnLoaded 1 state " + row.State + " , status " + row.Status + ", " + row, "Zmiana OnLoaded");

			bool kierownik = false;
			// A missing or non-boolean feature throws on the cast; the exception is swallowed and
			// the operator counts as not a manager.
			try
			{
				kierownik = (bool)row.Session.Login.Operator.Features["Kierownik"];
			}
			catch
			{
			}
			Console.WriteLine("OnLoaded 2 " + kierownik.ToString(), "Zmiana OnLoaded");
			if (!kierownik)
				return;

			Console.WriteLine("OnLoaded 2a " + row, "Zmiana OnLoaded");
			// The type is checked again here because sprawdz is public and can receive any row.
			bool jestProjektem = row is Projekt;
			Console.WriteLine("OnLoaded 3 ", "Zmiana OnLoaded");
			if (jestProjektem)
			{
				Console.WriteLine("OnLoaded 4 ", "Zmiana OnLoaded");
				Projekt projekt = row as Projekt;
				Console.WriteLine("OnLoaded 5 ", "Zmiana OnLoaded");
				// The leader and the operator are compared by reference, so two separate objects
				// for the same operator count as different.
				if (projekt != null && projekt.Prowadzacy != null && (object)projekt.Prowadzacy != (object)row.Session.Login.Operator)
				{
					Console.WriteLine("OnLoaded 6 ", "Zmiana OnLoaded");
				}
			}
		}
	}
}
