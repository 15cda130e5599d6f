/*
 * Tests the equipment rental features on a fixed block of data rows: renting, receipts, disposals,
 * returns, stock counts, copying a device and two .xlsx imports. F reads an integer feature, and
 * Worker<T> fetches a worker by its type name. Xlsx writes a temporary workbook, and the import
 * actions read it through their Sciezka parameter. The return tests check that a partial return
 * followed by the rest closes both the used device and its rental task. They also check the
 * running totals this leaves in the return list.
 */
using System;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Types;
using Soneta.Zadania;
using talsaDex.Wypozyczalnia;
using Xunit;

namespace talsaDex.Tests
{
    /// <summary>Equipment rental (JOBS.md D1–D7) on the rows 4000–4033 of dane.xml: device 4000 (3 units, free),
    /// 4001 (3 units, all in rental 4010/4011), 4002 (closed receipt 5, closed disposal 1, open ones, rentals 2+1 current, 1 returned).</summary>
    public class WypozyczalniaTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts from its own Baza.
        /// </summary>
        readonly Baza b = new Baza();

        /// <summary>
        /// Unboxes the feature straight to int, so it throws if the feature holds null or another
        /// type.
        /// </summary>
        static int F(Row r, string name) => (int)r.Features[name];

        /// <summary>
        /// The worker is looked up by the simple name of T, so the registered name must match
        /// typeof(T).Name.
        /// </summary>
        T Worker<T>(Row row) => (T)b.Worker(row, typeof(T).Name);

