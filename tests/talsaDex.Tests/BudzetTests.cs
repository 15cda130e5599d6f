/*
 * Runs the add-on's budget, protocol, trade-document, import and view features against the sample
 * database. Each test gets its own Baza, because xUnit builds a new instance of the class for
 * every test method. Most tests find rows by ID, run an action by its caption through Uruchom or
 * Akcja, and compare the resulting rows as tuples or sequences. Others read computed amounts from
 * a worker by property name through Kwota. An exception thrown by a worker arrives as
 * TargetInvocationException, so the tests check the message of its InnerException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using OfficeOpenXml;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Handel;
using Soneta.Ksiega;
using Soneta.Magazyny;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Xunit;
using static talsaDex.Tests.Baza;

namespace talsaDex.Tests
{
    /// <summary>Budgets, protocols, trade documents (JOBS.md B1–B11) on the rows 2000–2086 of dane.xml: project 2000
    /// without name and budget; project B/2026 (2001, P) with budget 2002: FAZA1 2003 (investor 8; costs 2004, 2005;
    /// revenues 2006 10000 with 1000 realised, 2007 3000, 2008 no plan), FAZA2 2009 (A1 2010 › A1.1 › A1.1.1, SPRZĘT 2013).</summary>
    public class BudzetTests
    {
        /// <summary>
        /// Its constructor loads the add-on, opens the sample data and creates the session that
        /// every action and Context below uses.
        /// </summary>
        readonly Baza b = new Baza();

        /// <summary>
        /// Reads a Currency property by name through reflection and unwraps its decimal Value, so
        /// amounts compare as plain decimals such as 1500m.
        /// </summary>
        static decimal Kwota(object o, string name) => ((Currency)P(o, name)).Value;

        /// <summary>
        /// Typed lookups of sample rows by ID, used for budget items and trade documents.
        /// </summary>
        PozycjaBudzProj Poz(int id) => b.Row<PozycjaBudzProj>(id);
        DokumentHandlowy Dok(int id) => b.Row<DokumentHandlowy>(id);

        [Fact]
        public void B1_Tworz_budzet_nazywa_projekt_i_kopiuje_pozycje_projektu_4_bez_planow()
        {
            // Project 2000 starts with no name and no budget; the budget structure is copied from
            // project 4's budget.
            var p = b.Row<Projekt>(2000);
            b.Uruchom(p, "Twórz budżet");
            var poz = p.BudzetPodstawowy.PozycjeBudzProj.ToList();
            Assert.Equal("Nowy Projekt", p.Nazwa);
            // The symbols are compared as ordered sequences, so the copied items must keep project
            // 4's order.
            Assert.Equal(b.Row<Projekt>(4).BudzetPodstawowy.PozycjeBudzProj.Select(x => x.Symbol), poz.Select(x => x.Symbol));
            // The tree is rebuilt, not flattened: the copied child points at the copied ROBOCIZNA,
            // not at project 4's item.
            Assert.Equal("ROBOCIZNA", poz.Single(x => x.Symbol == "ROBOCIZNA.MONTAŻ").Nadrzedna.Symbol);
            // Only the structure is copied; no item carries an amount.
            Assert.All(poz, x => Assert.Empty(x.KwotyBudzProj));
            // Once the budget exists the same action is no longer visible on the project.
            Assert.False(b.Akcja(p, "Twórz budżet").Check("IsVisible"));
        }

        [Fact]
        public void B2_Kopiuj_pozycje_budzetu_kopiuje_poddrzewo_z_kwotami_pod_tego_samego_rodzica()
        {
            // Akcja only builds the call, so the worker's default parameters can be read before
            // anything runs.
            var call = b.Akcja(Poz(2010), "Kopiuj pozycje budżetu");
            Assert.Equal("A1-Kopia", ((FunkcjaKopiujPozycjeBudzetu)call.Worker).Parms.KodNowejPozycji);
            // The default code is replaced before Invoke, so the copy starts with the code B2.
            call.Set("KodNowejPozycji", "B2");
            call.Invoke();
            // Single throws if a copied item has no amount or several amounts, so exactly one
            // amount per copy is checked as well.
            var kopie = b.Rows<PozycjaBudzProj>().Where(x => x.Symbol.StartsWith("B2"))
                .Select(x => (x.Symbol, x.Nadrzedna.Symbol, x.KwotyBudzProj.Single().Kwota.Value));
            // The copy lands under FAZA2, A1's own parent. Every level is renamed by swapping the
            // A1 prefix for B2, so A1.1.1 becomes B2.1.1, and the amounts 1000, 400 and 100 come
            // along.
            Assert.Equal(new[] { ("B2", "FAZA2", 1000m), ("B2.1", "B2", 400m), ("B2.1.1", "B2.1", 100m) }, kopie);
        }

        [Fact]
        public void B2_Kod_rowny_staremu_jest_odrzucany()
        {
            // The rejection comes from setting the parameter inside Akcja, before any Invoke. The
            // setter runs through reflection, hence the wrapped exception.
            var e = Assert.Throws<TargetInvocationException>(() => b.Akcja(Poz(2010), "Kopiuj pozycje budżetu", ("KodNowejPozycji", "A1")));
            Assert.Equal("nowy kod musi się różnić od starego", e.InnerException.Message);
        }

        [Fact]
        public void B3_Dodaj_pozycje_kosztowe_dodaje_material_podwykonawcow_i_robocizne_pod_pozycja()
        {
            var faza = Poz(2009);
            b.Uruchom(faza, "Dodaj pozycje kosztowe");
            // FAZA2 already has two children (A1 and SPRZĘT), so Skip(2) leaves only the items the
            // action appended.
            var nowe = faza.Podrzedne.Skip(2).ToList();
            // Each new symbol joins a cost kind to the phase's symbol, for example MATERIAŁ with
            // FAZA2.
            Assert.Equal(new[] { "MATERIAŁ.FAZA2", "PODWYKONAWCY.FAZA2", "ROBOCIZNA.FAZA2" }, nowe.Select(x => x.Symbol));
            Assert.Equal(new[] { RodzajPozycjiBudzetu.Koszt, RodzajPozycjiBudzetu.Koszt, RodzajPozycjiBudzetu.RobociznaUslugi }, nowe.Select(x => x.RodzajPozycjiBudzetu));
        }

        [Fact]
        public void B4_Tworz_ZM_na_pozycji_robocizny_i_uslug()
        {
            // The document comes back from the action. It links to project 2001 and to item 2013
            // through the DokProjekt and DokPozycjaBudżetu features.
            var zm = (DokumentHandlowy)b.Uruchom(Poz(2013), "Twrórz ZM");
            Assert.Equal(("ZM", "TAURON DYSTR", 2001, 2013),
                (zm.Definicja.Symbol, zm.Kontrahent.Kod, ((Row)zm.Features["DokProjekt"]).ID, ((Row)zm.Features["DokPozycjaBudżetu"]).ID));
            // Item 2004 is a cost item, and on it the action is not visible.
            Assert.False(b.Akcja(Poz(2004), "Twrórz ZM").Check("IsVisible"));
        }

        [Fact]
        public void B5_Extender_pozycji_karty_ZM_plan_i_zestawienie_materialow()
        {
            var faza = Poz(2003);
            // The extender is created by its class name with the phase FAZA1 in the Context.
            var w = (PozycjaBudzProjTalsaDexender)b.Worker(faza, nameof(PozycjaBudzProjTalsaDexender));
            Assert.Equal(new[] { 2040, 2041 }, w.KartyPracy.Cast<Row>().Select(r => r.ID));
            Assert.Equal(new[] { 2050, 2052 }, w.ZM.Cast<Row>().Select(r => r.ID));
            // Of the two ZM documents, 2052 is the open one; its value, 1500, is also the figure
            // the plan takes below.
            Assert.Equal((2052, 1500m), (w.OtwarteZM.ID, w.WartoscZM));
            // WM 7 pcs for 700 and KWPZ value 50 (no quantity) on MATERIAŁ.FAZA1; ZM lines 10 + 3
            var m = w.ZestawienieMaterialowList.Single();
            // The quantity, 7, comes from the WM document, and ZM has 10 + 3 = 13. The difference
            // is 13 − 7 = 6, and the value adds WM's 700 and KWPZ's 50 to give 750.
            Assert.Equal(("KABEL.YKY", 7.0, 13.0, 6.0, 750m), (m.Towar.Kod, m.Ilosc.Value, m.IloscZM.Value, m.Roznica.Value, m.Wartosc.Value));
            // Updating the plan marks the phase as planned and sets its cost plan to the ZM value
            // of 1500.
            w.AktualizujPlanPozycji();
            Assert.True(faza.Planowana);
            Assert.Equal(1500m, new PozycjaBudzProjInfoWorker { PozycjaBudzProj = faza }.PlanKwotaKoszt.Value);
        }

        [Fact]
        public void B6_Protokol_odbioru_dla_inwestora_fazy_z_pozostalym_przychodem()
        {
            // Item 2006 belongs to FAZA1, whose investor becomes the document's contractor.
            var dok = (DokumentHandlowy)b.Uruchom(Poz(2006), "Protokół odbioru");
            // The protocol also carries the site manager operator, the period start and the
            // project as features.
            Assert.Equal(("PROT", "INWESTOR", "ALVETIX", "Wiśniewski.Marek", "2026-03-01", 2001),
                (dok.Definicja.Symbol, dok.Kontrahent.Kod, dok.Odbiorca.Kod, ((Operator)dok.Features["KierownikBudowy"]).Name,
                 ((Date)dok.Features["OkresOd"]).ToString(), ((Row)dok.Features["DokProjekt"]).ID));
            // KartotekaNaProtokole, the code equal to the symbol, else USL.ODBIOR; the line worth 0 keeps no description
            Assert.Equal(new[] { ("ENERGETYKA 23%", 9000m, 1), ("OPRAWY", 3000m, 1), ("USL.ODBIOR", 0m, 0) },
                dok.Pozycje.Cast<PozycjaDokHandlowego>().Select(p => (p.Towar.Kod, p.WartoscCy.Value, p.OpisAnalityczny.Count)));
        }

        /// <summary>
        /// Each case either returns a document or throws. The single expected string is a
        /// contractor code for the first case and an error message for the second.
        /// </summary>
        [Theory]
        [InlineData(2013, "TAURON DYSTR")]                                         // no investor up the phases: the project's contractor
        [InlineData(2025, "Brak wprowadzonego inwestora na fazie i w projekcie")] // nor a contractor
        public void B6_Protokol_bez_inwestora_na_fazach(int poz, string oczekiwane)
        {
            // The count taken before the run lets the failing case prove that no document was left
            // behind.
            var ile = b.Rows<DokumentHandlowy>().Count();
            try { Assert.Equal(oczekiwane, ((DokumentHandlowy)b.Uruchom(Poz(poz), "Protokół odbioru")).Kontrahent.Kod); }
            catch (TargetInvocationException e)
            {
                Assert.Equal(oczekiwane, e.InnerException.Message);
                Assert.Equal(ile, b.Rows<DokumentHandlowy>().Count());
            }
        }

        [Fact]
        public void B6_Pozycja_protokolu_liczby_i_zerowa_wartosc_usuwa_opis()
        {
            // The first line of the protocol is the one made from item 2006 (plan 10000, 1000
            // realised).
            var dok = (DokumentHandlowy)b.Uruchom(Poz(2006), "Protokół odbioru");
            var linia = (PozycjaDokHandlowego)dok.Pozycje.GetFirst();
            var ext = b.Worker(linia, "PozycjaProtokuluExtender");
            // The sale value is 10000 − 1000 = 9000, the plan less what earlier protocols
            // realised.
            Assert.Equal(new[] { 10000m, 10000m, 1000m, 9000m },
                new[] { "PozycjaBudzetuPlan", "PozycjaBudzetuRealizacja", "PozycjaBudzetuRealizacjaWgPoprzednich", "PozycjaBudzetuWartSprzedazy" }.Select(n => Kwota(ext, n)));
            // Setting the sale value to zero through the extender clears the line's analytic
            // description.
            ext.GetType().GetProperty("PozycjaBudzetuWartSprzedazy").SetValue(ext, Currency.Zero);
            Assert.Empty(linia.OpisAnalityczny);
            // Once the budget-item link is cleared, a non-zero value still reaches WartoscCy but
            // creates no description.
            linia.Features["PozFazaProjektu"] = null; // a line without a budget item gets no description
            ext.GetType().GetProperty("PozycjaBudzetuWartSprzedazy").SetValue(ext, (Currency)500m);
            Assert.Equal((500m, 0), (linia.WartoscCy.Value, linia.OpisAnalityczny.Count));
        }

        [Fact]
        public void B7_Budzet_projektu_dla_szefa()
        {
            // Run as the sample database's default operator, so every figure is visible.
            var w = b.Worker(b.Row<Projekt>(2001), "BudzetAlvetixWorker");
            var nazwy = "KosztRobocizna KosztPlanRobocizna KosztMaterial KosztPlanMaterial SprzedazOgolne SprzedazPlan SprzedazFakturowana WynikPlan WynikRealizacja KosztyGwarancji PrzylaczaKoszty PrzylaczaPrzychody";
            // invoiced: 1000 corrected by -200, the buffered 500 left out; connection revenue 1200 + sales 1000
            Assert.Equal(new decimal[] { 800, 4000, 750, 2000, 1000, 13000, 800, 5500, -550, 300, 700, 2200 }, nazwy.Split(' ').Select(n => Kwota(w, n)));
        }

        [Theory]
        [InlineData(2, 750, 800, 0)] // the project's manager: no connection-order figures without Szef
        [InlineData(3, 0, 0, 0)]     // neither Szef nor manager: only the guarantee costs
        public void B7_Budzet_projektu_wg_operatora(int op, int material, int faktury, int przylacza)
        {
            // The operator is switched before the worker is created, because the worker reads the
            // visible figures when it is built.
            b.Login.Operator = b.Row<Operator>(op);
            var w = b.Worker(b.Row<Projekt>(2001), "BudzetAlvetixWorker");
            // Guarantee costs stay at 300 for every operator.
            Assert.Equal(((decimal)material, (decimal)faktury, (decimal)przylacza, 300m),
                (Kwota(w, "KosztMaterial"), Kwota(w, "SprzedazFakturowana"), Kwota(w, "PrzylaczaKoszty"), Kwota(w, "KosztyGwarancji")));
        }

        [Fact]
        public void B7_Plan_pozycji_z_podrzedna_liczony_raz()
        {
            var zm = ZadaniaModule.GetInstance(b.Session);
            // A new cost child worth 500 is added under material item 2005.
            var kabel = new PozycjaBudzProj { BudzetProjektu = Poz(2005).BudzetProjektu, Nadrzedna = Poz(2005), Symbol = "MATERIAŁ.FAZA1.KABEL", RodzajPozycjiBudzetu = RodzajPozycjiBudzetu.Koszt };
            zm.PozycjeBudzProj.AddRow(kabel);
            zm.KwotyBudzProj.AddRow(new KwotaBudzProj { PozycjaBudzProj = kabel, RodzajKwotyBudzProj = RodzajKwotyBudzProj.Koszt, Kwota = 500m });
            // 2500 is the 2000 material plan of the full-budget test plus this 500, counted once
            // even though the parent holds the child.
            Assert.Equal(2500m, Kwota(b.Worker(b.Row<Projekt>(2001), "BudzetAlvetixWorker"), "KosztPlanMaterial"));
        }

        [Fact]
        public void B7_Projekt_bez_prowadzacego_daje_zera_bez_Szef()
        {
            b.Login.Operator = b.Row<Operator>(3);
            // Without a manager, operator 3 has no claim to the project, so every figure below
            // comes out zero.
            b.Row<Projekt>(2001).Prowadzacy = null;
            var w = b.Worker(b.Row<Projekt>(2001), "BudzetAlvetixWorker");
            Assert.Equal(new decimal[] { 0, 0, 0, 0 }, "KosztMaterial KosztPlanMaterial SprzedazFakturowana WynikPlan".Split(' ').Select(n => Kwota(w, n)));
        }

        [Fact]
        public void B8_Zatwierdzenie_PROT_z_pozycja_budzetu_dodaje_opisy_analityczne()
        {
            // Approving the PROT document is what creates the analytic descriptions.
            Dok(2070).Zatwierdz();
            var opis = b.Row<PozycjaDokHandlowego>(2071).OpisAnalityczny.Cast<ElemOpisuAnalitycznego>().Single();
            // The description takes the budget, the item, the line amount of 2000 and the item's
            // symbol.
            Assert.Equal((2002, 2006, 2000m, "SPRZEDAŻ.FAZA1"), (opis.IBudzetProjektu.ID, opis.PozycjaBudzProj.ID, opis.Kwota.Value, opis.Symbol));
            Assert.Empty(b.Row<PozycjaDokHandlowego>(2072).OpisAnalityczny); // net change 0
        }

        [Fact]
        public void B8_Zatwierdzenie_bez_projektu_bierze_budzet_pozycji()
        {
            // With the project link removed, the budget still comes from the line's budget item,
            // as the same IDs show.
            Dok(2070).Features["DokProjekt"] = null;
            Dok(2070).Zatwierdz();
            var opis = b.Row<PozycjaDokHandlowego>(2071).OpisAnalityczny.Cast<ElemOpisuAnalitycznego>().Single();
            Assert.Equal((2002, 2006), (opis.IBudzetProjektu.ID, opis.PozycjaBudzProj.ID));
        }

        [Fact]
        public void B8_Zatwierdzenie_ROZ_uzupelnia_istniejacy_opis_i_zostawia_symbol()
        {
            // Approving ROZ fills the existing description 2062 with budget and item 2003 instead
            // of adding one, and its symbol PR.PRACA.GODZ stays.
            Dok(2060).Zatwierdz();
            var opis = b.Row<ElementOpisuZrodla>(2062);
            Assert.Equal((2002, 2003, 400m, "PR.PRACA.GODZ"), (opis.IBudzetProjektu.ID, opis.PozycjaBudzProj.ID, opis.Kwota.Value, opis.Symbol));
        }

        [Theory]
        [InlineData(2052)] // ZM with a budget item
        [InlineData(2068)] // MASZYNY without one
        public void B8_Zatwierdzenie_innych_dokumentow_nie_dodaje_opisow(int dok)
        {
            // Counting every description in the database catches any addition, whichever line it
            // would go to.
            var ile = b.Rows<ElemOpisuAnalitycznego>().Count();
            Dok(dok).Zatwierdz();
            Assert.Equal(ile, b.Rows<ElemOpisuAnalitycznego>().Count());
        }

        [Fact]
        public void B9_Importuj_maszyny_dokument_na_projekt_z_pliku()
        {
            // A unique temp file, so parallel runs don't collide.
            var plik = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var p = new ExcelPackage())
            {
                var ws = p.Workbook.Worksheets.Add("Maszyny");
                // A header row and three data rows: two for project B/2026 and one for X/2026,
                // which matches no project in the data.
                var wiersze = new object[][] { new object[] { "Projekt", "Nazwa", "Stawka", "Ilosc" },
                    new object[] { "B/2026", "Koparka", 150, 8 }, new object[] { "B/2026", "Dźwig", 200, 2 }, new object[] { "X/2026", "Koparka", 150, 4 } };
                for (int r = 0; r < wiersze.Length; r++)
                    for (int c = 0; c < 4; c++) ws.Cells[r + 1, c + 1].Value = wiersze[r][c];
                p.SaveAs(new FileInfo(plik));
            }
            var przed = b.Rows<DokumentHandlowy>().ToList();
            // The action runs on the DokumentHandlowy type, meaning its list, with the file path
            // and the month as parameters.
            b.Uruchom(typeof(DokumentHandlowy), "Importuj Maszyny", ("Sciezka", plik), ("Okres", "2026-10"));
            // The file is deleted before the assertions, so a failing assertion still leaves no
            // file behind.
            File.Delete(plik);
            // Except against the snapshot leaves only the documents the import created.
            var nowe = b.Rows<DokumentHandlowy>().Except(przed).ToList();
            // The import makes one MASZYNY document per project, dated the last day of the month
            // (2026-10-31). Only B/2026 resolves to a project and to the SPRZĘT.FAZA2 item; X/2026
            // keeps just its text.
            Assert.Equal(new[] { ("MASZYNY", "2026-10-31", "B/2026", "B/2026", "B/2026", "SPRZĘT.FAZA2"), ("MASZYNY", "2026-10-31", "X/2026", "X/2026", "", "") },
                nowe.Select(d => (d.Definicja.Symbol, d.Data.ToString(), (string)d.Features["ProjektExcel"], d.Opis.Text,
                    ((Row)d.Features["DokProjekt"])?.ToString() ?? "", ((Row)d.Features["DokPozycjaBudżetu"])?.ToString() ?? "")));
            // Each value is rate × quantity: 150 × 8 = 1200 for the excavator, 200 × 2 = 400 for
            // the crane, which has no known product code, and 150 × 4 = 600.
            Assert.Equal(new[] { ("MASZ.KOPARKA", 1200m), ("MASZ.NIEZNANA", 400m), ("MASZ.KOPARKA", 600m) },
                nowe.SelectMany(d => d.Pozycje.Cast<PozycjaDokHandlowego>()).Select(p => (p.Towar.Kod, p.WartoscCy.Value)));
        }

        [Fact]
        public void B9_Pusta_sciezka_nic_nie_importuje()
        {
            var ile = b.Rows<DokumentHandlowy>().Count();
            // With no Sciezka parameter the action returns without error and creates nothing.
            b.Uruchom(typeof(DokumentHandlowy), "Importuj Maszyny", ("Okres", "2026-10"));
            Assert.Equal(ile, b.Rows<DokumentHandlowy>().Count());
        }

        [Theory]
        [InlineData("MaszynyAlvetix", "2026-10", "2001", "", "MASZYNY", 2066)]
        [InlineData("MaszynyAlvetix", "", "2001", "", "MASZYNY", 2066, 2068)]
        [InlineData("MaszynyAlvetix", "", "", "2013", "MASZYNY", 2066)]
        [InlineData("RozliczeniaAlvetix", "2026-10", "2001", "", "ROZ", 2060)]
        [InlineData("RozliczeniaAlvetix", "", "2001", "", "ROZ", 2060, 2063)]
        [InlineData("RozliczeniaAlvetix", "", "", "2004", "ROZ", 2063)]
        public void B10_Widoki_filtruja_po_okresie_projekcie_i_fazie(string widok, string okres, string projekt, string faza, string def, params int[] ids)
        {
            var cx = new Context(b.Session);
            // The view is made by name with its three filter parameters.
            var v = Host.CreateView(cx, widok, new Dictionary<string, string> { { "Okres", okres }, { "Projekt", projekt }, { "FazaProjektu", faza } });
            Assert.Equal(ids, v.Cast<Row>().Select(r => r.ID));
            // Every view offers a single kind of new row. Its InitContext fills the document
            // definition and the PR warehouse.
            var nowy = v.NewRows.Single();
            nowy.InitContext(cx);
            Assert.Equal((typeof(DokumentHandlowy), def, "PR"), (nowy.RowType, ((DefDokHandlowego)cx[typeof(DefDokHandlowego)]).Symbol, ((Magazyn)cx[typeof(Magazyn)]).Symbol));
        }

        [Fact]
        public void B11_Listy_wyboru_pozycji_przychodu_rozchodow_i_faz()
        {
            var cx = new Context(b.Session);
            // The budget in the Context scopes all three lists below.
            cx.Set(b.Row<BudzetProjektu>(2002));
            var po = (POParms)Host.FromContext(cx, typeof(POParms));
            // The revenue items of budget 2002 are offered in order: 2006, 2007 and 2008.
            Assert.Equal(new[] { 2006, 2007, 2008 }, ((IEnumerable)po.GetListPozycje()).Cast<Row>().Select(r => r.ID));
            var rw = ((IEnumerable)((WParams)Host.FromContext(cx, typeof(WParams))).GetListZleceniaSurowce()).Cast<DokumentHandlowy>().ToList();
            Assert.Contains(Dok(2054), rw);
            // Every offered document is an external material issue, and document 2054 is among
            // them.
            Assert.All(rw, d => Assert.Equal(KategoriaHandlowa.MaterialowyRozchodZew, d.Kategoria));
            var roz = (RozParams)Host.FromContext(cx, typeof(RozParams));
            // The phase list depends on the chosen project, so the project is set before the list
            // is read.
            roz.Projekt = b.Row<Projekt>(2001);
            Assert.Equal(new[] { 2003, 2004, 2009, 2013 }, ((IEnumerable)roz.GetListFazaProjektu()).Cast<Row>().Select(r => r.ID));
        }
    }
}
