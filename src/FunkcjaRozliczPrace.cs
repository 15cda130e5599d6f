/*
 * Settles a month of work for one task's budget phase by building a trade document of priced
 * positions, one set per employee. Funkcja can first store the user's working-day count into the
 * configuration history "NormaMiesieczna". It then creates a document in warehouse "PR" with
 * definition "ROZ", tagged with the month, project and budget position. RozliczPrace reads those
 * tags back, so they must be set first. It totals active KP tasks and accepted PREMIA tasks per
 * employee in SumRozPrac and StawkaRozGodzin, writes positions through DodajPozycje in one
 * transaction, then links the tasks and moves them to their settled states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Core;
using Soneta.Types;
using Soneta.Business.Db;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;

[assembly: Worker(typeof(talsaDex.FunkcjaRozliczPrace), typeof(Zadanie))]
namespace talsaDex
{

    /// <summary>
    /// Worker attached to Zadanie; the platform injects Context, the current Zadanie and the
    /// parameter object through the [Context] properties before the action runs.
    /// </summary>
    public class FunkcjaRozliczPrace
    {
        Context cx;
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        Zadanie zadanie;

        [Context]
        public Zadanie Zadanie
        {
            get { return zadanie; }
            set { zadanie = value; }
        }

        /// <summary>
        /// When this is null, Funkcja skips storing the norm, and RozliczPrace treats the
        /// travel-price option as off.
        /// </summary>
        [Context]
        public RozliczPraceParams Parms { get; set; }

        /// <summary>
        /// Parameter form for the action; picking a month reloads the working-day count from
        /// configuration, which the user can then override.
        /// </summary>
        public class RozliczPraceParams : ContextBase
        {
            BusinessModule bm;

            /// <summary>
            /// The setter stores the month, reloads the day count and only then raises OnChanged,
            /// so the form shows the new month and its matching norm together.
            /// </summary>
            [Required, Priority(1), Caption("Miesiąc")]
            public YearMonth Miesiac
            {
                get { return miesiac; }
                set
                {
                    miesiac = value;
                    ustalIloscDniRoboczych();
                    OnChanged(EventArgs.Empty);
                }
            }

            YearMonth miesiac;


            /// <summary>
            /// Reads the history-type configuration value "NormaMiesieczna" as valid on the first
            /// day of the selected month and casts it to int. It needs bm to be assigned already.
            /// </summary>
            private void ustalIloscDniRoboczych()
            {
                iloscDniRoboczych = (int)bm.CfgNodes.Root.Features["NormaMiesieczna", miesiac.FirstDay];
            }

            /// <summary>
            /// Funkcja writes whatever value is entered here back to "NormaMiesieczna" for the
            /// month's first day.
            /// </summary>
            [Required, Priority(2), Caption("Ilość dni roboczych w miesiącu")]
            public int IloscDniRoboczych
            {
                get { return iloscDniRoboczych; }
                set
                {
                    iloscDniRoboczych = value;
                    OnChanged(EventArgs.Empty);
                }
            }

            int iloscDniRoboczych;

            
            /// <summary>
            /// Forwarded to DodajPozycje for the PR.DOJAZD position so that travel can be priced
            /// from the employee's "Stawka" feature.
            /// </summary>
            [Priority(3), Caption("Rozlicz dojazd wg stawki Pracownika")]
            public bool RozliczDojazdWgStawki
            { get; set; }

            /// <summary>
            /// Assigns the field instead of the Miesiac property, so the setter's configuration
            /// lookup does not run before bm exists. The lookup runs once at the end instead.
            /// </summary>
            public RozliczPraceParams(Context context)
              : base(context)
            {
                // Defaults the month to the task's DataOd. If no Zadanie is in the context, zad is
                // null and the exception falls through to the login's current date.
                try
                {
                    Zadanie zad = (context[typeof(Zadanie)] as Zadanie);
                    miesiac = new YearMonth(zad.DataOd);
                }
                catch
                {
                    miesiac = new YearMonth(context.Login.CurrentDate);
                }
                bm = BusinessModule.GetInstance(context.Session);
                ustalIloscDniRoboczych();
            }

        }

        /// <summary>
        /// Action entry point that returns the new document, so the UI can open it.
        /// </summary>
        [Action("Rozlicz Pracę", Description = "Rozlicz pracę", Priority = 1000, Icon = ActionIcon.Coins, Mode = ActionMode.SingleSession, Target = ActionTarget.Menu | ActionTarget.ToolbarWithText)]
        public DokumentHandlowy Funkcja()
        {
            // Stores the entered day count in a separate session created from the login and saves
            // it at once, before any document work starts.
            if (Parms != null)
            {
                using (Session session = cx.Login.CreateSession(false, true))
                {
                    BusinessModule bm = BusinessModule.GetInstance(session);
                    using (ITransaction t = session.Logout(true))
                    {
                        ((HistoryFeature)bm.CfgNodes.Root.Features["NormaMiesieczna"])[Parms.Miesiac.FirstDay] = Parms.IloscDniRoboczych;
                        t.CommitUI();
                    }
                    session.Save();
                }
            }
            // The document month comes from the task's DataOd, not from Parms.Miesiac. A different
            // month in the form only changes which norm is stored.
            BudzetProjektu budz = (BudzetProjektu)zadanie.Features["ZadBudzet"];
            PozycjaBudzProj fazaBud = (PozycjaBudzProj)zadanie.Features["ZadFazaBudżetu"];
            YearMonth miesiac = new YearMonth(zadanie.DataOd);

            HandelModule hm = HandelModule.GetInstance(cx.Session);
            DokumentHandlowy nowyDok;
            // The document is created and committed in its own transaction before settlement, so
            // RozliczPrace can read its features from the same session.
            using (ITransaction t = cx.Session.Logout(true))
            {
                nowyDok = new DokumentHandlowy();
                nowyDok.Magazyn = hm.Magazyny.Magazyny.WgSymbol["PR"];
                nowyDok.Definicja = hm.DefDokHandlowych.WgSymbolu["ROZ"];
                hm.DokHandlowe.AddRow(nowyDok);
                // RozliczPrace and DodajPozycje both read these three features back. Without them
                // the settlement has no month or budget position to filter on.
                nowyDok.Features["MiesiacRozliczenia"] = miesiac;
                nowyDok.Features["DokProjekt"] = (Projekt)budz.Projekt;
                nowyDok.Features["DokPozycjaBudżetu"] = fazaBud;
                t.CommitUI();
            }
            RozliczPrace(nowyDok, Parms);
            return nowyDok;
        }
        /// <summary>
        /// Links a document to a task as a related, default CRM document that is neither copied nor
        /// summed. Each call uses its own transaction.
        /// </summary>
        public static void DodajDokumentDoZadania(Zadanie zad, DokumentHandlowy dok)
        {
            using (ITransaction t = zad.Session.Logout(true))
            {
                DokumentCRM dc;
                dc = new DokumentCRM();
                ZadaniaModule zm = ZadaniaModule.GetInstance(zad.Session);
                zm.DokumentyCRM.AddRow(dc);
                dc.Zadanie = zad;
                dc.Dokument = dok;
                dc.RodzajDokCRM = RodzajDokCRM.Powiązany;
                dc.Domyslny = true;
                dc.KopiowanieDokCRM = KopiowanieDokCRM.NieKopiuj;
                dc.SumowanieWartosci = SumowanieWartosciCRM.Nie;
                t.CommitUI();
            }

        }
        
        /// <summary>
        /// Moves a task to the state whose Kod matches stan within the task's own definition. A
        /// state with that code must exist for the definition.
        /// </summary>
        public static void zmienStan(Zadanie zad, string stan)
        {
            System.Diagnostics.Trace.WriteLine("Zmiana stanu zadania:" + zad + " na : " + stan, "Zmień stan");
            ZadaniaModule module = ZadaniaModule.GetInstance(zad.Session);

            View view = module.StanyZadania.CreateView();

            view.Condition &= new FieldCondition.Equal("Definicja", zad.Definicja);
            view.Condition &= new FieldCondition.Equal("Kod", stan);
            view.LoadingRowsCount = 1;

            StanZadania targetStan = (StanZadania)view.GetFirst();
            // When the target state is active, "PozwolCofnac" is set to true in a separate commit
            // before the state change takes place.
            if (targetStan.Aktywny)
            {
                using (ITransaction t = zad.Session.Logout(true))
                {
                    zad.Features["PozwolCofnac"] = true;
                    System.Diagnostics.Trace.WriteLine("PozwolCofnac= true:", "Zmień stan");
                    t.CommitUI();
                }
            }
            // CzasDo is captured before the state is assigned and written back afterwards.
            // Whatever the state change does to it is therefore undone.
            using (ITransaction t = zad.Session.Logout(true))
            {
                TimeSec prevCzasDo = zad.CzasDo;
                zad.StanZadania = targetStan;
                System.Diagnostics.Trace.WriteLine("Nowy Stan:" + zad.StanZadania, "Zmień stan");
                zad.CzasDo = prevCzasDo;
                t.CommitUI();
            }
            // When the target state is inactive, "PozwolCofnac" is cleared only after the state
            // change has been committed.
            if (!targetStan.Aktywny)
            {
                using (ITransaction t = zad.Session.Logout(true))
                {
                    zad.Features["PozwolCofnac"] = false;
                    System.Diagnostics.Trace.WriteLine("PozwolCofnac= true:", "Zmień stan");
                    t.CommitUI();
                }
            }
        }

        /// <summary>
        /// Rozlicza pracę na podstawie zadań KP i PREMIA
        /// </summary>
        public static void RozliczPrace(DokumentHandlowy Dokument, RozliczPraceParams Parametry =null)
        {
            // All reads and writes use the document's session; the two task definitions are looked
            // up by symbol.
            ZadaniaModule zm = ZadaniaModule.GetInstance(Dokument.Session);
            DefZadania kp = zm.DefZadan.WgSymbolu["KP"];
            DefZadania premia = zm.DefZadan.WgSymbolu["PREMIA"];

            PozycjaBudzProj pozycjaBudz = (PozycjaBudzProj)Dokument.Features["DokPozycjaBudżetu"];
            YearMonth miesiac = (YearMonth)Dokument.Features["MiesiacRozliczenia"];

            System.Diagnostics.Trace.WriteLine("RozliczPrace pozycjaBudz" + pozycjaBudz + " miesiac :" + miesiac, "rozliczenie pracy");

            // Maps an employee ID to that employee's SumRozPrac, so each employee gets one set of
            // totals however many tasks they have.
            Hashtable GodzinyPracownikow = new Hashtable();
            int normaMiesieczna = 0;
            if (Parametry != null)
            {
                normaMiesieczna = 0;
            }
            // The norm always comes from configuration at the first day of the document's month.
            // It divides the daily rate, so a norm of 0 makes the "dzienne" branches throw a
            // DivideByZeroException.
            if (normaMiesieczna == 0)
            {
                BusinessModule bm = BusinessModule.GetInstance(Dokument.Session);
                normaMiesieczna = (int)bm.CfgNodes.Root.Features["NormaMiesieczna", miesiac.FirstDay];
            }
            // Selects tasks whose DataOd falls in the month, that are active and that belong to
            // the document's budget position.
            RowCondition condition = (new FieldCondition.Contain("DataOd", miesiac) & new FieldCondition.Equal("Aktywny", true) & new FieldCondition.Equal("Features.ZadFazaBudżetu", pozycjaBudz));
            View viewKP = zm.Zadania.WgDefinicja[kp][condition].CreateView();
            viewKP.Condition = new FieldCondition.Equal("Definicja", kp) & condition;

            List<Zadanie> processedZad = new List<Zadanie>();

            // Each row is checked again in code for activity, definition symbol and budget
            // position ID before it is counted.
            foreach (Zadanie zad in viewKP)
            {
                System.Diagnostics.Trace.WriteLine("Analizuje kp", "rozliczenie pracy");
                if (zad.Aktywny && zad.Definicja.Symbol == "KP")
                {
                    if (((PozycjaBudzProj)(zad.Features["ZadFazaBudżetu"])).ID == pozycjaBudz.ID)
                    {
                        Soneta.Kadry.Pracownik pracownik = (Soneta.Kadry.Pracownik)zad.Features["Pracownik"]; ;
                        if (!GodzinyPracownikow.ContainsKey(pracownik.ID))
                        {
                            GodzinyPracownikow.Add(pracownik.ID, new SumRozPrac(pracownik));
                        }
                        ((SumRozPrac)GodzinyPracownikow[pracownik.ID]).dodajKP(zad);
                        // Only KP tasks are collected here; they are linked to the document and
                        // moved to "Rozliczona" after the positions are committed.
                        if (!processedZad.Contains(zad))
                        {
                            processedZad.Add(zad);
                        }
                    }
                }
            }
            // Bonus tasks must also be in the state named "Zaakceptowany". They are tracked
            // through premIds, not processedZad.
            View viewPremia = zm.Zadania.WgDefinicja[premia][condition].CreateView();
            viewPremia.Condition = new FieldCondition.Equal("Definicja", premia) & condition & new FieldCondition.Equal("StanZadania.Nazwa", "Zaakceptowany");
            foreach (Zadanie pr in viewPremia)
            {
                if (pr.Aktywny && pr.Definicja.Symbol == "PREMIA")
                {
                    if (((PozycjaBudzProj)(pr.Features["ZadFazaBudżetu"])).ID == pozycjaBudz.ID)
                    {
                        Soneta.Kadry.Pracownik pracownik = (Soneta.Kadry.Pracownik)pr.Features["Pracownik"]; ;
                        if (!GodzinyPracownikow.ContainsKey(pracownik.ID))
                        {
                            GodzinyPracownikow.Add(pracownik.ID, new SumRozPrac(pracownik));
                        }
                        ((SumRozPrac)GodzinyPracownikow[pracownik.ID]).dodajPremie(pr);
                    }
                }
            }

            // All positions for all employees are added in one transaction. An exception in the
            // loop leaves the using block before CommitUI runs.
            using (ITransaction t = Dokument.Session.Logout(true))
            {
                foreach (SumRozPrac sum in GodzinyPracownikow.Values)
                {
                    // Holds the last position created for this employee. The check further down
                    // uses it to attach the KP task IDs when the employee had no work hours.
                    PozycjaDokHandlowego posKP = null;
                    if (sum.Godziny > 0m)
                    {
                        // One position per rate bucket. Under "godzinowe" the base bucket uses
                        // item "PR.PRACA.GODZ" and overtime buckets append their Dodatkowe value,
                        // giving "PR.PRACA.GODZ.50" or "PR.PRACA.GODZ.100".
                        foreach (StawkaRozGodzin stawka in sum.GodzinyStawka.Values)
                        {

                            if ((string)sum.Prac.Features["Rozliczenie"] == "godzinowe")
                            {
                                if (stawka.Dodatkowe == 0)
                                {
                                    posKP = DodajPozycje(Dokument, sum.Prac, (double)stawka.ilGodzin, "PR.PRACA.GODZ", stawka.stawka);
                                }
                                else
                                {
                                    posKP = DodajPozycje(Dokument, sum.Prac, (double)stawka.ilGodzin, "PR.PRACA.GODZ." + stawka.Dodatkowe.ToString(), stawka.stawka);
                                }
                            }
                            else if ((string)sum.Prac.Features["Rozliczenie"] == "dzienne")
                            {
                                decimal cenaWalue;
                                decimal stawkaDzien = (decimal)sum.Prac.Features["Stawka"];
                                decimal stawkaGodz = stawkaDzien / (normaMiesieczna * 8); // 8 to ilosc godzin w pracy w jednym dniu
                                cenaWalue = stawkaGodz * stawka.ilGodzin * (stawka.stawka + Percent.Hundred);
                                System.Diagnostics.Trace.WriteLine("stawkaPrac =" + stawkaDzien + " stawkaGodzina : "
                                 +stawkaGodz+ " wartość :"+ cenaWalue + " normaMiesieczna "+ normaMiesieczna+
                                "  rStawka.ilGodzin : "+ stawka.ilGodzin 
                                +"  rStawka.stawka : "+stawka.stawka ,
                                "RozliczPrace");
                                // The quantity is the number of distinct dates in the bucket,
                                // while the computed value is passed explicitly as the position
                                // value.
                                double stu = stawka.ListaDni.Count;
                                posKP = DodajPozycje(Dokument, sum.Prac, stu, "PR.PRACA.DZIEN", stawka.stawka, cenaWalue);
                            }
                            else
                            {
                                // Any other "Rozliczenie" value, including none, aborts the whole
                                // settlement.
                                throw new Exception("Pracownik " + sum.Prac + " nie ma ustawionego sposobu rozliczania");
                            }
                            // Stores the KP task IDs of this bucket. A task with overtime appears
                            // in several buckets, so its ID lands on several positions.
                            posKP.Features["PracaIds"] = stawka.zadIds.ToArray();
                        }
                    }
                    // Travel is one position per employee with a 100% coefficient and no value, so
                    // its price comes from DodajPozycje.
                    if (sum.GodzinyDojazd > 0m)
                    {
                        bool wgStawkiPracownika = Parametry != null && Parametry.RozliczDojazdWgStawki == true;
                        posKP = DodajPozycje(Dokument, sum.Prac, (double)sum.GodzinyDojazd, "PR.DOJAZD", Percent.Hundred, 0m,wgStawkiPracownika);
                        posKP.Features["PracaIds"] = sum.zadIdsDojazd.ToArray();
                    }
                    // Training uses the same hourly derivation as daily work but without a
                    // coefficient. Example: 50 per hour × 6 training hours = 300. The quantity
                    // counts the distinct dates of all the employee's KP tasks, not only the
                    // training days.
                    if (sum.GodzinySzkolenia > 0m)
                    {
                        if ((string)sum.Prac.Features["Rozliczenie"] == "godzinowe")
                        {
                            posKP = DodajPozycje(Dokument, sum.Prac, (double)sum.GodzinySzkolenia, "PR.SZKOLENIE.GODZ", Percent.Zero);
                        }
                        else if ((string)sum.Prac.Features["Rozliczenie"] == "dzienne")
                        {
                            decimal stawkaDzien = (decimal)sum.Prac.Features["Stawka"];
                            decimal stawkaGodz = stawkaDzien / (normaMiesieczna * 8); // 8 to ilosc godzin w pracy w jednym dniu
                            decimal cenaWalue;
                            cenaWalue = stawkaGodz * sum.GodzinySzkolenia;
                            double stu = sum.ListaDni.Count;
                            posKP = DodajPozycje(Dokument, sum.Prac, stu, "PR.SZKOLENIE", Percent.Zero, cenaWalue);
                        }
                    }
                    // Vacation and sick-leave quantities count one unit per KP task of that type.
                    if (sum.DniUrlop > 0m)
                    {
                        posKP = DodajPozycje(Dokument, sum.Prac, (double)sum.DniUrlop, "PR.URLOP", Percent.Zero);
                    }
                    if (sum.DniChorobowe > 0m)
                    {
                        posKP = DodajPozycje(Dokument, sum.Prac, (double)sum.DniChorobowe, "PR.CHOROBOWE", Percent.Zero);
                    }
                    // With no work hours, the last position created (sick leave, then vacation,
                    // training or travel, in that order of preference) receives every KP task ID
                    // of the employee. This replaces the travel-only list when travel was last.
                    if (posKP != null && sum.Godziny == 0)
                    {
                        posKP.Features["PracaIds"] = sum.zadIds.ToArray();
                    }
                    // The four allowance positions carry the summed feature values as quantity and
                    // are not kept in posKP.
                    if (sum.dodK > 0m)
                    {
                        DodajPozycje(Dokument, sum.Prac, (double)sum.dodK, "PR.DOD.K", Percent.Zero);
                    }
                    if (sum.dodKO > 0m)
                    {
                        DodajPozycje(Dokument, sum.Prac, (double)sum.dodKO, "PR.DOD.KO", Percent.Zero);
                    }
                    if (sum.dodB > 0m)
                    {
                        DodajPozycje(Dokument, sum.Prac, (double)sum.dodB, "PR.DOD.B", Percent.Zero);
                    }
                    if (sum.dodD > 0m)
                    {
                        DodajPozycje(Dokument, sum.Prac, (double)sum.dodD, "PR.DOD.D", Percent.Zero);
                    }
                    // The quantity is the number of accepted bonus tasks and the value is the sum
                    // of their "KwotaPremii". Example: 300 + 200 gives quantity 2 and value 500.
                    if (sum.Premia > 0m)
                    {
                        DodajPozycje(Dokument, sum.Prac, sum.PremiaIl, "PR.PREMIA", Percent.Zero, sum.Premia).Features["PremiaIds"] = sum.premIds.ToArray();
                    }
                }
                t.CommitUI();
            }
            // Runs after the positions are committed. Each link and state change opens its own
            // transaction.
            foreach (Zadanie zad in processedZad)
            {
                DodajDokumentDoZadania(zad, Dokument);
                zmienStan(zad, "Rozliczona");
            }
            // Bonus tasks are looked up again by parsing the stored string IDs back to int, then
            // moved to "Rozliczony".
            foreach (SumRozPrac sum in GodzinyPracownikow.Values)
                if (sum.Premia > 0m)
                    foreach (string id in sum.premIds)
                        zmienStan(zm.Zadania[int.Parse(id)], "Rozliczony");
        }

        /// <summary>
        /// Accumulates work hours that share one rate coefficient. It keeps the distinct dates and
        /// every contributing task ID, and Dodatkowe marks the overtime suffix for the item code.
        /// </summary>
        private class StawkaRozGodzin
        {
            public Percent stawka;
            public decimal ilGodzin;
            public decimal ilDni;
            public decimal IleDniInfo = 0m;
            public List<Date> ListaDni = new List<Date>();
            public List<string> zadIds = new List<string>();
            public int Dodatkowe = 0;

            public StawkaRozGodzin(Percent _stawka)
            {
                stawka = _stawka;
            }
            /// <summary>
            /// Totals add up, a date is stored once, task IDs are appended even when repeated, and
            /// Dodatkowe takes the value from the latest call.
            /// </summary>
            public void Add(decimal _ilGodzin, decimal _dni, Date _data, string ZadId,  decimal ilDniInfo,  int dodatkowe )
            {
                ilGodzin += _ilGodzin;
                ilDni += _dni;
                if (!ListaDni.Contains(_data))
                {
                    ListaDni.Add(_data);
                }
                zadIds.Add(ZadId);
                IleDniInfo += ilDniInfo;   
                Dodatkowe = dodatkowe;
            }
        }

        /// <summary>
        /// Per-employee totals filled by dodajKP and dodajPremie, then read by RozliczPrace to
        /// decide which positions to create.
        /// </summary>
        private class SumRozPrac
        {
            public Soneta.Kadry.Pracownik Prac;
            public Decimal Godziny;
            public Decimal Dni;
            public Decimal GodzinySzkolenia;
            public Decimal GodzinyDojazd;
            public Decimal DniUrlop;
            public Decimal DniChorobowe;

            public Decimal dodKO;
            public Decimal dodK;
            public Decimal dodB;
            public Decimal dodD;

            public Decimal Premia;
            public Int32 PremiaIl;

            public List<string> zadIds = new List<string>();
            public List<string> zadIdsDojazd = new List<string>();

            public List<string> premIds = new List<string>();
            public List<Date> ListaDni = new List<Date>();
            public Decimal IleDniInfo = 0m;

            public SumRozPrac(Soneta.Kadry.Pracownik p)
            {
                Prac = p;
            }

            /// <summary>
            /// Keyed by the coefficient's ToString(), so two coefficients that print the same share
            /// one bucket.
            /// </summary>
            public Hashtable GodzinyStawka = new System.Collections.Hashtable();

            /// <summary>
            /// Adds one KP task according to "ZadTypDnia". Only "praca" feeds the rate buckets; the
            /// other types go to their own totals.
            /// </summary>
            public void dodajKP(Zadanie kp)
            {
                string typDnia = (string)kp.Features["ZadTypDnia"];
                Decimal IleGodzin = 0m;
                Decimal IleDniPracy = 0m;
                if (typDnia == "praca")
                {
                    Time godz = (Time)kp.Features["ZadIleGodzin"];
                    IleGodzin = (decimal)godz.TotalHours;
                    this.Godziny += IleGodzin;
                }
                if (typDnia == "dojazd")
                {
                    Time godz = (Time)kp.Features["ZadIleGodzin"];
                    this.GodzinyDojazd += (decimal)godz.TotalHours;
                    zadIdsDojazd.Add(kp.ID.ToString());
                }
                if (typDnia == "praca")
                {
                    this.Dni += (decimal)kp.Features["IleDni"];
                    IleDniPracy = (decimal)kp.Features["IleDni"];
                }
                if (typDnia == "szkolenia")
                {
                    Time szkolenie = (Time)kp.Features["ZadIleGodzin"];
                    this.GodzinySzkolenia += (decimal)szkolenie.TotalHours;
                }
                if (typDnia == "chorobowe")
                {
                    this.DniChorobowe += 1m;
                }
                if (typDnia == "urlop")
                {
                    this.DniUrlop += 1m;
                }

                // Dates are collected for every day type, so this list spans work, travel,
                // training and leave days alike.
                if (!ListaDni.Contains(kp.DataOd))
                {
                    ListaDni.Add(kp.DataOd);
                }

                // All four allowance features are read and cast to decimal for every task,
                // whatever its day type.
                this.dodK += (decimal)kp.Features["ZadDodK"];  //KO 100% K 70% B 50% D 30%
                this.dodKO += (decimal)kp.Features["ZadDodKO"];
                this.dodB += (decimal)kp.Features["ZadDodB"];
                this.dodD += (decimal)kp.Features["ZadDodD"];
                zadIds.Add(kp.ID.ToString());

                // chorobowe i urlopy to odrazu dni pracuy, dniowki maja ustawione czas 5h i to wlasnie powoduje zle obliczenia, sposobem na pozbycie sie kłopotu bedzie calkowite pominiecie przypadków dla chorobowych i urlopów
                decimal ileDniInfoTymProjektzie = 0m;
                // Sick leave and vacation count as a full day. Other types count half a day at 4
                // hours or less and a full day above that; 4 h → 0.5 and 8 h → 1.
                if (typDnia == "chorobowe" || typDnia == "urlop")
                {
                    ileDniInfoTymProjektzie = 1m;
                }
                else
                {
                    if (((Time)kp.Features["ZadIleGodzin"]).TotalHours <= 4)
                    {
                        ileDniInfoTymProjektzie = 0.5m;
                    }
                    else
                    {
                        ileDniInfoTymProjektzie = 1m;
                    }
                }
                IleDniInfo += ileDniInfoTymProjektzie;



                // Work hours are split into a base share under "KpWspolczynnik" and overtime
                // shares at 50% and 100%. Example: 10 h with 2 h at 50 and 1 h at 100 → base 7 h,
                // 50% bucket 2 h, 100% bucket 1 h. Each bucket receives the task's days and date.
                if (IleGodzin != 0m)
                {
                    Percent stawka = (Percent)kp.Features["KpWspolczynnik"];
                    string key = stawka.ToString();
                    Decimal ZadIleGodzin50 = (decimal)kp.Features["ZadIleGodzin50"];
                    Decimal ZadIleGodzin100 = (decimal)kp.Features["ZadIleGodzin100"];
                    Decimal ZadIleGodzin0 = IleGodzin - ZadIleGodzin100 - ZadIleGodzin50;
                    if (!this.GodzinyStawka.Contains(key))
                    {
                        this.GodzinyStawka.Add(key, new StawkaRozGodzin(stawka));
                    }
                    ((StawkaRozGodzin)this.GodzinyStawka[key]).Add(ZadIleGodzin0, IleDniPracy, kp.DataOd, kp.ID.ToString(), ileDniInfoTymProjektzie, 0);
                            
                    // Overtime buckets get 0 for the day-info count, so each task's day fraction
                    // is counted only in its base bucket.
                    if (ZadIleGodzin50 != 0m)
                    {
                        Percent percIleGodzin50 = new Percent(0.5m);
                        key = percIleGodzin50.ToString();
                        if (!this.GodzinyStawka.Contains(key))
                        {
                            this.GodzinyStawka.Add(key, new StawkaRozGodzin(percIleGodzin50));
                        }
                        ((StawkaRozGodzin)this.GodzinyStawka[key]).Add(ZadIleGodzin50, IleDniPracy, kp.DataOd, kp.ID.ToString(), 0m, 50);
                    }
                    if (ZadIleGodzin100 != 0m)
                    {
                        Percent percIleGodzin100 = new Percent(1m);
                        key = percIleGodzin100.ToString();
                        if (!this.GodzinyStawka.Contains(key))
                        {
                            this.GodzinyStawka.Add(key, new StawkaRozGodzin(percIleGodzin100));
                        }
                        ((StawkaRozGodzin)this.GodzinyStawka[key]).Add(ZadIleGodzin100, IleDniPracy, kp.DataOd, kp.ID.ToString(), 0m, 100);
                    }
                }         

            }

            /// <summary>
            /// Sums the bonus amount, counts the task and keeps its ID for the later state change.
            /// </summary>
            public void dodajPremie(Zadanie premia)
            {
                this.Premia += (decimal)premia.Features["KwotaPremii"];
                this.PremiaIl += 1;
                premIds.Add(premia.ID.ToString());
            }

        }


        /// <summary>
        /// Adds one position for an employee: item by code, quantity, coefficient and employee
        /// features. A nonzero wartosc sets the value directly. Otherwise, with wgStawkiGodz, a
        /// non-"dzienne" employee's nonzero "Stawka" becomes the unit price.
        /// </summary>
        static PozycjaDokHandlowego DodajPozycje(DokumentHandlowy Dokument, Soneta.Kadry.Pracownik p, double ile, String TwrKod, Percent wspocznnnik, decimal wartosc = 0m, bool wgStawkiGodz = false)
        {

            System.Diagnostics.Trace.WriteLine("DodajPozycje " + TwrKod + " pracownik :" + p
                  + "ile " + ile  + " wartość " + wartosc, "rozliczenie pracy");

            HandelModule hm = HandelModule.GetInstance(Dokument.Session);
            Soneta.Towary.TowaryModule tm = Soneta.Towary.TowaryModule.GetInstance(Dokument.Session);
            Soneta.Ksiega.KsiegaModule km = Soneta.Ksiega.KsiegaModule.GetInstance(Dokument.Session);

            PozycjaBudzProj pozBudzet = (PozycjaBudzProj)Dokument.Features["DokPozycjaBudżetu"];

            PozycjaDokHandlowego pos = new PozycjaDokHandlowego(Dokument);
            hm.PozycjeDokHan.AddRow(pos);
            pos.Towar = tm.Towary.WgKodu[TwrKod];
            pos.Ilosc = new Soneta.Towary.Quantity(ile);
            pos.Features["PracaWspStawki"] = wspocznnnik;
            pos.Features["PozPracownik"] = p;
            if (wartosc != 0m)
            {
                pos.WartoscCy = (Currency)wartosc;
            }
            else if (wgStawkiGodz)
            {
                if ((string)p.Features["Rozliczenie"] != "dzienne")
                {
                    Decimal cena;
                    cena = (Decimal)p.Features["Stawka"];
                    if (cena != 0m)
                    {
                        pos.Cena = (DoubleCy)cena;
                    }
                }              
            }

            // Travel costs are booked to the budget's "FazaKosztyDojazdu" position instead of the
            // document's position.
            PozycjaBudzProj pozProj = pozBudzet;
            if (TwrKod == "PR.DOJAZD")
            {
                pozProj = (PozycjaBudzProj)pozBudzet.BudzetProjektu.Features["FazaKosztyDojazdu"];
            }
            // An analytic description is added only when a budget position is available and the
            // position has a nonzero net value. It books the full net amount with the item code as
            // dimension.
            if (pozProj != null && pos.NettoCy != (Currency)0m)
            {
                Soneta.Ksiega.ElemOpisuAnalitycznego opis = new Soneta.Ksiega.ElementOpisuZrodla(pos);
                km.OpisAnalityczny.AddRow(opis);
                opis.IBudzetProjektu = pozProj.BudzetProjektu;
                opis.PozycjaBudzProj = pozProj;
                opis.Kwota = pos.NettoCy;
                opis.Symbol = "PRACA";
                opis.Wymiar = TwrKod;
            }

            return pos;

        }

        /// <summary>
        /// Finds a project whose Seria equals the code and whose year matches the date, and returns
        /// the next budget position from its basic budget. Any exception, or no match, yields null.
        /// </summary>
        public static PozycjaBudzProj getOgolnaPozycje(string KodBudzetu, Session ses, Date data)
        {
            
            ZadaniaModule zm = ZadaniaModule.GetInstance(ses);
            try
            {
                RowCondition forProject = new FieldCondition.Equal("Seria", KodBudzetu) & new FieldCondition.Equal("Data.Year", data.Year);
                foreach (Projekt proj in zm.Projekty.NumerWgNumeruDokumentu[forProject])
                {
                    if (proj.Seria == KodBudzetu && proj.Data.Year == data.Year)
                    {
                        return proj.BudzetPodstawowy.PozycjeBudzProj.GetNext();
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

}
