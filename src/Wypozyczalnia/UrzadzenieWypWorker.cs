/*
 * Adds toolbar and menu actions and computed views to the Urzadzenie row type. The assembly
 * attribute registers the worker for that type, and the Context attribute marks the row it acts
 * on. The actions create Zadanie rows with definition symbols WYP, PU or LU and link each one to
 * the device through WypZadExtender. The properties filter this device's UrzadzeniaUzyte rows by
 * those symbols and sum their Ilosc features. Those sums yield the units currently out and a stock
 * level rebuilt from closed PU and LU tasks, which PrzeliczStanUrzadzenia writes back into the
 * device's own Ilosc feature.
 */
using System;
using Soneta.Business;
using Soneta.Types;
using Soneta.Zadania;

[assembly: Worker(typeof(talsaDex.Wypozyczalnia.UrzadzenieWypWorker), typeof(Urzadzenie))]
namespace talsaDex.Wypozyczalnia
{
    public class UrzadzenieWypWorker
    {
        /// <summary>
        /// Every member reads this property, so it must be set first; the static helpers create a
        /// worker and assign it by hand.
        /// </summary>
        [Context]
        public Urzadzenie Urzadzenie { get; set; }

        [Action("Wypożycz", ActionIcon.Create, Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public Zadanie Wypozycz()
        {

            ZadaniaModule zad = ZadaniaModule.GetInstance(Urzadzenie.Session);
            Zadanie wyp = new Zadanie();
            // All edits run inside the transaction opened by Logout(true) and are committed with
            // CommitUI before the new task is returned.
            using (ITransaction tran = Urzadzenie.Session.Logout(true))
            {
                wyp.Definicja = zad.DefZadan.WgSymbolu["WYP"];
                zad.Zadania.AddRow(wyp);
                // The extender ties the new task to this device and books one unit per invocation.
                WypZadExtender wz = new WypZadExtender();               
                wz.Wyp = wyp;
                wz.Urzadzenie = Urzadzenie;
                wz.Ilosc = 1;

                tran.CommitUI();
            }
            return wyp;
        }

        /// <summary>
        /// Shows the Wypożycz action only while units remain; e.g. Ilosc 3 with two active WYP rows
        /// of Ilosc 1 gives 1 &gt; 0, so it is visible.
        /// </summary>
        public static bool IsVisibleWypozycz(Soneta.Zadania.Urzadzenie urz)
        {
            UrzadzenieWypWorker uWyp = new UrzadzenieWypWorker();
            uWyp.Urzadzenie = urz;
            return (uWyp.IloscDostepna > 0);
        }
        public View AktualneWypozyczenia
        { 
            get
            {
                return this.WypozyczeniaFN();
            }
        
        }

        public View WszystkieWypozyczenia 
        {
            get
            {
                return this.WypozyczeniaFN(false);
            }
           
        
        }

        /// <summary>
        /// AktualneWypozyczenia uses the default true and WszystkieWypozyczenia passes false; a new
        /// view is built on every call.
        /// </summary>
        public View WypozyczeniaFN(bool aktualne = true)
        {
            ZadaniaModule zad = ZadaniaModule.GetInstance(Urzadzenie.Session);
            // Starts from an empty condition so the symbol filter and the optional active-state
            // filter can be combined with &.
            RowCondition whereCon = RowCondition.Empty & new FieldCondition.Equal("Zadanie.Definicja.Symbol", "WYP");
            if (aktualne) whereCon &= new FieldCondition.Equal("StanZadania.Aktywny", true);
            // WgUrzadzenie[Urzadzenie] limits the rows to this device before the extra condition
            // applies.
            return zad.UrzadzeniaUzyte.WgUrzadzenie[Urzadzenie][whereCon].CreateView();
        }


        public View Likwidacje
        {
            get
            {
                ZadaniaModule zad = ZadaniaModule.GetInstance(Urzadzenie.Session);
                RowCondition whereCon = RowCondition.Empty & new FieldCondition.Equal("Zadanie.Definicja.Symbol", "LU");
                return zad.UrzadzeniaUzyte.WgUrzadzenie[Urzadzenie][whereCon].CreateView();
            }
        }





        /// <summary>
        /// Yields the first active WYP row, or null when there is none; each access to
        /// AktualneWypozyczenia builds the view anew.
        /// </summary>
        public UrzadzenieUzyte AktualneWypUU 
        {
            get 
            {
                if (AktualneWypozyczenia.Count != 0) return (UrzadzenieUzyte)AktualneWypozyczenia.GetFirst();
                else return null;
            
            }
        
        }

        public int IloscWypozyczona
        {
            get
            {
                int ilosc = 0;
                // Adds up the Ilosc feature of every active WYP row for this device, so this is
                // the count of units currently out.
                foreach (UrzadzenieUzyte urzuzy in this.AktualneWypozyczenia)
                {
                    ilosc += (int)urzuzy.Features["Ilosc"];
                }
                return ilosc;
            }
        }
        public int IloscDostepna
        {
            get
            {
                // The device's own Ilosc feature minus the units out; e.g. 5 − 2 = 3. Nothing here
                // stops the result from going negative.
                return (int)Urzadzenie.Features["Ilosc"] - IloscWypozyczona;
            }
        }
        public Zadanie AktualneWypozyczenie
        {
            get
            {
                // Same first row as AktualneWypUU, but returns its parent task.
                if (AktualneWypozyczenia.Count != 0) return (Zadanie)((UrzadzenieUzyte)AktualneWypozyczenia.GetFirst()).Zadanie;
                else return null;
                
            }
        }



        public View Przyjecia
        {
            get
            {
                ZadaniaModule zad = ZadaniaModule.GetInstance(Urzadzenie.Session);
                RowCondition whereCon = RowCondition.Empty & new FieldCondition.Equal("Zadanie.Definicja.Symbol", "PU");
                return zad.UrzadzeniaUzyte.WgUrzadzenie[Urzadzenie][whereCon].CreateView();
            }
        }

        /// <summary>
        /// Only LU rows whose task reports Aktywny false are counted, so open LU tasks do not yet
        /// reduce the stock.
        /// </summary>
        public int IloscLiwidacje
        {
            get
            {
                int ilosc = 0;
                foreach (UrzadzenieUzyte urzuzy in this.Likwidacje)
                {
                    if (!urzuzy.Zadanie.Aktywny)
                        ilosc += (int)urzuzy.Features["Ilosc"];
                }
                return ilosc;
            }
        }

        /// <summary>
        /// Uses the same rule as IloscLiwidacje: only PU rows whose task is no longer active add to
        /// the total.
        /// </summary>
        public int IloscPrzyjecia
        {
            get
            {
                int ilosc = 0;
                foreach (UrzadzenieUzyte urzuzy in this.Przyjecia)
                {
                    if (!urzuzy.Zadanie.Aktywny)
                        ilosc += (int)urzuzy.Features["Ilosc"];
                }
                return ilosc;
            }
        }
        public int StanUrzadzenHist
        {
            get
            {
                // Stock rebuilt from history; e.g. closed PU totalling 10 and closed LU totalling
                // 3 give 7.
                return IloscPrzyjecia - IloscLiwidacje;
            }
            
        }

        [Action("Przelicz Stan", ActionIcon.Create, Mode = ActionMode.SingleSession, Target = ActionTarget.Menu)]
        public void PrzeliczStanUrzadzenia()
        {
            using (ITransaction tran = Urzadzenie.Session.Logout(true))
            {
                // Overwrites the stored Ilosc with the history-based figure, so IloscDostepna
                // afterwards reflects closed PU and LU tasks.
                Urzadzenie.Features["Ilosc"] = StanUrzadzenHist;
                tran.CommitUI();
            }
        
        }

        /// <summary>
        /// Recalculates and saves for a device outside the UI; the returned value is recomputed
        /// after the commit and does not read Ilosc.
        /// </summary>
        public static int PrzeliczStanUrzadzeniaFn(Urzadzenie urzadzenie)
        {
            UrzadzenieWypWorker uWyp = new UrzadzenieWypWorker();
            uWyp.Urzadzenie=urzadzenie;
            uWyp.PrzeliczStanUrzadzenia();
            return uWyp.StanUrzadzenHist;
        }

        [Action("Przyjęcie Urządzenia", Mode = ActionMode.SingleSession, Target = ActionTarget.Menu)]
        public Zadanie PrzyjecieUrzadzenia()
        {

            ZadaniaModule zad = ZadaniaModule.GetInstance(Urzadzenie.Session);
            Zadanie wyp = new Zadanie();
            using (ITransaction tran = Urzadzenie.Session.Logout(true))
            {
                // Same steps as Wypozycz, but the PU definition puts the row into the Przyjecia
                // view and, once the task is inactive, into IloscPrzyjecia.
                wyp.Definicja = zad.DefZadan.WgSymbolu["PU"];
                zad.Zadania.AddRow(wyp);
                WypZadExtender wz = new WypZadExtender();
                wz.Wyp = wyp;
                wz.Urzadzenie = Urzadzenie;
                wz.Ilosc = 1;

                tran.CommitUI();
            }
            return wyp;
        }

        [Action("Zbycie,Likiwidacja Urządzenia", Mode = ActionMode.SingleSession, Target = ActionTarget.Menu)]
        public Zadanie LikwidacjaUrzadzenia()
        {

            ZadaniaModule zad = ZadaniaModule.GetInstance(Urzadzenie.Session);
            Zadanie wyp = new Zadanie();
            using (ITransaction tran = Urzadzenie.Session.Logout(true))
            {
                // An LU task reduces StanUrzadzenHist only after it becomes inactive.
                wyp.Definicja = zad.DefZadan.WgSymbolu["LU"];
                zad.Zadania.AddRow(wyp);
                WypZadExtender wz = new WypZadExtender();
                wz.Wyp = wyp;
                wz.Urzadzenie = Urzadzenie;
                wz.Ilosc = 1;

                tran.CommitUI();
            }
            return wyp;
        }


        [Action("Narzędzia/Utwórz BO Stanu Urządzenia", Mode = ActionMode.SingleSession, Target = ActionTarget.Menu)]
        public Zadanie UtworzBO()
        {

            ZadaniaModule zad = ZadaniaModule.GetInstance(Urzadzenie.Session);
            Zadanie wyp = new Zadanie();
            using (ITransaction tran = Urzadzenie.Session.Logout(true))
            {
                // Opens a PU task named BO that carries the device's current Ilosc as its
                // quantity.
                wyp.Definicja = zad.DefZadan.WgSymbolu["PU"];
                zad.Zadania.AddRow(wyp);
                WypZadExtender wz = new WypZadExtender();
                wz.Wyp = wyp;
                wyp.Nazwa = "BO";
                wz.Urzadzenie = Urzadzenie;
                wz.Ilosc =(int)Urzadzenie.Features["Ilosc"];
                // Sets the task to an inactive state so it counts in IloscPrzyjecia straight away.
                // When several states are inactive, the last one in Stany order wins; when none
                // is, the state is not changed here.
                foreach (StanZadania stan in wyp.Definicja.Stany)
                {
                    if(!stan.Aktywny)
                    {
                        wyp.StanZadania = stan;
                    }
                
                }

                tran.CommitUI();
            }
            return wyp;
        }
        [Action("Kopiuj Urządzenie", Mode = ActionMode.SingleSession, Target = ActionTarget.Menu)]
        public Urzadzenie KopiujUrzadzenie()
        {
            ZadaniaModule zad = ZadaniaModule.GetInstance(Urzadzenie.Session);
            // The copy takes RodzajUrzadzenia through the constructor and TypUrzadzenia before it
            // is added to Urzadzenia.
            Urzadzenie nowyUrz = new Urzadzenie(this.Urzadzenie.RodzajUrzadzenia);
            using (ITransaction tran = Urzadzenie.Session.Logout(true))
            {
                nowyUrz.TypUrzadzenia = this.Urzadzenie.TypUrzadzenia;
                zad.Urzadzenia.AddRow(nowyUrz);
                // The name and identifier get suffixes; e.g. Identyfikator "A1" becomes
                // "A1.KOPIA".
                nowyUrz.Nazwa = this.Urzadzenie.Nazwa + "(kopia)";
                nowyUrz.Identyfikator = this.Urzadzenie.Identyfikator+ ".KOPIA";
                // Only these string features and Serwisant are copied. Ilosc and the source's task
                // links are not carried over.
                nowyUrz.Features["UrzGrupa"]=(string)this.Urzadzenie.Features["UrzGrupa"];
                nowyUrz.Features["NrStary"] = (string)this.Urzadzenie.Features["NrStary"] + "Kopia";
                nowyUrz.Features["Rodzaj"] = (string)this.Urzadzenie.Features["Rodzaj"];
                nowyUrz.Features["Producent"] = (string)this.Urzadzenie.Features["Producent"];
                nowyUrz.Features["UrzMagazyn"] = (string)this.Urzadzenie.Features["UrzMagazyn"];
                nowyUrz.Serwisant = this.Urzadzenie.Serwisant;

                tran.CommitUI();
            }
            return nowyUrz;
        }
    }





}
