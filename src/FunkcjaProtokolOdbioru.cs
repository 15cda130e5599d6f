/*
 * Creates a handover protocol document with definition "PROT" for the selected project budget item
 * and adds a line for each budget item of kind Przychod. It runs as a worker on PozycjaBudzProj,
 * and the framework hands it the selected item through the context property. The investor comes
 * from the "InwestorFaza" feature on the item or on the nearest parent that has one; if none has
 * it, the project's contractor is used. The header is committed first. Then each line is committed
 * in its own transaction, followed by an analytic description entry and a pass that flags the
 * document's lines for phase settlement, and the new document is returned.
 */
using System;
using System.Diagnostics;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kadry;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Soneta.Ksiega;
using Soneta.Core;

[assembly: Worker(typeof(talsaDex.FunkcjaProtokolOdbioru), typeof(PozycjaBudzProj))]
namespace talsaDex
{
    public class FunkcjaProtokolOdbioru
    {
        /// <summary>
        /// Holds the selected budget item, set by the framework through the [Context] property;
        /// Funkcja reads it, so it must be set before the action runs.
        /// </summary>
        PozycjaBudzProj pozycja;
        [Context]
        public PozycjaBudzProj PozycjaBudzetu
        {
            set { pozycja = value; }
            get { return pozycja; }
        }


