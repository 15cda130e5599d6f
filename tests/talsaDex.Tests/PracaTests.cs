/*
 * Exercises the work-card, bonus and settlement actions and extenders against the sample database,
 * each test with its own Baza. Dodane snapshots every row of a type before an action and returns
 * those present only afterwards, which is how most tests see what an action created. Linia
 * flattens a settlement line into one string, so a whole document can be compared as an
 * ordinal-sorted list that doesn't depend on insertion order. Deletions run inside a Logout(true)
 * transaction committed with CommitUI, and the card and bonus states are read again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Business.UI;
using Soneta.Handel;
using Soneta.Kadry;
using Soneta.Ksiega;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Xunit;
using static talsaDex.Tests.Baza;

namespace talsaDex.Tests
{
    /// <summary>Section A: work cards (KP), bonuses (PREMIA) and their settlement on ROZ documents, run through the host on example/dane.xml.</summary>
    public class PracaTests
    {
        /// <summary>
        /// Built anew for every test, so a state change made by one test doesn't reach the next
        /// through this object.
        /// </summary>
        readonly Baza b = new Baza();

        Zadanie Z(int id) => b.Row<Zadanie>(id);

        /// <summary>
        /// The snapshot is materialised with ToList before the action, so rows added by it are not
        /// counted as existing. Rows the action deletes never appear in the result.
        /// </summary>
        List<T> Dodane<T>(Action akcja) where T : Row
        {
            var przed = b.Rows<T>().ToList();
            akcja();
            return b.Rows<T>().Except(przed).ToList();
        }

        /// <summary>
        /// Work-card IDs and bonus IDs are joined with no separator between the two groups. A line
        /// with no settled cards yields an empty string, which is the source of the double space in
        /// expected strings such as "0%  1023=20.00".
        /// </summary>
        static string Ids(PozycjaDokHandlowego p) => string.Join(",", (string[])p.Features["PracaIds"]) + string.Join(",", (string[])p.Features["PremiaIds"]);

        /// <summary>Employee, product, quantity, value, rate, settled IDs and the analytic descriptions of a line.</summary>
        static string Linia(PozycjaDokHandlowego p) =>
            $"{((Pracownik)p.Features["PozPracownik"]).ID} {p.Towar.Kod} {p.Ilosc} {p.WartoscCy} {p.Features["PracaWspStawki"]} {Ids(p)}"
            + string.Concat(p.OpisAnalityczny.Cast<ElemOpisuAnalitycznego>().Select(o => $" {o.PozycjaBudzProj.ID}={o.Kwota}"));

        [Fact]
        public void DodajCzasPracy_karta_KP_na_kazdy_dzien_kazdego_pracownika()
        {
            // The action's return value is captured inside the lambda, so Dodane can still report
            // the created cards.
            object wynik = null;
            var karty = Dodane<Zadanie>(() => wynik = b.Uruchom(typeof(Zadanie), "Dodaj czas pracy",
                ("Okres", "2026-11-16..2026-11-18"), ("Pracownicy", "110,1005"), ("CzasOd", "6:00"), ("IloscGodzin", "10:00"),
                ("Budzet", "1021"), ("FazaProjektu", "1023"), ("editDodatekD", "true"), ("DodatekD", "2"), ("WspolczynnikStawki", "20%")));
            // Three days × two employees gives six cards.
            Assert.Equal("Dodano zapisów : 6 Błędów : 0.", ((MessageBoxInformation)wynik).Text);
            // The ordinal sort puts "1005" before "110" because '0' sorts before '1' at the second
            // character.
            Assert.Equal(new[] { "1005 16", "1005 17", "1005 18", "110 16", "110 17", "110 18" },
                karty.Select(k => ((Pracownik)k.Features["Pracownik"]).ID + " " + k.DataOd.Day).OrderBy(s => s, StringComparer.Ordinal));
            Assert.All(karty, k =>
            {
                Assert.Equal("KP", k.Definicja.Symbol);
                // One card per day: each card starts and ends on the same day.
                Assert.Equal(k.DataOd, k.DataDo);
                Assert.Equal(new TimeSec(6, 0, 0), k.CzasOd);
                Assert.Equal("praca", (string)k.Features["ZadTypDnia"]);
                Assert.Same(b.Row<BudzetProjektu>(1021), k.Features["ZadBudzet"]);
                Assert.Same(b.Row<PozycjaBudzProj>(1023), k.Features["ZadFazaBudżetu"]);
                Assert.Equal(new Time(10, 0), (Time)k.Features["ZadIleGodzin"]);
                Assert.Equal(2m, (decimal)k.Features["ZadDodD"]);
                // The rate parameter "20%" is stored as Percent 0.2.
                Assert.Equal(new Percent(0.2m), (Percent)k.Features["KpWspolczynnik"]);
            });
        }

        [Theory]
        [InlineData("urlop", 1012)]
        [InlineData("chorobowe", 1013)]
        public void DodajCzasPracy_urlop_i_chorobowe_ida_na_domyslny_budzet_OCH(string typ, int faza)
        {
            // The default budget is looked up by the current year: "26/OCH" on the sample database's 2026-11-20.
            var karta = Dodane<Zadanie>(() => b.Uruchom(typeof(Zadanie), "Dodaj czas pracy",
                ("Okres", "2026-11-19"), ("Pracownicy", "110"), ("Budzet", "1021"), ("TypDnia", typ))).Single();
            // Leave and sick days ignore the Budzet parameter of 1021 and go to budget 1011 on the
            // phase matching the day type, with zero hours.
            Assert.Same(b.Row<BudzetProjektu>(1011), karta.Features["ZadBudzet"]);
            Assert.Same(b.Row<PozycjaBudzProj>(faza), karta.Features["ZadFazaBudżetu"]);
            Assert.Equal(new Time(0, 0), (Time)karta.Features["ZadIleGodzin"]);
        }

        [Fact]
        public void DodajCzasPracy_bez_budzetu_kazdy_dzien_jest_bledem()
        {
            // The host refuses the empty [Required] budget; past it, each day fails in its own session and leaves no card.
            var call = b.Akcja(typeof(Zadanie), "Dodaj czas pracy", ("Okres", "2026-11-19..2026-11-20"), ("Pracownicy", "110"));
            // The host refuses the call because the required budget is empty.
            Assert.Throws<InvalidOperationException>(() => call.Invoke());
            string tekst = null;
            // Invoking the worker's method directly skips the host's check, so the per-day errors
            // show up in the message.
            Assert.Empty(Dodane<Zadanie>(() => tekst = ((MessageBoxInformation)call.Method.Invoke(call.Worker, null)).Text));
            // After the summary, each failed day adds one '|'-separated part: two days give three
            // parts.
            Assert.StartsWith("Dodano zapisów : 0 Błędów : 2.|", tekst);
            Assert.Equal(3, tekst.Split('|').Length);
        }

        [Theory]
        [InlineData("Dodaj czas pracy", "praca", "ROBOCIZNA.URLOP,ROBOCIZNA.CHOROBOWE")]
        [InlineData("Dodaj czas pracy", "dojazd", "KOSZTY.DOJAZD")]
        [InlineData("Dodaj premię", null, "ROBOCIZNA.URLOP,ROBOCIZNA.CHOROBOWE")]
        public void Lista_faz_budzetu_wg_typu_dnia(string akcja, string typ, string fazy)
        {
            // The bonus action takes no day type, so only the budget is passed for it.
            var pars = typ == null ? new[] { ("Budzet", "1011") } : new[] { ("Budzet", "1011"), ("TypDnia", typ) };
            var parms = b.Akcja(typeof(Zadanie), akcja, pars).Parameters.Single();
            // The phase-list method is found by reflection on the single parameter object of the
            // action.
            var lista = (IEnumerable<PozycjaBudzProj>)parms.GetType().GetMethod("GetListFazaProjektu").Invoke(parms, null);
            // For budget 1011, work days and bonuses list the leave and sick phases, while travel
            // days list KOSZTY.DOJAZD.
            Assert.Equal(fazy, string.Join(",", lista.Select(p => p.Symbol)));
        }

        [Fact]
        public void DodajPremie_zadanie_PREMIA_dla_kazdego_pracownika()
        {
            var premie = Dodane<Zadanie>(() => b.Uruchom(typeof(Zadanie), "Dodaj premię",
                ("Miesiac", "2026-11"), ("Pracownicy", "110,111"), ("Kwota", "250"), ("Budzet", "1021"), ("FazaProjektu", "1023")));
            // One PREMIA task per listed employee, in the order given.
            Assert.Equal(new[] { 110, 111 }, premie.Select(p => ((Pracownik)p.Features["Pracownik"]).ID));
            Assert.All(premie, p =>
            {
                Assert.Equal("PREMIA", p.Definicja.Symbol);
                Assert.Equal("Proponowany", p.StanZadania.Kod);
                Assert.Equal(new Date(2026, 11, 20), p.DataOd); // the database's date, so "Rozlicz Pracę" finds it in November
                Assert.Equal(new YearMonth(2026, 11), (YearMonth)p.Features["MiesiacRozliczenia"]);
                Assert.Same(b.Row<BudzetProjektu>(1021), p.Features["ZadBudzet"]);
                Assert.Same(b.Row<PozycjaBudzProj>(1023), p.Features["ZadFazaBudżetu"]);
                Assert.Equal(250m, (decimal)p.Features["KwotaPremii"]);
            });
        }

        [Fact]
        public void UzupelnijDodatki_zapisuje_tylko_niezerowe()
        {
            // Card 1050 starts with ZadDodK equal to 2.
            var k = Z(1050);
            b.Uruchom(k, "Uzupełnij Dodatki", ("DodK", "0"), ("DodKO", "1.5"), ("DodB", "3"));
            // A zero parameter leaves the stored 2 in place rather than overwriting it, and an
            // allowance not passed (ZadDodD) stays 0.
            Assert.Equal(new[] { 2m, 1.5m, 3m, 0m }, new[] { "ZadDodK", "ZadDodKO", "ZadDodB", "ZadDodD" }.Select(f => (decimal)k.Features[f]));
        }

        /// <summary>The host refuses an action whose IsVisible says no: on a bonus, and on a settled (inactive) card.</summary>
        [Theory]
        [InlineData(1080)]
        [InlineData(1101)]
        public void UzupelnijDodatki_ukryta_poza_aktywna_karta_KP(int id)
        {
            // Card 1080 is a bonus and 1101 a settled card, and on neither is the action visible.
            var call = b.Akcja(Z(id), "Uzupełnij Dodatki", ("DodB", "3"));
            Assert.False(call.Check("IsVisible"));
            Assert.Throws<InvalidOperationException>(() => call.Invoke());
            // The refused call left the allowance unchanged.
            Assert.NotEqual(3m, (decimal)Z(id).Features["ZadDodB"]);
        }

        [Fact]
        public void KartaPracy_pozycja_rozliczenia_i_wylaczenie_dodatku()
        {
            var ext = b.Worker(Z(1101), "KartaPracyExtender");
            Assert.Same(b.Row<PozycjaDokHandlowego>(1107), P(ext, "PozycjaRozliczenia"));
            Assert.True((bool)P(ext, "editDodatekB"));
            // Turning off the allowance switch through the extender clears the card's stored
            // allowance to zero.
            ext.GetType().GetProperty("editDodatekB").SetValue(ext, false);
            Assert.Equal(0m, (decimal)Z(1101).Features["ZadDodB"]);
        }

        [Fact]
        public void RozliczPrace_tworzy_dokument_ROZ_z_pozycjami_pracownikow()
        {
            // Month and working days are passed explicitly; the card the action starts from (1050)
            // sets the project and phase.
            var dok = (DokumentHandlowy)b.Uruchom(Z(1050), "Rozlicz Pracę", ("Miesiac", "2026-11"), ("IloscDniRoboczych", "20"));
            // The working-day count is also stored in configuration node 5 as the monthly norm
            // from 1 November 2026.
            Assert.Equal(20, (int)b.Row<CfgNode>(5).Features["NormaMiesieczna", new Date(2026, 11, 1)]);
            // The document header: ROZ definition, PR warehouse, the month, project 1020 and phase
            // 1023.
            Assert.Equal("ROZ PR 2026-11 1020 1023", $"{dok.Definicja.Symbol} {dok.Magazyn.Symbol} {dok.Features["MiesiacRozliczenia"]} "
                + $"{((Projekt)dok.Features["DokProjekt"]).ID} {((PozycjaBudzProj)dok.Features["DokPozycjaBudżetu"]).ID}");
            // One line per employee, product and rate bucket. Card 1051 appears in both the
            // base-hours and the 50% lines, and card 1052 in both the base-hours and the 100%
            // lines.
            Assert.Equal(new[]
            {
                "110 PR.CHOROBOWE 1 0.00 0% ",
                "110 PR.DOD.K 2 20.00 0%  1023=20.00",
                "110 PR.DOJAZD 2 60.00 100% 1053 1014=60.00",
                "110 PR.PRACA.GODZ 16 640.00 20% 1050,1051,1052 1023=640.00",
                "110 PR.PRACA.GODZ.100 6 240.00 100% 1052 1023=240.00",
                "110 PR.PRACA.GODZ.50 2 80.00 50% 1051 1023=80.00",
                "110 PR.PREMIA 1 300.00 0% 1080 1023=300.00",
                "110 PR.SZKOLENIE.GODZ 4 140.00 0%  1023=140.00",
                "110 PR.URLOP 1 0.00 0% ",
                // daily rate 400 / (20 days × 8 h) × hours × (100% + bucket rate)
                "111 PR.PRACA.DZIEN 1 7.50 50% 1061 1023=7.50",
                "111 PR.PRACA.DZIEN 2 40.00 0% 1060,1061 1023=40.00",
            }, dok.Pozycje.Cast<PozycjaDokHandlowego>().Select(Linia).OrderBy(s => s, StringComparer.Ordinal));
            // Every settled card is linked to the document, so its form finds the line that holds it.
            Assert.All(new[] { 1050, 1053, 1056, 1060, 1061 }, id => Assert.Same(dok, Z(id).DokHanHan));
            // Card 1070 belongs to an employee without a settlement method, so it stays unlinked.
            Assert.Null(Z(1070).DokHanHan);
            // The extender of card 1060 reaches the daily line that settled both 1060 and 1061.
            var linia = (PozycjaDokHandlowego)P(b.Worker(Z(1060), "KartaPracyExtender"), "PozycjaRozliczenia");
            Assert.Equal("PR.PRACA.DZIEN 1060,1061", linia.Towar.Kod + " " + Ids(linia));
            var dojazd = (PozycjaDokHandlowego)P(b.Worker(Z(1053), "KartaPracyExtender"), "PozycjaRozliczenia");
            Assert.Equal("PR.DOJAZD Dni: 4", dojazd.Towar.Kod + " " + ((PozycjaRozliczeniaWorker)b.Worker(dojazd, "PozycjaRozliczeniaWorker")).ZaDni);
            // Settled work is closed: cards "Rozliczona", counted bonuses "Rozliczony", so a second settlement finds nothing.
            Assert.All(new[] { 1050, 1053, 1056, 1060, 1061 }, id => Assert.Equal("Rozliczona", Z(id).StanZadania.Kod));
            Assert.Equal("Rozliczony Proponowany", Z(1080).StanZadania.Kod + " " + Z(1081).StanZadania.Kod);
            // The empty ROZ document 1120 gets no new lines, since every matching card is already
            // settled.
            Assert.Empty(Dodane<PozycjaDokHandlowego>(() => b.Uruchom(b.Row<DokumentHandlowy>(1120), "Rozlicz czas pracy")));
            // Deleting the travel line reopens its card only; deleting the document reopens the rest.
            using (var t = b.Session.Logout(true)) { dojazd.Delete(); t.CommitUI(); }
            Assert.Equal("Wprowadzona Rozliczona", Z(1053).StanZadania.Kod + " " + Z(1050).StanZadania.Kod);
            // Deleting the document reopens card 1050 and returns bonus 1080 to accepted.
            using (var t = b.Session.Logout(true)) { dok.Delete(); t.CommitUI(); }
            Assert.Equal("Wprowadzona Zaakceptowany", Z(1050).StanZadania.Kod + " " + Z(1080).StanZadania.Kod);
        }

        [Fact]
        public void RozliczPrace_pracownik_bez_sposobu_rozliczania_przerywa()
        {
            // Settlement fails as soon as card 1070's employee is reached, and the message names
            // the employee.
            var e = Assert.Throws<TargetInvocationException>(() => b.Uruchom(Z(1070), "Rozlicz Pracę"));
            Assert.Equal("Pracownik Zając Anna nie ma ustawionego sposobu rozliczania", e.InnerException.Message);
        }

        [Fact]
        public void RozliczCzasPracy_rozlicza_na_pusty_dokument_ROZ_w_buforze()
        {
            // Document 1120 is an empty ROZ in the buffer; this action fills it rather than
            // creating a new one.
            var dok = b.Row<DokumentHandlowy>(1120);
            b.Uruchom(dok, "Rozlicz czas pracy");
            // the norm comes from the configuration (21 days in November 2026)
            Assert.Equal(11, dok.Pozycje.Count);
            Assert.Equal("1525.24", dok.Suma.ToString());
            // Card 1061 is linked to the filled document.
            Assert.Same(dok, Z(1061).DokHanHan);
            // After the fill the action is disabled, so it can't settle twice into the same
            // document.
            Assert.False(b.Akcja(dok, "Rozlicz czas pracy").Check("IsEnabled"));
            // Changing the definition to ZM hides the action, which applies only to ROZ documents.
            dok.Definicja = b.Rows<DefDokHandlowego>().Single(d => d.Symbol == "ZM");
            Assert.False(b.Akcja(dok, "Rozlicz czas pracy").Check("IsVisible"));
        }

        [Fact]
        public void RozliczenieKoncowe_rozklada_roznice_planu_na_pracownikow()
        {
            var dok = b.Row<DokumentHandlowy>(1030);
            // Only the correction lines created by the action are returned.
            var korekty = Dodane<PozycjaDokHandlowego>(() => b.Uruchom(dok, "Rozliczenie końcowe"));
            // plan 1500, realised 1200, hourly lines 400 and 600: 300 spread as 120 and 180
            Assert.Equal(new[] { "1005 PR.KOREKTA 1 180.00 0%  1024=180.00", "110 PR.KOREKTA 1 120.00 0%  1024=120.00" },
                korekty.Select(Linia).OrderBy(s => s, StringComparer.Ordinal));
            // The document is flagged as final-settled, and the flag hides the action afterwards.
            Assert.True((bool)dok.Features["RozliczenieKońcowe"]);
            Assert.False(b.Akcja(dok, "Rozliczenie końcowe").Check("IsVisible"));
        }

        [Theory]
        [InlineData("Zamknięta", "true")]
        [InlineData("TypRozliczenia", "ryczałt")]
        public void RozliczenieKoncowe_pomija_zamknieta_faze_i_inny_typ(string cecha, string wartosc)
        {
            // Phase 1024 is the phase the corrections go to; marking it closed or switching its
            // settlement type excludes it.
            b.Row<PozycjaBudzProj>(1024).Features[cecha] = wartosc;
            var dok = b.Row<DokumentHandlowy>(1030);
            Assert.Empty(Dodane<PozycjaDokHandlowego>(() => b.Uruchom(dok, "Rozliczenie końcowe")));
            // With nothing corrected the flag stays false.
            Assert.False((bool)dok.Features["RozliczenieKońcowe"]);
        }

        [Fact]
        public void RozliczenieKoncowe_bez_linii_godzinowych_zostawia_dokument()
        {
            var serwis = b.Row<PozycjaBudzProj>(1025); // no ROZ lines
            serwis.Features["TypRozliczenia"] = "zadaniowo";
            var dok = b.Row<DokumentHandlowy>(1120); // empty ROZ/3
            dok.Features["DokPozycjaBudżetu"] = serwis;
            // A task-based phase with no hourly lines gives nothing to spread, so no line is added
            // and the flag isn't set.
            Assert.Empty(Dodane<PozycjaDokHandlowego>(() => b.Uruchom(dok, "Rozliczenie końcowe")));
            Assert.False((bool)dok.Features["RozliczenieKońcowe"]);
        }

        /// <summary>The host runs the registered action by its caption (as the first commit spells it).</summary>
        [Theory]
        [InlineData(1101, "Wprowadzona")]
        [InlineData(1104, "Proponowany")]
        public void OtworzPrace_cofa_stan_karty_i_premii(int id, string stan)
        {
            var z = Z(id);
            // The task is settled, hence inactive, before the action runs.
            Assert.False(z.Aktywny);
            b.Uruchom(z, "Otwóz Pracę");
            // The state steps back: a card to "Wprowadzona", a bonus to "Proponowany".
            // PozwolCofnac is set alongside.
            Assert.Equal(stan, z.StanZadania.Kod);
            Assert.True((bool)z.Features["PozwolCofnac"]);
        }

        [Theory]
        [InlineData(1107, "1101,1102,1103", 2.5, "Dni: 3, 5, 12")]
        [InlineData(1108, "1105,1106", 2, "Dni: 5, 6")]
        public void PozycjaRozliczenia_karty_dni_i_ile_dni(int id, string karty, double ileDni, string zaDni)
        {
            var poz = b.Row<PozycjaDokHandlowego>(id);
            var w = (PozycjaRozliczeniaWorker)b.Worker(poz, "PozycjaRozliczeniaWorker");
            // The worker and the general line extender must list the same cards for the line.
            Assert.Equal(karty, string.Join(",", w.KartyPracy.Cast<Zadanie>().Select(z => z.ID)));
            Assert.Equal(karty, string.Join(",", ((View)P(b.Worker(poz, "PozycjaDokHandlowegoNewOgolneExtender"), "KartyPracy")).Cast<Zadanie>().Select(z => z.ID)));
            // IleDni is compared as a decimal, so fractional day counts such as 2.5 are kept.
            Assert.Equal((decimal)ileDni, w.IleDni);
            Assert.Equal(zaDni, w.ZaDni);
        }

        [Theory]
        [InlineData(typeof(DokumentHandlowy), 1100, "1101,1102,1103,1105,1106", "Zaakceptowany")]
        [InlineData(typeof(PozycjaDokHandlowego), 1108, "1105,1106", "Rozliczony")]
        public void Usuniecie_rozliczenia_otwiera_jego_karty_i_premie(Type typ, int id, string wprowadzone, string premia)
        {
            // The deletion runs in its own transaction and is committed before the states are
            // read.
            using (var t = b.Session.Logout(true)) { b.Login.Database.Find(typ, id).Delete(); t.CommitUI(); }
            Assert.Equal(wprowadzone, string.Join(",", new[] { 1101, 1102, 1103, 1105, 1106 }.Where(i => Z(i).StanZadania.Kod == "Wprowadzona")));
            // The bonus goes back to accepted only when the whole document is deleted.
            Assert.Equal(premia, Z(1104).StanZadania.Kod);
        }

        [Theory]
        [InlineData("KartyPracy", "KP", new[] { 1101, 1102, 1103, 1105, 1106 })]
        [InlineData("Premie", "PREMIA", new[] { 1104 })]
        public void Widoki_kart_pracy_i_premii(string widok, string definicja, int[] moje)
        {
            // The view is filtered to October 2026.
            var view = Host.CreateView(new Context(b.Session), widok, new[] { new KeyValuePair<string, string>("Okres", "2026-10") });
            var zadania = view.Cast<Zadanie>().ToList();
            // Every task listed has the view's definition and a start in month 10.
            Assert.All(zadania, z => Assert.Equal(definicja + " 10", z.Definicja.Symbol + " " + z.DataOd.Month));
            // The listed IDs include at least these tasks; other October tasks may be present.
            Assert.Subset(zadania.Select(z => z.ID).ToHashSet(), moje.ToHashSet());
            var cx = new Context(b.Session);
            // The view's single new-row kind presets the definition in the Context.
            view.NewRows.Single().InitContext(cx);
            Assert.Equal(definicja, ((DefZadania)cx[typeof(DefZadania)]).Symbol);
        }
    }
}
