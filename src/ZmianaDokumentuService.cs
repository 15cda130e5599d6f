/*
 * Reacts to trade document changes as the registered IZmianaDokumentuHandlowego service. Console
 * is an alias of Trace, so the log lines go to trace listeners. Only ZmianaStanu changes data:
 * when a document with symbol MASZYNY, PROT, RW, KRW or ROZ becomes approved and carries a budget
 * item feature, each item with a non-zero net change gets its analytic description element filled.
 * That element receives the budget, the budget item and the amount, plus the quantity and symbol
 * for non-ROZ documents. The other handlers only trace or do nothing.
 */
using System;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Types;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Ksiega;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Soneta.Kadry;
using Console = System.Diagnostics.Trace;

[assembly: Service(typeof(IZmianaDokumentuHandlowego), typeof(talsaDex.ZmianaDokumentuService))]
namespace talsaDex
{
	public class ZmianaDokumentuService : IZmianaDokumentuHandlowego
	{
		public static bool operacjaWsadowa = false;
		public static string F_MagazynOperatora = "Magazyn";
		public static string F_SuperMagazynier = "SuperMagazyn";

		public void ZmianaStanu(ZmianaStanuDokumentuHandlowegoArgs args)
		{
			Console.WriteLine("Zmiana stanu " + args.Dokument + ", przed: " + args.PrzedZmianą + ", po: " + args.NowyStan, "Zmiana dokumentuuu");
			var sym = args.Dokument.Definicja.Symbol;

			if (args.NowyStan == StanDokumentuHandlowego.Zatwierdzony &&
				(sym == "MASZYNY" || sym == "PROT" || sym == "RW" || sym == "KRW" || sym == "ROZ") &&
				args.Dokument.Features["DokPozycjaBudżetu"] != null)
			{
				var ksiege = KsiegaModule.GetInstance(args.Dokument.Session);
				foreach (PozycjaDokHandlowego poz in args.Dokument.Pozycje)
				{
					if (poz.ZmianaNetto != 0)
					{
						ElemOpisuAnalitycznego eoa = null;
						// Outside ROZ a missing element is created from the item. Otherwise the
						// first existing element is used, which for a ROZ item with no elements is
						// null, leaving that item untouched.
						if (poz.OpisAnalityczny.Count == 0 && args.Dokument.Definicja.Symbol != "ROZ")
						{
							eoa = new ElementOpisuZrodla(poz);
							ksiege.OpisAnalityczny.AddRow(eoa);
						}
						else
						{
							eoa = (ElemOpisuAnalitycznego)poz.OpisAnalityczny.CreateView().GetFirst();
						}
						// Budget and budget item are filled only if still empty, so values chosen
						// by hand are kept; without a project the budget is the budget item's own.
						if ((eoa != null) && eoa.PozycjaBudzProj == null)
						{
							// The project's basic budget is used when DokProjekt is set; otherwise
							// the budget that owns the DokPozycjaBudżetu item is used.
							eoa.IBudzetProjektu = ((Projekt)args.Dokument.Features["DokProjekt"])?.BudzetPodstawowy ?? ((PozycjaBudzProj)args.Dokument.Features["DokPozycjaBudżetu"]).BudzetProjektu;
							eoa.PozycjaBudzProj = (PozycjaBudzProj)args.Dokument.Features["DokPozycjaBudżetu"];
						}

						// The amount follows the item's net change, e.g. a change of 150 sets
						// Kwota to 150.
						if ((eoa != null) && eoa.Kwota != (Currency)poz.ZmianaNetto)
						{
							eoa.Kwota = (Currency)poz.ZmianaNetto;
						}

						// Here eoa is never null, because an element is created when the item has
						// none, and its budget item was set above if it had been empty.
						if (args.Dokument.Definicja.Symbol != "ROZ")
						{
							// Quantity is copied only when the budget item settles by quantity;
							// symbol and dimension both take the budget item's symbol.
							if (eoa.PozycjaBudzProj.RozliczanieIlosci)
							{
								eoa.Ilosc = (Amount)poz.Ilosc;
							}
							eoa.Symbol = eoa.PozycjaBudzProj.SymbolPozycji;
							eoa.Wymiar = eoa.Symbol;
						}
					}
				}
			}
		}

		public void WyliczenieCenyPozycji(WyliczenieCenyPozycjiDokumentuArgs args)
		{
		}

		private static void ZmianaPozycjiKZ(PozycjaDokHandlowego poz)
		{
		}

		public void Zatwierdzanie(ZmianaDokumentuHandlowegoArgs args)
		{
			Console.WriteLine("Dokument zatwierdzanie  " + args.Edycja.ToString(), "Zmiana Dokumentu");
		}

		public void Zatwierdzony(ZmianaDokumentuHandlowegoArgs args)
		{
		}

		public void ZmianaPłatności(ZmianaDokumentuHandlowegoArgs args)
		{
		}

		public void ZmianaPozycji(ZmianaPozycjiDokumentuArgs args)
		{
		}

		public void ZmianaWartości(ZmianaDokumentuHandlowegoArgs args)
		{
			Console.WriteLine("ZmianaWartości dok", "Zmiana dokumentuuu");
		}
	}
}