        [Action("Protokół odbioru",
        Mode = ActionMode.ReadOnlySession,
        Target = ActionTarget.ToolbarWithSelection,
        Icon = ActionIcon.Add,
        Description = "Generuj protokół odbioru dla pozycji",
        Priority = 1000)
        ]
        public DokumentHandlowy Funkcja()
        {
            DokumentHandlowy dokumenthd = null;
            Session session = pozycja.Session;
            // Fetches the item by its ID from the budget items table of the same session;
            // pozBudzetu is the instance used from here on.
            PozycjaBudzProj pozBudzetu = ZadaniaModule.GetInstance(session).PozycjeBudzProj[pozycja.ID];
            HandelModule handelModule = HandelModule.GetInstance(session);

            // The casts expect these concrete types; a null contractor passes through the cast
            // unchanged, and the check further down handles it.
            Projekt projekt = (Projekt)pozBudzetu.BudzetProjektu.Projekt;
            Kontrahent kontrahent = (Kontrahent)projekt.Kontrahent;
            Kontrahent knt = null;

            /// Szukanie kontrahenta na fazie.
            PozycjaBudzProj pozBudzetRozliczen = pozBudzetu;
            // Climbs from the selected item through Nadrzedna until an item carries "InwestorFaza"
            // or the top is passed; e.g. for item → phase → root with the value only on the phase,
            // knt becomes the phase's investor and the walk stops at the phase.
            for (; knt == null && pozBudzetRozliczen != null; )
            {
                if (pozBudzetRozliczen.Features["InwestorFaza"] != null)
                {   
                    knt=(Kontrahent)pozBudzetRozliczen.Features["InwestorFaza"];
                }
                else
                {
                    pozBudzetRozliczen = pozBudzetRozliczen.Nadrzedna;
                }
                Trace.WriteLine("fazaKnt : " + knt + " fazaRozliczen : " + pozBudzetRozliczen, "Sprawdzam fazy");
                
            }
            // The phase investor takes precedence over the project contractor; only when both are
            // missing does the action stop, before anything is written.
            if (knt == null && kontrahent == null)
            {
                throw new Exception("Brak wprowadzonego inwestora na fazie i w projekcie");
            }


            // operacje na dokumentach
            using (ITransaction transaction = session.Logout(true))
            {
                // dokument handlowy
                dokumenthd = new DokumentHandlowy();
                // Warehouse and definition are set before the row joins the documents table;
                // contractor, recipient and features are assigned after AddRow.
                dokumenthd.Magazyn = handelModule.Magazyny.Magazyny.Firma;
                dokumenthd.Definicja = handelModule.DefDokHandlowych.WgSymbolu["PROT"];
                handelModule.DokHandlowe.AddRow(dokumenthd);
                if (knt != null)
                {
                    dokumenthd.Kontrahent = knt;
                }
                else
                {
                    dokumenthd.Kontrahent = kontrahent;

                }

                if (projekt.Features["ProjektOdbiorca"] != null)
                {
                    dokumenthd.Odbiorca = (Kontrahent)projekt.Features["ProjektOdbiorca"];
                }

                dokumenthd.OsobaKontrahenta = projekt.Przedstawiciel;
                dokumenthd.Features["KierownikBudowy"] = projekt.Prowadzacy;
                dokumenthd.Features["OkresOd"] = projekt.DataOd;
                dokumenthd.Features["DokProjekt"] = (Projekt)pozBudzetu.BudzetProjektu.Projekt; 
                // The header is committed on its own, so the document already exists when the
                // per-line transactions below add lines to it.
                transaction.CommitUI();
                
            }

            if (dokumenthd != null)
            {
                ///Jeśli to faza to przekazuję wszystkie pozycje się dopiero licząc od tej w dół
                View viewPozycji;
                // For an item with a parent, the lines come from the parent's PodrzedneWszystkie
                // view; for a top-level item, every item of the project budget is taken.
                if (pozBudzetu.Nadrzedna != null)
                {
                    viewPozycji = pozBudzetu.Nadrzedna.PodrzedneWszystkie;
                }
                else
                {
                    viewPozycji = pozBudzetu.BudzetProjektu.PozycjeBudzProj.CreateView();
                }
                foreach (PozycjaBudzProj pos in viewPozycji)
                {
                    Trace.WriteLine("Próbuje dodać protokół: " + pos, "Sprawdzam fazy");
                    // Items of any other kind, such as costs, produce no line.
                    if (pos.RodzajPozycjiBudzetu != RodzajPozycjiBudzetu.Przychod) continue;
                    
                    // Each line is built and committed in its own transaction, and
                    // session.InvokeChanged runs before the analytic entry is created from it.
                    PozycjaDokHandlowego poz = new PozycjaDokHandlowego(dokumenthd);

                    // operacje na dokumentach
                    using (ITransaction transaction = session.Logout(true))
                    {
                        handelModule.PozycjeDokHan.AddRow(poz);
                        // Goods are chosen in this order: the item's "KartotekaNaProtokole"
                        // feature, then goods whose code equals the item's Symbol, and finally the
                        // generic "USL.ODBIOR" goods.
                        if (pos.Features["KartotekaNaProtokole"] != null)
                        {

                            poz.Towar = (Towar)pos.Features["KartotekaNaProtokole"]; 
                        }
                        else if (handelModule.Towary.Towary.WgKodu[pos.Symbol]!=null)
                        {
                            poz.Towar = handelModule.Towary.Towary.WgKodu[pos.Symbol];
                        }else{
                            poz.Towar = handelModule.Towary.Towary.WgKodu["USL.ODBIOR"];
                        }
                        poz.Ilosc = new Quantity(1);
                        poz.PełnaNazwa = pos.Nazwa;
                        // The value is the item's remaining revenue as computed by
                        // PozycjaBudzProjInfoWorker; when that is zero the quantity is also
                        // zeroed, so the line stays on the document with quantity 0.
                        PozycjaBudzProjInfoWorker bpinfo = new PozycjaBudzProjInfoWorker();
                        bpinfo.PozycjaBudzProj=pos;
                        poz.WartoscCy = bpinfo.PozostajeKwotaPrzychod;
                        if (poz.WartoscCy.Value == decimal.Zero)
                        {
                            poz.Ilosc = Quantity.Zero;
                        }
                        // Links the line back to the budget item it was made from.
                        poz.Features["PozFazaProjektu"] = pos;

                        transaction.CommitUI();
                    }
                    session.InvokeChanged();

                    // zapis do księgi

                    using (ITransaction transaction = session.Logout(true))
                    {
                        // The analytic entry is booked on the line's budget item with the line's
                        // net change as amount, the quantity only when the item settles
                        // quantities, and SymbolPozycji as both symbol and dimension.
                        ElemOpisuAnalitycznego elemOpisu = new ElementOpisuZrodla(poz);

                        KsiegaModule.GetInstance(session).OpisAnalityczny.AddRow(elemOpisu);
                        elemOpisu.IBudzetProjektu = pos.BudzetProjektu;
                        elemOpisu.PozycjaBudzProj = pos;
                        elemOpisu.Kwota = (Currency) poz.ZmianaNetto;
                        if (elemOpisu.PozycjaBudzProj.RozliczanieIlosci)
                        {
                            elemOpisu.Ilosc = (Amount)poz.Ilosc;                        
                        }
                        elemOpisu.Symbol = elemOpisu.PozycjaBudzProj.SymbolPozycji;
                        elemOpisu.Wymiar = elemOpisu.Symbol;
                        transaction.CommitUI();
                    }
                    session.InvokeChanged();


                    // Runs after every added line and walks all lines on the document so far, so
                    // earlier lines are set again; e.g. three revenue items give 1 + 2 + 3 = 6
                    // assignments. The extender objects are not kept after the loop.
                    using(ITransaction transaction = session.Logout(true))
                    {
                        foreach(PozycjaDokHandlowego poze in dokumenthd.Pozycje)
                        {
                            PozycjaProtokuluExtender ppe = new PozycjaProtokuluExtender();
                            ppe.Pozycja = poze;
                            ppe.RozliczFaze = true;
                        }
                        transaction.CommitUI();
                    }
                }
            }
            return dokumenthd;
        }

    }
}
