/*
 * Creates a stock issue document "RW" from a confirmed customer order invoice through the
 * platform's relations service. A callback picks the raw materials of the technology
 * automatically. After the RW is created, each of its positions is linked to a delivery taken from
 * the position's parent relation. The RW document is returned, or null when the service created
 * none.
 */
using System;
using System.Linq;
using Soneta.Handel;
using Soneta.Business;
using Soneta.Types;
using Soneta.Core;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Produkcja;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Produkcja.DokumentDocelowyWorkers;
using Soneta.Towary;
using System.Diagnostics;


[assembly: Worker(typeof(talsaDex.FunkcjaRWKontrakt), typeof(DokumentHandlowy))]
namespace talsaDex
{
    public class FunkcjaRWKontrakt
    {
        Context cx;
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        DokumentHandlowy dokument;
        [Context]
        public DokumentHandlowy Dokument
        {
            get { return dokument; }
            set { dokument = value; }
        }
        [Action("RW Zasoby", Description = "Tworz RW", Priority = 1000,
        Icon = ActionIcon.Ok, Mode = ActionMode.ReadOnlySession | ActionMode.SingleSession,
        Target = ActionTarget.ToolbarWithText)]
        public DokumentHandlowy Funkcja()
        {
            System.Diagnostics.Trace.WriteLine("Towrze RW", "Rw Zasaoby");

            var rel = Dokument.Session.GetService(typeof(IRelacjeService)) as IRelacjeService;
            {
                // NowyPodrzednyIndywidualny builds subordinate documents of definition "RW" for
                // this one document. The HandlerSet replaces the interactive raw material
                // selection with WybierzWszystkieSurowce.
                var dokumenty = rel.NowyPodrzednyIndywidualny(new[] { Dokument }, "RW", null, new HandlerSet
                      {
                          WybierzSurowceTechnologiiCallback = WybierzWszystkieSurowce
                      });

                DokumentHandlowy dokumentRW = null;

                foreach (var item in dokumenty)
                {
                    // Writes the number of each created document and the count of created
                    // documents to the trace log.
                    System.Diagnostics.Trace.WriteLine(" ." + item.Numer + dokumenty.Length, "Rw Zasaoby");

                    // When several RW documents are returned the last one wins. With none,
                    // dokumentRW stays null and nothing is returned.
                    if (item.Definicja.Symbol == "RW")
                        dokumentRW = (DokumentHandlowy)item;
                }
                if (dokumentRW == null)
                    return null;

                foreach (PozycjaDokHandlowego item in dokumentRW.Pozycje)
                {
                    // Each position is changed and committed in its own transaction.
                    using (ITransaction t = Dokument.Session.Logout(true))
                    {
                        // The Dostawa of each RW position is set to the position's parent through
                        // the OdbiórZObsłudzeLogistyczną relation.
                        item.Dostawa = item.Nadrzędne[TypRelacjiHandlowej.OdbiórZObsłudzeLogistyczną];
                        t.CommitUI();
                    }
                }
                return dokumentRW;
            }
        }



        static void WybierzWszystkieSurowce(DokumentDocelowy docelowy)
        {
            Trace.WriteLine("wybierz surowce", "ZlecProd");

            var worker = new WybieraniePozycjiTechnologiiWorker { Docelowy = docelowy };
            foreach (var row in docelowy.PozycjeTechnologii)
            {
                var pozycja = (PozycjaTechn)row;

                worker.Row = pozycja;
                // A position is selected only if it is a raw material and the smaller of the
                // remaining and stocked quantities is above zero. Remaining 5 with stock 3 selects
                // 3, and stock 0 leaves the position unselected.
                worker.Wybrana = pozycja.Rodzaj == RodzajPozycjiTechn.Surowiec && Quantity.Min(worker.Pozostalo, worker.Stan).Value > 0;
                if (worker.Wybrana)
                    // Wybrana ilość to mniejszy spośród:
                    // * brakujące ilości surowca
                    // * dostępny w magazynie stan surowca
                    worker.Ilosc = Quantity.Min(worker.Pozostalo, worker.Stan);
            }
        }

        /// <summary>
        /// Shown only for customer order invoices that are no longer in the buffer.
        /// </summary>
        public bool IsVisibleFunkcja(DokumentHandlowy dok)
        {
            return dok.Kategoria == KategoriaHandlowa.FakturaZamówieniaOdbiorcy && !dok.Bufor;
        }

    }
}