        /// <summary>An .xlsx whose first sheet has a header row and then these rows.</summary>
        static string Xlsx(params object[][] rows)
        {
            // A GUID file name in the temp folder keeps repeated runs from colliding.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var p = new ExcelPackage())
            {
                var ws = p.Workbook.Worksheets.Add("Arkusz1");
                // EPPlus cells are 1-based. Data starts at row 2, column 1, and row 1 is left
                // empty as the header row.
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++) ws.Cells[r + 2, c + 1].Value = rows[r][c];
                p.SaveAs(new FileInfo(path));
            }
            return path;
        }

        [Fact]
        public void D1_Wypozycz_Przyjecie_Likwidacja_i_BO_na_urzadzeniu()
        {
            var u = b.Row<Urzadzenie>(4000);
            // Renting returns the new WYP task with one used-device row of quantity 1, all of it
            // still due.
            var wyp = (Zadanie)b.Uruchom(u, "Wypożycz");
            var uu = wyp.UrzadzeniaUzyte.Single();
            Assert.Equal(("WYP", u, 1, 1), (wyp.Definicja.Symbol, uu.Urzadzenie, F(uu, "Ilosc"), F(uu, "IloscDoZwrotu")));
            Assert.Equal("PU", ((Zadanie)b.Uruchom(u, "Przyjęcie Urządzenia")).Definicja.Symbol);
            Assert.Equal("LU", ((Zadanie)b.Uruchom(u, "Zbycie,Likiwidacja Urządzenia")).Definicja.Symbol);
            // The opening balance is a closed PU named BO that carries the device's current count
            // of 3.
            var bo = (Zadanie)b.Uruchom(u, "Narzędzia/Utwórz BO Stanu Urządzenia");
            Assert.Equal(("PU", "BO", 3, "Zamknięty"), (bo.Definicja.Symbol, bo.Nazwa, F(bo.UrzadzeniaUzyte.Single(), "Ilosc"), bo.StanZadania.Nazwa));
        }

        /// <summary>
        /// The row type is resolved from its class name and the row is found by ID, so a case can
        /// target a device, a used device or a task. Every case checks only IsVisible.
        /// </summary>
        [Theory]
        [InlineData("Urzadzenie", 4001, "Wypożycz")]         // nothing free
        [InlineData("Urzadzenie", 4002, "Zwrot")]            // two current rentals
        [InlineData("Urzadzenie", 4000, "Zwrot")]            // no current rental
        [InlineData("UrzadzenieUzyte", 4031, "Zwrot")]       // already returned
        [InlineData("Zadanie", 4030, "Zwrot urządzeń")]      // closed rental
        public void Akcja_nie_jest_oferowana(string klasa, int id, string akcja) =>
            Assert.False(b.Akcja(b.Login.Database.Find(Values.TypeByName(klasa), id), akcja).Check("IsVisible"));

        [Fact]
        public void D2_Stan_urzadzenia_i_Przelicz_Stan()
        {
            var u = b.Row<Urzadzenie>(4002);
            var w = Worker<UrzadzenieWypWorker>(u);
            // rented 2+1 of the stored 9; closed receipts 5 minus closed disposals 1 (the open ones do not count)
            Assert.Equal((3, 6, 5, 1, 4), (w.IloscWypozyczona, w.IloscDostepna, w.IloscPrzyjecia, w.IloscLiwidacje, w.StanUrzadzenHist));
            // Przelicz Stan writes the history figure 5 − 1 = 4 into Ilosc. Available drops to 4 −
            // 3 = 1 because the 3 rented are taken from the new count.
            b.Uruchom(u, "Przelicz Stan");
            Assert.Equal((4, 1), (F(u, "Ilosc"), w.IloscDostepna));

            // By default the extender lists only current rentals. Setting WszystkieWypozyczenia
            // adds the returned 4031. Przyjecia and Likwidacje count open and closed tasks alike,
            // 2 each.
            var ext = Worker<UrzadzenieWypExtender>(u);
            Assert.Equal(new[] { 4029, 4033 }, ext.Wypozyczenia.Rows.Select(r => r.ID));
            ext.WszystkieWypozyczenia = true;
            Assert.Equal(new[] { 4029, 4031, 4033 }, ext.Wypozyczenia.Rows.Select(r => r.ID));
            Assert.Equal((2, 2), (ext.Przyjecia.Count, ext.Likwidacje.Count));
        }

        [Fact]
        public void D3_Kopiuj_Urzadzenie()
        {
            // The copy appends "(kopia)" to the name, ".KOPIA" to the identifier and "Kopia" to
            // NrStary. The other features, the service person and the type are carried over, and
            // Ilosc starts at 0.
            var k = (Urzadzenie)b.Uruchom(b.Row<Urzadzenie>(4000), "Kopiuj Urządzenie");
            Assert.Equal(("Wiertarki udarowa(kopia)", "WIERT-01.KOPIA", "W1Kopia", "Elektronarzędzia/Wiertarki", "udarowa", "Bosch", "M1"),
                (k.Nazwa, k.Identyfikator, (string)k.Features["NrStary"], (string)k.Features["UrzGrupa"], (string)k.Features["Rodzaj"],
                 (string)k.Features["Producent"], (string)k.Features["UrzMagazyn"]));
            Assert.Equal(("Wiśniewski.Marek", "U", 0), (k.Serwisant.Name, k.TypUrzadzenia.Symbol, F(k, "Ilosc")));
        }

        [Theory]
        [InlineData("UrzadzenieUzyte", 4011, "Zwrot")]
        [InlineData("Zadanie", 4010, "Zwrot urządzeń")]
        [InlineData("Urzadzenie", 4001, "Zwrot")]
        public void D4_Zwrot_czesciowy_a_potem_reszty_zamyka_wypozyczenie(string klasa, int id, string akcja)
        {
            var row = b.Login.Database.Find(Values.TypeByName(klasa), id);
            var uu = b.Row<UrzadzenieUzyte>(4011);
            // The same sequence runs through three entry points: the used device, the rental task
            // and the device. Returning 2 of the 3 leaves 1 due and the task active.
            b.Uruchom(row, akcja, ("Ilosc", "2"), ("DataZwrotu", "2026-11-21"), ("NumerKartoteki", "K-7"));
            Assert.Equal((1, "Wypożyczony", true), (F(uu, "IloscDoZwrotu"), uu.StanZadania.Nazwa, uu.Zadanie.Aktywny));
            b.Uruchom(row, akcja, ("DataZwrotu", "2026-11-22"));   // the quantity offered is what is still due
            Assert.Equal((0, "Zwrócony", "Zwrócony"), (F(uu, "IloscDoZwrotu"), uu.StanZadania.Nazwa, uu.Zadanie.StanZadania.Nazwa));
            // NumerKartoteki is passed only once, yet both returns list K-7. The quantity is a
            // running total: 2 on the first return, then 2 + 1 = 3.
            Assert.Equal(new[] { "2026-11-21 2 K-7", "2026-11-22 3 K-7" },
                Worker<WypZadExtender>(uu.Zadanie).Zwroty.Select(z => z.Data + " " + z.Ilosc + " " + z.NrKartoteki));
        }

        [Fact]
        public void D4_Zwrot_reszty_z_wczesniejsza_data_tez_zamyka_wypozyczenie()
        {
            var uu = b.Row<UrzadzenieUzyte>(4011);
            b.Uruchom(uu, "Zwrot", ("Ilosc", "2"), ("DataZwrotu", "2026-11-22"));
            b.Uruchom(uu, "Zwrot", ("DataZwrotu", "2026-11-21"));   // the 1 still due, entered later with its earlier date
            Assert.Equal((0, "Zwrócony", "Zwrócony"), (F(uu, "IloscDoZwrotu"), uu.StanZadania.Nazwa, uu.Zadanie.StanZadania.Nazwa));
            // Sorted by date, the earlier-dated 1 comes first and the later entry shows 1 + 2 = 3.
            // The totals therefore follow the return dates, not the order in which the returns
            // were entered.
            Assert.Equal(new[] { "2026-11-21 1", "2026-11-22 3" }, Worker<WypZadExtender>(uu.Zadanie).Zwroty.Select(z => z.Data + " " + z.Ilosc));
        }

        [Fact]
        public void D5_Pokaz_zadanie_po_zmianie_ilosci_i_stanu_uzytego_urzadzenia()
        {
            var uu = b.Row<UrzadzenieUzyte>(4029);
            // The action applies the parameters to the used device and returns its task. Setting
            // Ilosc to 5 with state Zwrócony makes IloscDoZwrotu 5 as well.
            Assert.Same(uu.Zadanie, b.Uruchom(uu, "Pokaz zadanie", ("Ilosc", "5"), ("StanString", "Zwrócony")));
            Assert.Equal((5, 5, "Zwrócony"), (F(uu, "Ilosc"), F(uu, "IloscDoZwrotu"), uu.StanZadania.Nazwa));
            // Setting Ilosc on the task worker changes its single used device 4033, both the
            // quantity and the amount due.
            Worker<WypZadWorker>(b.Row<Zadanie>(4032)).Ilosc = 2;   // through the task: 1 more of the 6 free
            Assert.Equal((2, 2), (F(b.Row<UrzadzenieUzyte>(4033), "Ilosc"), F(b.Row<UrzadzenieUzyte>(4033), "IloscDoZwrotu")));
        }

        /// <summary>
        /// A rejected change leaves the data values as they were, as with an unknown state name. On
        /// a PU receipt only Ilosc changes, and nothing is due.
        /// </summary>
        [Theory]
        [InlineData(4029, "Ilosc", "9", 2, 2, "Wypożyczony")]       // 7 more than the 6 free: ignored
        [InlineData(4023, "Ilosc", "7", 7, 0, "Wprowadzony")]       // a receipt (PU): only the quantity
        [InlineData(4029, "StanString", "Nieznany", 2, 2, "Wypożyczony")]
        public void Reguly_uzytego_urzadzenia(int id, string pole, string wartosc, int ilosc, int doZwrotu, string stan)
        {
            var uu = b.Row<UrzadzenieUzyte>(id);
            b.Uruchom(uu, "Pokaz zadanie", (pole, wartosc));
            Assert.Equal((ilosc, doZwrotu, stan), (F(uu, "Ilosc"), F(uu, "IloscDoZwrotu"), uu.StanZadania.Nazwa));
        }

        [Fact]
        public void D6_Dodaj_urzadzenia_z_xlsx()
        {
            // The asserts show how the columns are read. Cells 1 and 2 are NrStary and the group.
            // Subgroup and kind form the name. The two numbers add up to Ilosc (2 + 1 = 3). Then
            // come the producer, the service person, the identifier, Zestaw, and T or N for
            // WymagaPrzegladow. The blank-identifier S4 row is skipped, yet its Poziomice group is
            // still added. No device is created for NEW-5 or NEW-6, and no Dalmierze group is
            // added.
            var plik = Xlsx(
                new object[] { "S1", "Elektronarzędzia", "Wiertarki", "akumulatorowa", 2.0, 1.0, "Makita", "Nowak Jan", "NEW-1", "Z2", "T", "M1" },
                new object[] { null, "Elektronarzędzia", "Szlifierki", "kątowa", 4.0, 0.0, null, "Wiśniewski Marek", "NEW-2", null, "N", "M2" },
                new object[] { "S3", "Pomiarowe", "Mierniki", "cyfrowy", 1.0, 0.0, null, "Zieliński Tomasz", "NEW-3", null, null, "M1" },
                new object[] { "S4", "Pomiarowe", "Poziomice", "laserowa", 1.0, 0.0, null, null, "   ", null, null, "M1" },
                new object[] { "S5", null, "Dalmierze", "laserowy", 1.0, 0.0, null, null, "NEW-5", null, null, "M1" },
                new object[] { "S6", "Pomiarowe", "Dalmierze", "laserowy", 1.0, 0.0, null, null, "NEW-6", null, null, "M1" });
            b.Uruchom(typeof(Urzadzenie), "Narzędzia/Dodaj urządzenia", ("Sciezka", plik));

            // The paths are sorted with StringComparer.Ordinal so the comparison does not depend
            // on culture sorting.
            Assert.Equal(new[] { "Elektronarzędzia", "Elektronarzędzia/Szlifierki", "Elektronarzędzia/Wiertarki", "Pomiarowe", "Pomiarowe/Mierniki", "Pomiarowe/Poziomice" },
                b.Rows<DictionaryItem>().Where(d => d.Category == "F.UrzGrupa").Select(d => d.Path).OrderBy(p => p, StringComparer.Ordinal));
            var nowe = b.Rows<Urzadzenie>().Where(u => u.Identyfikator.StartsWith("NEW")).ToList();
            Assert.Equal(new[] { "NEW-1", "NEW-2", "NEW-3" }, nowe.Select(u => u.Identyfikator));
            // A "Surname Name" cell matches a service person whose Name is "Surname.Name".
            Assert.Equal(new[] { "Nowak.Jan", "Wiśniewski.Marek", "Zieliński.Tomasz" }, nowe.Select(u => u.Serwisant.Name));
            var u1 = nowe[0];
            Assert.Equal(("U", "Wiertarki akumulatorowa", "Elektronarzędzia/Wiertarki", "S1", "Makita", "Z2", true, 3),
                (u1.TypUrzadzenia.Symbol, u1.Nazwa, (string)u1.Features["UrzGrupa"], (string)u1.Features["NrStary"], (string)u1.Features["Producent"],
                 (string)u1.Features["Zestaw"], (bool)u1.Features["WymagaPrzegladow"], F(u1, "Ilosc")));
            // A missing NrStary cell is stored as an empty string. N gives false, and the quantity
            // is 4 + 0 = 4.
            Assert.Equal(("", false, 4), ((string)nowe[1].Features["NrStary"], (bool)nowe[1].Features["WymagaPrzegladow"], F(nowe[1], "Ilosc")));
        }

        [Theory]
        [InlineData("S7", "  ", "Mierniki", "NEW-7", "NEW-7|S7|")]      // group blank: a device with no group
        [InlineData("S7", "Pomiarowe", null, "NEW-7", "NEW-7|S7|")]    // subgroup cell empty (blank after trimming)
        [InlineData("S7", "Pomiarowe", "Mierniki", null, null)]         // identifier cell empty: the row is skipped
        [InlineData(77.0, "Pomiarowe", "Mierniki", 1234.0, "1234|77|Pomiarowe/Mierniki")]   // numeric numbers
        public void D6_Dodaj_urzadzenia_wiersz_bez_grupy_identyfikatora_lub_z_liczbami(object nrStary, string gr, string podgr, object ident, string urzadzenie)
        {
            // Each case puts one row before a fixed valid S9 row, so a skipped or groupless first
            // row must not stop the import from reaching S9. The expected string is
            // identifier|NrStary|group, and a null expectation is dropped by the Where. Numeric
            // cells such as 77.0 and 1234.0 come out as "77" and "1234".
            b.Uruchom(typeof(Urzadzenie), "Narzędzia/Dodaj urządzenia", ("Sciezka", Xlsx(
                new object[] { nrStary, gr, podgr, "testowy", 1.0, 0.0, null, null, ident, null, null, "M1" },
                new object[] { "S9", "Pomiarowe", "Mierniki", "testowy", 1.0, 0.0, null, null, "NEW-9", null, null, "M1" })));
            Assert.Equal(new[] { urzadzenie, "NEW-9|S9|Pomiarowe/Mierniki" }.Where(s => s != null), b.Rows<Urzadzenie>()
                .Where(u => (string)u.Features["Rodzaj"] == "testowy").Select(u => u.Identyfikator + "|" + u.Features["NrStary"] + "|" + u.Features["UrzGrupa"]));
        }

        [Fact]
        public void D7_Import_wypozyczen_z_xlsx()
        {
            // The BRAK-99 identifier matches no device, and that row creates no task.
            var plik = Xlsx(
                new object[] { "Hala A", 1.0, null, "Adam Kowalski", null, "2026-11-03", 2.0, "WIERT-01", "2026-11-30", "Hala A: ", "K-101" },
                new object[] { "Hala B", 2.0, null, "Nowicki Piotr", null, "2026-11-05", 1.0, "SPAW-01" },
                new object[] { "Hala C", 3.0, null, "Anna Zając", null, "2026-11-06", 1.0, "BRAK-99" });
            b.Uruchom(typeof(Zadanie), "Narzędzia/Import wypożyczeń", ("Sciezka", plik));

            var nowe = b.Rows<Zadanie>().Where(z => z.Nazwa?.StartsWith("Hala") == true).ToList();
            Assert.Equal(new[] { "Hala A", "Hala B" }, nowe.Select(z => z.Nazwa));
            // Every imported task is a WYP led by the same operator, whatever the sheet holds.
            Assert.All(nowe, z => Assert.Equal(("WYP", "Nowak.Jan"), (z.Definicja.Symbol, z.Prowadzacy.Name)));
            var (a, c) = (nowe[0], nowe[1]);
            var uu = a.UrzadzeniaUzyte.Single();
            // Opis joins the prefix cell and the person cell, and the card number comes from the
            // last cell.
            Assert.Equal(("WIERT-01", 2, 2, new Date(2026, 11, 3), new Date(2026, 11, 30), "K-101", "Hala A: Adam Kowalski", 110),
                (uu.Urzadzenie.Identyfikator, F(uu, "Ilosc"), F(uu, "IloscDoZwrotu"), a.DataOd, a.DataDo, (string)a.Features["WypNrKartoteki"], a.Opis,
                 ((Row)a.Features["WypPracownik"]).ID));
            // The second row has no end-date cell, so DataDo is Date.MaxValue.
            Assert.Equal(("SPAW-01", 111, Date.MaxValue), (c.Urzadzenie.Identyfikator, ((Row)c.Features["WypPracownik"]).ID, c.DataDo));
        }

        [Fact]
        public void D7_Import_wypozyczen_z_liczbami_w_kodzie_urzadzenia_i_numerze_kartoteki()
        {
            // Giving the device a digits-only identifier lets the numeric cell 1234.0 match it.
            // The card 101.0 is stored as "101", with no decimal part.
            b.Row<Urzadzenie>(4000).Identyfikator = "1234";
            b.Uruchom(typeof(Zadanie), "Narzędzia/Import wypożyczeń", ("Sciezka", Xlsx(
                new object[] { "Hala D", 1.0, null, null, null, "2026-11-03", 1.0, 1234.0, null, null, 101.0 })));
            var z = b.Rows<Zadanie>().Single(r => r.Nazwa == "Hala D");
            Assert.Equal(("1234", "101"), (z.Urzadzenie.Identyfikator, (string)z.Features["WypNrKartoteki"]));
        }
    }
}
