/*
 * Runs connection-order, mail, contract, offer and letter features through the host on a fixed set
 * of data rows and asserts their results. List tests build a view by name with a Context and
 * parameters parsed by Widok. Lista then checks which row IDs are in the view and which are not.
 * Worker reads one property from a named worker made for a row. Uruchom runs an action by its menu
 * path, and Akcja builds one so that its visibility or parameters can be checked first. Tests
 * whose results depend on who is logged in set b.Login.Operator before they build the view or read
 * the worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Types;
using Soneta.Zadania;
using Xunit;

namespace talsaDex.Tests
{
    /// <summary>Section C: connection orders (PRZY), mail, contracts and letters, run through the host on example/dane.xml (rows 3000-3065).</summary>
    public class PrzylaczaTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test starts from its own
        /// Baza.
        /// </summary>
        readonly Baza b = new Baza();

        /// <summary>
        /// Row IDs in the data that several tests share. The Zl constants and Umowa are read as
        /// Zadanie, and KontraktP, KontraktA and ProjPolna as Projekt.
        /// </summary>
        const int Umowa = 3020, KontraktP = 3021, KontraktA = 3022, ZlA = 3030, ZlAlvetix = 3031, ZlBezKontraktu = 3032, ProjPolna = 3033, Zl2022 = 3034;

        /// <summary>
        /// Shorthand for the Zadanie with the given ID, read through b.Row.
        /// </summary>
        Zadanie Z(int id) => b.Row<Zadanie>(id);

        /// <summary>A property of a worker registered for the row's type, made with the row (and an extra object) in the Context.</summary>
        object Worker(Row row, string worker, string prop, object extra = null) => Baza.P(b.Worker(row, worker, extra), prop);

        /// <summary>
        /// Splits pars at '|' and drops empty segments, so "" passes no parameters. Each segment is
        /// split only at its first '=', so a value may itself hold '='. For example
        /// "Stan=77|Kontrakt=3021" becomes (Stan, 77) and (Kontrakt, 3021), and "Okres=" becomes
        /// Okres with an empty value. Every segment needs an '=' for p[1] to exist. The view's rows
        /// are cast to Row and reduced to their IDs.
        /// </summary>
        List<int> Widok(Context cx, string name, string pars) => Host.CreateView(cx, name,
            pars.Split('|', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).Select(p => new KeyValuePair<string, string>(p[0], p[1])))
            .Cast<Row>().Select(r => r.ID).ToList();

        /// <summary>
        /// Checks both sides separately: every ID in sa must be in the list, and no ID in nie may
        /// be. IDs in neither array are not checked, so the view may hold other rows.
        /// </summary>
        void Lista(List<int> lista, int[] sa, int[] nie)
        {
            Assert.All(sa, id => Assert.Contains(id, lista));
            Assert.All(nie, id => Assert.DoesNotContain(id, lista));
        }

        [Theory]
        [InlineData(1, "PrzylaczaZlecenia", "Okres=2025-01-01..2025-12-31", new[] { ZlA }, new[] { ZlAlvetix, ZlBezKontraktu, Zl2022 })]
        [InlineData(1, "PrzylaczaZlecenia", "Stan=77|Kontrakt=3021", new[] { ZlBezKontraktu }, new[] { ZlA, Zl2022 })]
        [InlineData(2, "PrzylaczaZlecenia", "", new[] { ZlA, ZlAlvetix }, new[] { ZlBezKontraktu, Zl2022 })] // a Kierownik starts filtered to himself
        [InlineData(1, "PrzylaczaZleceniaPodwykonawcy", "", new[] { ZlA, ZlAlvetix }, new[] { ZlBezKontraktu, Zl2022 })]
        [InlineData(3003, "PrzylaczaZleceniaPodwykonawcy", "", new[] { ZlA }, new[] { ZlAlvetix, ZlBezKontraktu })] // his subcontractor only
        [InlineData(3003, "PrzylaczaZleceniaPodwykonawcy", "Aktywne=false", new[] { ZlBezKontraktu }, new[] { ZlA, Zl2022 })]
        public void C1_zlecenia_przylaczy_filtrowane(int op, string widok, string pars, int[] sa, int[] nie)
        {
            // The operator is set before the Context and the view are made, because the default
            // filters depend on who is logged in. With empty parameters, operator 2 still excludes
            // some orders that operator 1 sees.
            b.Login.Operator = b.Row<Operator>(op);
            Lista(Widok(new Context(b.Session), widok, pars), sa, nie);
        }

        [Theory]
        [InlineData("PrzylaczaZleceniaPodwykonawcy", true)]
        [InlineData("PrzylaczaZlecenia", false)]
        public void C1_lista_kontraktow_P_w_widoku_podwykonawcy_tylko_Tauron(string widok, bool tylkoTauron)
        {
            // Creating the view is what puts a PrzZlecParams into the Context, so the contract
            // list can only be read after this call.
            var cx = new Context(b.Session);
            Host.CreateView(cx, widok);
            // The list comes back untyped, so it is cast through IEnumerable to Projekt before it
            // is compared.
            var lista = ((IEnumerable)((PrzZlecParams)cx[typeof(PrzZlecParams)]).GetListKontrakt()).Cast<Projekt>().ToList();
            // Every listed project must have definition symbol P, and KontraktP is in both views.
            // Only the subcontractor view drops ProjPolna, so Contains is expected to be false
            // exactly when the flag is true.
            Assert.All(lista, p => Assert.Equal("P", p.Definicja.Symbol));
            Assert.Contains(b.Row<Projekt>(KontraktP), lista);
            Assert.Equal(!tylkoTauron, lista.Contains(b.Row<Projekt>(ProjPolna)));
        }

        [Theory]
        [InlineData(1, ZlA, 5000, 1200)] // the contract's budget: realised sales and costs
        [InlineData(1, ZlBezKontraktu, 2250, 1500)] // CRM documents: FV 2000 + own value 250; FK 1200 + register 300
        [InlineData(3, ZlA, 0, 0)] // not Szef
        public void C2_przychody_i_koszty_zlecenia(int op, int zl, decimal przychody, decimal koszty)
        {
            // The same order ZlA yields 5000/1200 for operator 1 and 0/0 for operator 3, so the
            // operator must be set before the worker is made.
            b.Login.Operator = b.Row<Operator>(op);
            // Currency is unwrapped to its Value so that it compares with the decimal inline data.
            Assert.Equal(przychody, ((Currency)Worker(Z(zl), "ZleceniePrzylaczWorker", "Przychody")).Value);
            Assert.Equal(koszty, ((Currency)Worker(Z(zl), "ZleceniePrzylaczWorker", "Koszty")).Value);
        }

        [Fact]
        public void C2_postep_prac_okresu_i_ostatni()
        {
            // The extra object handed to the worker is the period. A month with a saved entry
            // returns that text, and a month without one returns an empty string, not null.
            Assert.Equal("Marzec 2026: projekt uzgodniony", Worker(Z(ZlA), "ZleceniePrzylaczWorker", "AktualnyPostepPrac", FromTo.Parse("2026-03")));
            Assert.Equal("", Worker(Z(ZlA), "ZleceniePrzylaczWorker", "AktualnyPostepPrac", FromTo.Parse("2026-04")));
            // Without a period the worker reports the latest filled month, and
            // OstPostepPracRokMiesiac gives that same month as a YearMonth.
            Assert.Equal("Sierpień 2026: wykop i ułożenie kabla", Worker(Z(ZlA), "ZleceniePrzylaczWorker", "OstatniPostepPrac"));
            Assert.Equal(new YearMonth(2026, 8), Worker(Z(ZlA), "ZleceniePrzylaczWorker", "OstPostepPracRokMiesiac"));
        }

        [Fact]
        public void PostepPracParms_miesiac_liczony_od_roku_przylacza()
        {
            // Month slots are numbered from January of the order's PrzylaczeRok. With base year
            // 2022, March of the next year is 12 + 3 = 15, and GetYearMonth maps 15 back to that
            // month. A month before the base year gives 0. OstatniPostepPracId returns 15, the
            // highest filled slot, although PPI1 is set too.
            var z = Z(Zl2022); // PrzylaczeRok 2022, PPI1 and PPI15 filled
            Assert.Equal(15, PostepPracParms.GetMontId(z, new YearMonth(2023, 3)));
            Assert.Equal(new YearMonth(2023, 3), PostepPracParms.GetYearMonth(z, 15));
            Assert.Equal(0, PostepPracParms.GetMontId(z, new YearMonth(2021, 12)));
            Assert.Equal(15, PostepPracParms.OstatniPostepPracId(z));
        }

        [Fact]
        public void C3_prowadzacy_projektu_wykonuje_zlecenie()
        {
            // Running the action on the project makes operator 3 the Wykonujacy of the order ZlA.
            b.Uruchom(b.Row<Projekt>(ProjPolna), "Techniczne/Ustaw prowadzącego na przylaczu");
            Assert.Equal(b.Row<Operator>(3), Z(ZlA).Wykonujacy);
            // Only visibility is checked here: the same action is not offered on KontraktA.
            Assert.False(b.Akcja(b.Row<Projekt>(KontraktA), "Techniczne/Ustaw prowadzącego na przylaczu").Check("IsVisible"));
        }

        [Theory]
        [InlineData(ZlA)]
        [InlineData(ProjPolna)]
        public void C4_adnotacje_opis_i_termin_z_data_dzisiejsza(int id)
        {
            // Both cases assert on ZlA, so running the action on ProjPolna must reach the order.
            // Tekst goes to Opis. Termin is added to the PrzyDataRealizacjiZlec history under
            // today's date and keeps the earlier entry. The contact date and the state stay as
            // they are in the data.
            b.Uruchom(b.Row<Row>(id), "Dodaj adnotacje", ("Tekst", "Kontakt po 15-tym"), ("Termin", "2027-03-31"));
            var z = Z(ZlA);
            var termin = (HistoryFeature)z.Features["PrzyDataRealizacjiZlec"];
            Assert.Equal("Kontakt po 15-tym", z.Opis);
            Assert.Equal(new[] { new Date(2025, 3, 10), Date.Today }, termin.Dates);
            Assert.Equal(new Date(2027, 3, 31), termin[Date.Today]);
            Assert.Equal((new Date(2026, 10, 15), "W realizacji"), ((Date)z.Features["PrzDataKontaktOdb"], z.StanZadania.Kod));
        }

        [Fact]
        public void C4_adnotacje_zapisuja_tylko_zmienione()
        {
            var z = Z(ZlA);
            // Only DataKontaktu and StanZlecenia are given. The realisation history therefore
            // keeps its single entry and Opis keeps its data value, while state 77 shows up with
            // code Zakończone.
            b.Uruchom(z, "Dodaj adnotacje", ("DataKontaktu", "2026-12-15"), ("StanZlecenia", "77"));
            Assert.Equal(new[] { new Date(2025, 3, 10) }, ((HistoryFeature)z.Features["PrzyDataRealizacjiZlec"]).Dates);
            Assert.Equal((new Date(2026, 12, 15), "Zakończone", "Przyłącze kablowe nN"), ((Date)z.Features["PrzDataKontaktOdb"], z.StanZadania.Kod, z.Opis));
        }

        [Theory]
        [InlineData(ProjPolna, "Listopad 2026:\n\tzasypanie")]
        [InlineData(ZlA, "Listopad 2026:zasypanie")] // on the order without line breaks or tabs
        public void C5_postep_prac_miesiaca(int id, string zapisany)
        {
            // Both cases write slot PPI23, because the order's base year puts November of the next
            // year at 12 + 11 = 23. Saved from the order, line breaks and tabs are removed. Saved
            // from the project, the text is kept as given.
            b.Uruchom(b.Row<Row>(id), "Dodaj postęp prac", ("RokMiesiac", "2026-11"), ("Tekst", "Listopad 2026:\n\tzasypanie"));
            Assert.Equal(zapisany, (string)Z(ZlA).Features["PPI23"]);
        }

        [Fact]
        public void C5_wzor_zastepuje_tekst_a_zmiana_miesiaca_go_wczytuje()
        {
            // Akcja builds the call without running it, so its single parameter object can be read
            // and changed through call.Set. Choosing a template replaces Tekst. Changing
            // RokMiesiac reloads MId and Tekst from the saved month, so August gives 12 + 8 = 20.
            var call = b.Akcja(Z(ZlA), "Dodaj postęp prac", ("RokMiesiac", "2026-03"));
            var p = (PostepPracParms)call.Parameters.Single();
            Assert.Equal((15, "Marzec 2026: projekt uzgodniony"), (p.MId, p.Tekst.ToString()));
            Assert.Contains("Budowa przyłącza zakończona", p.GetListWzorTekstu());
            call.Set("WzorTekstu", "Budowa przyłącza zakończona");
            Assert.Equal("Budowa przyłącza zakończona", p.Tekst.ToString());
            call.Set("RokMiesiac", "2026-08");
            Assert.Equal((20, "Sierpień 2026: wykop i ułożenie kabla"), (p.MId, p.Tekst.ToString()));
        }

        [Fact]
        public void C6_napraw_PP_i_nowe_PP()
        {
            // After Napraw PP the PPI1 text has no whitespace after the month label.
            b.Uruchom(Z(Zl2022), "Narzędzia/Napraw PP");
            Assert.Equal("Styczeń 2022:projektuzgodniony", (string)Z(Zl2022).Features["PPI1"]);
            // Dodaj PP returns the new task: a PP child of the order in state Nowy.
            var pp = (Zadanie)b.Uruchom(Z(ZlA), "Dodaj PP");
            Assert.Equal(("PP", Z(ZlA), "Nowy"), (pp.Definicja.Symbol, pp.Nadrzedne, pp.StanZadania.Kod));
        }

        [Fact]
        public void C7_faktura_FK_ze_zlecenia()
        {
            var z = Z(ZlA);
            // The action returns the created FK document. The subcontractor, contract and order
            // are read back from its features.
            var dok = (DokumentHandlowy)b.Uruchom(z, "Twórz fakturę przyłącza");
            var poz = dok.Pozycje.Cast<PozycjaDokHandlowego>().Single();
            Assert.Equal(("FK", "INWESTOR", new Date(2026, 11, 30), new Date(2026, 11, 30)), (dok.Definicja.Symbol, dok.Kontrahent.Kod, dok.DataOperacji, dok.Dostawa.Termin));
            Assert.Equal((b.Row<Kontrahent>(3002), b.Row<Projekt>(KontraktP), z), ((Kontrahent)dok.Features["Podwykonawca"], (Projekt)dok.Features["DokPrzyłącz"], (Zadanie)dok.Features["DokZlecenie"]));
            // The line name is a fixed prefix plus the first 70 characters of the order's Uwagi.
            // The data must hold at least 70 characters there, or Substring throws.
            Assert.Equal(("ENERGETYKA 23%", 12000m, "Wykonanie robót elektroenergetycznych w m. " + z.Uwagi.Substring(0, 70)), (poz.Towar.Kod, poz.WartoscCy.Value, poz.PełnaNazwa));
            // Opis has four lines: the first names the project's Umowa and the second the order
            // number.
            var opis = dok.Opis.Text.Split('\n');
            Assert.Equal((4, "Wg Umowy nr U/15/2025", "Zlec.Nr ZL/1/2025"), (opis.Length, opis[0], opis[1]));
        }

        [Fact]
        public void C7_faktura_gdy_projekt_nie_ma_umowy()
        {
            var z = Z(ZlA);
            // With the project's Umowa feature cleared, the first line is only the bare prefix,
            // and Opis still has four lines.
            z.Projekt.Features["Umowa"] = null;
            var dok = (DokumentHandlowy)b.Uruchom(z, "Twórz fakturę przyłącza");
            Assert.Equal((z, "Wg Umowy nr ", 4), ((Zadanie)dok.Features["DokZlecenie"], dok.Opis.Text.Split('\n')[0], dok.Opis.Text.Split('\n').Length));
        }

        [Theory]
        [InlineData(ZlA, true)]
        [InlineData(ZlAlvetix, false)] // done by ALVETIX
        [InlineData(ZlBezKontraktu, false)] // finished
        public void C7_faktura_tylko_dla_aktywnego_zlecenia_podwykonawcy(int zl, bool widoczna)
        {
            // Only visibility is checked. The active subcontractor order gets the action and the
            // other two do not.
            Assert.Equal(widoczna, b.Akcja(Z(zl), "Twórz fakturę przyłącza").Check("IsVisible"));
        }

        [Fact]
        public void C8_zlecenie_pozycji_oraz_zlecenia_i_umowy_kontraktu()
        {
            // The position extender resolves the order that a position belongs to. Position 3041
            // has no order and yields null.
            Assert.Equal(Z(ZlBezKontraktu), Worker(b.Row<PozycjaDokHandlowego>(3044), "AlvetixPozycjaExtender", "Przylacz"));
            Assert.Null(Worker(b.Row<PozycjaDokHandlowego>(3041), "AlvetixPozycjaExtender", "Przylacz"));
            var ka = b.Row<Projekt>(KontraktA);
            // On KontraktA the extender splits the tasks into connection orders and Umowy, and
            // both sequences are compared in order.
            Assert.Equal(new[] { Z(ZlA), Z(ZlAlvetix) }, (IEnumerable<Zadanie>)Worker(ka, "ProjektPrzylaczaUmowyTalsaDexender", "Przylacza"));
            Assert.Equal(new[] { Z(Umowa) }, (IEnumerable<Zadanie>)Worker(ka, "ProjektPrzylaczaUmowyTalsaDexender", "Umowy"));
        }

        [Fact]
        public void C9_zalacz_fakture_do_maila()
        {
            var mail = b.Row<WiadomoscEmail>(3060);
            var fv = new Row[] { b.Row<DokumentHandlowy>(3040) };
            // With no rows in the Context the action is hidden. Passing the invoice makes Invoke
            // attach it and return a message. The mail subject is set from the invoice number, and
            // the file is named after it with '/' replaced by '_'.
            Assert.False(b.Akcja(mail, "Załącz Fakturę").Check("IsVisible"));
            Assert.Equal("Dodano załącznik", (string)b.Akcja(mail, "Załącz Fakturę", fv).Invoke());
            var zal = new AttachmentSet(mail).Single();
            Assert.Equal(("Faktura FV/12/2016", "FV_12_2016.pdf"), (mail.Temat, zal.Name));
            // The attachment bytes are decoded as UTF-8 text that names the document.
            Assert.Contains("DokumentHandlowy: FV/12/2016", Encoding.UTF8.GetString(zal.Data));
        }

        [Fact]
        public void C9_przenies_zalaczniki_z_przylacza()
        {
            var mail = b.Row<WiadomoscEmail>(3060);
            b.Akcja(mail, "Przenieś zał. z przyłącza").Invoke(); // no document in the Context: nothing to copy
            Assert.Empty(new AttachmentSet(mail));
            // The second run, with invoice 3040 in the Context, copies every attachment of ZlA.
            // The comparison uses the name and the Base64 of the data, so the byte arrays compare
            // by value.
            b.Akcja(mail, "Przenieś zał. z przyłącza", new Row[] { b.Row<DokumentHandlowy>(3040) }).Invoke();
            Assert.Equal(Z(ZlA).Attachments.Select(a => (a.Name, Convert.ToBase64String(a.Data))), new AttachmentSet(mail).Select(a => (a.Name, Convert.ToBase64String(a.Data))));
        }

        [Fact]
        public void C10_kopiuj_opis_z_dokumentu_nadrzednego()
        {
            var fv = b.Row<DokumentHandlowy>(3048);
            // Running Kopiuj Opis on 3048 copies the Opis of 3047 into it.
            b.Uruchom(fv, "Kopiuj Opis");
            Assert.Equal(b.Row<DokumentHandlowy>(3047).Opis.Text, fv.Opis.Text);
            var bez = new DokumentHandlowy { Definicja = fv.Definicja, Opis = "własny" };
            // The new document is added to DokHandlowe before the action runs on it. With no
            // parent document set, its own text stays.
            HandelModule.GetInstance(b.Session).DokHandlowe.AddRow(bez);
            b.Uruchom(bez, "Kopiuj Opis");
            Assert.Equal("własny", bez.Opis.Text);
            Assert.False(b.Akcja(b.Row<DokumentHandlowy>(3040), "Kopiuj Opis").Check("IsVisible")); // approved
        }

        [Fact]
        public void C11_RW_z_surowcow_ktore_sa_na_stanie()
        {
            var zo = b.Row<DokumentHandlowy>(3055); // 2 poles: concrete 3 (stock 4), cable 10 (none), bolts 8 (stock 100) each
            // Only materials in stock are issued, and each quantity is capped by the stock.
            // Concrete is 2 × 3 = 6, capped at 4. Bolts are 2 × 8 = 16, within 100. The cable has
            // no stock and is left out.
            var rw = (DokumentHandlowy)b.Uruchom(zo, "RW Zasoby");
            var linie = rw.Pozycje.Cast<PozycjaDokHandlowego>().ToList();
            Assert.Equal(new[] { ("BETON", 4.0), ("ŚRUBA.M16", 16.0) }, linie.Select(p => (p.Towar.Kod, p.Ilosc.Value)));
            // Every line points at the same delivery position 3056, and the RW is linked to the
            // order as its parent.
            Assert.All(linie, p => Assert.Same(b.Row<PozycjaDokHandlowego>(3056), p.Dostawa));
            Assert.Same(zo, rw.Nadrzędne[TypRelacjiHandlowej.OdbiórZObsłudzeLogistyczną]);
        }

        [Fact]
        public void C12_data_transmisji_przelewu()
        {
            var p = b.Row<Przelew>(3061);
            // The date string passed as a parameter is stored as a Date feature.
            b.Uruchom(p, "Ustaw Datę Transmisji", ("DataTransmisji", "2026-11-25"));
            Assert.Equal(new Date(2026, 11, 25), (Date)p.Features["DataTransmisji"]);
        }

        /// <summary>
        /// Parameter strings follow Widok's format. In the Kontrakty case with Operator=3, projects
        /// count whether operator 3 is their lead or their performer.
        /// </summary>
        [Theory]
        [InlineData("Kontrakty", "Okres=2025-01-01..2025-12-31|Operator=3", new[] { KontraktA, ProjPolna }, new[] { KontraktP })] // Prowadzacy or Wykonujacy
        [InlineData("Kontrakty", "Okres=|Kontrahent=6", new[] { KontraktP }, new[] { KontraktA, ProjPolna })]
        [InlineData("OfertyAlvetix", "Okres=2026-10-01..2026-11-30|Operator=1", new[] { 3062, 3063 }, new int[0])]
        [InlineData("OfertyAlvetix", "Okres=2026-10-01..2026-11-30|Stan=87", new[] { 3062 }, new[] { 3063 })]
        [InlineData("PismaWychodzace", "Okres=2026-11|Moje=true", new[] { 3064 }, new[] { 3065 })] // Prowadzacy only
        [InlineData("PismaWychodzace", "Okres=2026-11|Operator=3|Kontrahent=8", new[] { 3065 }, new[] { 3064 })]
        public void C13_kontrakty_oferty_pisma_filtrowane(string widok, string pars, int[] sa, int[] nie)
        {
            Lista(Widok(new Context(b.Session), widok, pars), sa, nie);
        }

        [Theory]
        [InlineData("Kontrakty", typeof(Projekt), typeof(DefProjektu), "PROJ")]
        [InlineData("OfertyAlvetix", typeof(Zadanie), typeof(DefZadania), "OFT")]
        [InlineData("PismaWychodzace", typeof(Zadanie), typeof(DefZadania), "W")]
        [InlineData("PrzylaczaZlecenia", typeof(Zadanie), typeof(DefZadania), "PRZY")]
        public void C13_nowy_wiersz_widoku_ustawia_definicje(string widok, Type wiersz, Type typ, string symbol)
        {
            var cx = new Context(b.Session);
            // The view is built on a separate Context. Its single NewRows entry then fills cx
            // through InitContext, so cx[typ] holds a definition whose ToString is the expected
            // symbol.
            var nowy = Host.CreateView(new Context(b.Session), widok).NewRows.Single();
            nowy.InitContext(cx);
            Assert.Equal((wiersz, symbol), (nowy.RowType, cx[typ].ToString()));
        }

        [Theory]
        [InlineData(2)] // a Kierownik: projects led by someone else are marked
        [InlineData(1)] // not a Kierownik: nothing checked
        public void C14_sesja_sprawdza_wczytane_projekty_kierownika(int op)
        {
            b.Login.Operator = b.Row<Operator>(op);
            var slad = new StringWriter();
            // The listener captures Trace output while the view loads. It is removed in finally
            // because Trace.Listeners is global, and Flush runs first so the text reaches the
            // writer.
            var l = new TextWriterTraceListener(slad);
            Trace.Listeners.Add(l);
            List<int> projekty;
            try { projekty = Widok(new Context(b.Session), "Kontrakty", "Okres=2025-01-01..2025-12-31"); l.Flush(); }
            finally { Trace.Listeners.Remove(l); }
            Assert.Contains(ProjPolna, projekty); // led by operator 3
            // For operator 2, one "OnLoaded 6" line is expected per loaded project led by someone
            // else. For operator 1 none are expected.
            var obcy = op == 2 ? projekty.Count(id => b.Row<Projekt>(id).Prowadzacy != b.Login.Operator) : 0;
            Assert.Equal(obcy, Regex.Matches(slad.ToString(), "Zmiana OnLoaded: OnLoaded 6").Count);
            // Concatenating the bool adds "True" or "False", which must follow "OnLoaded 2".
            Assert.Contains("Zmiana OnLoaded: OnLoaded 2 " + (op == 2), slad.ToString());
        }
    }
}
