/*
 * Computes budget figures for a Projekt: realised and planned cost per category, sales, invoiced
 * sales, the overall result, warranty costs and totals for connection orders. PobierzRealizacje
 * and PobierzPlan produce the category figures. They scan the items of the project's basic budget
 * whose symbol contains a category text and add up amounts read from a PozycjaBudzProjInfoWorker
 * built for each item. Most figures first check the logged-in operator and return zero unless that
 * operator has the Szef feature or is the project's Prowadzacy. The connection figures use the
 * stricter pokazac check instead, and KosztyGwarancji makes no check. The assembly attribute
 * registers the class as a worker on Projekt.
 */
using System;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Soneta.Types;
using Soneta.Handel;
using Soneta.Business.App;

[assembly: Worker(typeof(talsaDex.BudzetAlvetixWorker), typeof(Projekt))]
namespace talsaDex
{
    class BudzetAlvetixWorker
    {
        /// <summary>
        /// This is filled through the [Context] attribute, and every getter below reads it, so it
        /// must be set before any figure is asked for.
        /// </summary>
        [Context]
        public Projekt Projekt
        {
            get;
            set;
        }

        /// <summary>
        /// Only WynikPlan and WynikRealizacja use this; they pass it to BudzetProjektuInfoWorker.
        /// </summary>
        [Context]
        public Context Cx
        {
            get;
            set;
        }
        /// <summary>
        /// Each cost category comes as a realised and planned pair that shares one symbol fragment.
        /// The match uses string.Contains, which is ordinal and case-sensitive, so "SPRZ." also
        /// matches a symbol such as "KOSZT SPRZ. 2" but not "sprz.".
        /// </summary>
        public Currency KosztRobocizna
        {
            get
            {
                return PobierzRealizacje("ROBOCIZNA", RodzajPozycjiBudzetu.Koszt);
            }
        }
        public Currency KosztPlanRobocizna
        {
            get
            {
                return PobierzPlan("ROBOCIZNA", RodzajPozycjiBudzetu.Koszt);
            }
        }

        public Currency KosztMaterial
        {
            get
            {
                return PobierzRealizacje("MATERIAŁ", RodzajPozycjiBudzetu.Koszt);
            }
        }
        public Currency KosztPlanMaterial
        {
            get
            {
                return PobierzPlan("MATERIAŁ", RodzajPozycjiBudzetu.Koszt);
            }
        }

        public Currency KosztPodwykonawca
        {
            get
            {
                return PobierzRealizacje("PODWYKONAWC", RodzajPozycjiBudzetu.Koszt);
            }
        }

        public Currency KosztPlanPodwykonawca
        {
            get
            {
                return PobierzPlan("PODWYKONAWC", RodzajPozycjiBudzetu.Koszt);
            }
        }
        public Currency KosztOgolne
        {
            get
            {
                return PobierzRealizacje("OGÓLNE", RodzajPozycjiBudzetu.Koszt);
            }
        }
        public Currency KosztPlanOgolne
        {
            get
            {
                return PobierzPlan("OGÓLNE", RodzajPozycjiBudzetu.Koszt);
            }
        }
        public Currency KosztSprzet
        {
            get
            {
                return PobierzRealizacje("SPRZ.", RodzajPozycjiBudzetu.Koszt);
            }
        }
        public Currency KosztPlanSprzet
        {
            get
            {
                return PobierzPlan("SPRZ.", RodzajPozycjiBudzetu.Koszt);
            }
        }
        /// <summary>
        /// An empty fragment is contained in every symbol, so this sums realised revenue over all
        /// leaf items of the basic budget, whatever their symbol.
        /// </summary>
        public Currency SprzedazOgolne
        {
            get
            {
                return PobierzRealizacje("", RodzajPozycjiBudzetu.Przychod);
            }
        }
        public Currency SprzedazPlan
        {
            get
            {
                return PobierzPlan("", RodzajPozycjiBudzetu.Przychod);
            }
        }
        /// <summary>
        /// Sums the net value of posted invoices reached from the project's realisation documents,
        /// plus the net value of each invoice's correcting documents. Correction nets are added as
        /// they are, so a negative correction lowers the total.
        /// </summary>
        public Currency SprzedazFakturowana
        {
            get
            {
                Operator op = Projekt.Session.Login.Operator;
                // This is the access rule shared with the other budget getters. A null Prowadzacy
                // gives a null ID, which never equals op.ID, so in that case only a Szef operator
                // sees a figure.
                if (!op.Features["Szef"] && Projekt.Prowadzacy?.ID != op.ID) return 0;

                Currency zwrot = Currency.Zero;
                try
                {
                    ProjektRealizacjaTalsaDexender ex = new ProjektRealizacjaTalsaDexender();
                    ex.Projekt = this.Projekt;
                    foreach (DokumentHandlowy dok in ex.RealizacjaDok)
                    {
                        System.Diagnostics.Trace.WriteLine("sprawdzam faktury dla " + dok, "AlvetixBudzetWorker");
                        // Takes the subordinate document linked by the invoice relation; a
                        // realisation document without one adds nothing.
                        DokumentHandlowy fakt = dok.Podrzędne[TypRelacjiHandlowej.Faktura];
                        // Invoices with Bufor set are left out, together with their corrections.
                        if (fakt != null && !fakt.Bufor)
                        {
                            zwrot += fakt.Suma.Netto;

                            foreach (DokumentHandlowy korekta in fakt.DokumentyKorygujące)
                            {
                                zwrot += korekta.Suma.Netto;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the loop but is only traced, and the partial sum gathered
                    // so far is returned.
                    System.Diagnostics.Trace.WriteLine("wystąpił wyjątek " + ex, "AlvetixBudzetWorker");
                }

                return zwrot;
            }

        }
        public Currency WynikPlan
        {
            get
            {
                Operator op = Projekt.Session.Login.Operator;
                if (!op.Features["Szef"] && Projekt.Prowadzacy?.ID != op.ID) return 0;

                // The planned result is planned revenue minus planned cost of the basic budget.
                // For example, 100 000 planned revenue and 80 000 planned cost give 20 000.
                BudzetProjektuInfoWorker info = new BudzetProjektuInfoWorker(Cx);
                info.BudzetProjektu = Projekt.BudzetPodstawowy;
                return info.PlanKwotaPrzychodNarast - info.PlanKwotaKosztNarast;
            }
        }
        public Currency WynikRealizacja
        {
            get
            {
                Operator op = Projekt.Session.Login.Operator;
                if (!op.Features["Szef"] && Projekt.Prowadzacy?.ID != op.ID) return 0;

                BudzetProjektuInfoWorker info = new BudzetProjektuInfoWorker(Cx);
                info.BudzetProjektu = Projekt.BudzetPodstawowy;
                return info.RealizacjaKwotaPrzychodNarast - info.RealizacjaKwotaKosztNarast;
            }
        }
        /// <summary>
        /// Sums the realised cost of budget items from any project whose budget symbol ends in ONG
        /// (the Like pattern %ONG) and whose projektGwarancja feature points at this project. No
        /// operator check is made here.
        /// </summary>
        public Currency KosztyGwarancji
        {
            get
            {
                Currency koszt = Currency.Zero;
                FieldCondition fc1 = new FieldCondition.Like(@"BudzetProjektu.Symbol", "%ONG");
                View wpisWarunek = Projekt.Module.PozycjeBudzProj.wgSymbol[fc1].CreateView();
                // The same condition selects the index key and is also added to the view's
                // condition, so only matching items are enumerated.
                wpisWarunek.Condition = wpisWarunek.Condition & fc1;

                foreach (PozycjaBudzProj pozproj in wpisWarunek)
                {
                    // Items with an empty projektGwarancja feature are skipped; projects are
                    // compared by ID.
                    if(pozproj.Features[@"projektGwarancja"] != null && ((Projekt)pozproj.Features[@"projektGwarancja"]).ID == Projekt.ID)
                    {
                        PozycjaBudzProjInfoWorker worker = new PozycjaBudzProjInfoWorker();
                        worker.PozycjaBudzProj = pozproj;
                        koszt += worker.RealizacjaKwotaKosztNarast;
                    }
                }
                return koszt;

            }
        }



        /// <summary>
        /// Sums realised cost or revenue over leaf items of the basic budget whose symbol contains
        /// the fragment. Items of kind Wartosc are excluded, and the result is zero when there is
        /// no basic budget.
        /// </summary>
        private Currency PobierzRealizacje(string symbol, RodzajPozycjiBudzetu rodzaj)
        {
            Operator op = Projekt.Session.Login.Operator;
            if (!op.Features["Szef"] && Projekt.Prowadzacy?.ID != op.ID) return 0;
            Currency zwrot = Currency.Zero;

            if (Projekt.BudzetPodstawowy != null)
            {

                foreach (PozycjaBudzProj pozproj in Projekt.BudzetPodstawowy.PozycjeBudzProj)
                {
                    if (pozproj.RodzajPozycjiBudzetu != RodzajPozycjiBudzetu.Wartosc && pozproj.Symbol.Contains(symbol))
                    {
                        // Items that have sub-items are skipped, so only leaf items are added.
                        if (pozproj.Podrzedne.Count > 0)
                        {
                            continue;
                        }
                        PozycjaBudzProjInfoWorker worker = new PozycjaBudzProjInfoWorker();
                        worker.PozycjaBudzProj = pozproj;
                        // The rodzaj argument decides which amount is read, not the item's own
                        // kind. A Koszt item that matches the symbol therefore still contributes
                        // its revenue amount when rodzaj is Przychod.
                        if (rodzaj == RodzajPozycjiBudzetu.Koszt)
                        {
                            zwrot += worker.RealizacjaKwotaKosztNarast;
                        }
                        else if (rodzaj == RodzajPozycjiBudzetu.Przychod)
                        {
                            zwrot += worker.RealizacjaKwotaPrzychodNarast;
                        }
                    }

                }
            }

            return zwrot;
        }
        /// <summary>
        /// Totals the planned amount of items whose symbol contains the given text, each item's own
        /// amount only, so a parent's plan does not count its children a second time.
        /// </summary>
        private Currency PobierzPlan(string symbol, RodzajPozycjiBudzetu rodzaj)
        {
            Operator op = Projekt.Session.Login.Operator;
            if (!op.Features["Szef"] && Projekt.Prowadzacy?.ID != op.ID) return 0;

            Currency zwrot = Currency.Zero;

            if (Projekt.BudzetPodstawowy != null)
            {
                foreach (PozycjaBudzProj pozproj in Projekt.BudzetPodstawowy.PozycjeBudzProj)
                {
                    // Unlike PobierzRealizacje, this takes only Koszt and Przychod items and does
                    // not skip items that have sub-items.
                    if ((pozproj.RodzajPozycjiBudzetu == RodzajPozycjiBudzetu.Koszt || pozproj.RodzajPozycjiBudzetu == RodzajPozycjiBudzetu.Przychod) && pozproj.Symbol.Contains(symbol))
                    {
                        PozycjaBudzProjInfoWorker worker = new PozycjaBudzProjInfoWorker();
                        worker.PozycjaBudzProj = pozproj;
                        if (rodzaj == RodzajPozycjiBudzetu.Koszt)
                        {
                            zwrot += worker.PlanKwotaKoszt;
                        }
                        else if (rodzaj == RodzajPozycjiBudzetu.Przychod)
                        {
                            zwrot += worker.PlanKwotaPrzychod;
                        }
                    }

                }
            }

            return zwrot;
        }

        #region koszty i przychody z przylaczy
        /// <summary>
        /// Totals the cost of the project's tasks whose definition symbol is PRZY, reading each one
        /// through ZleceniePrzylaczWorker.
        /// </summary>
        public Currency PrzylaczaKoszty
        {
            get
            {
                // The figure appears only for projects of definition P viewed by Szef operators;
                // otherwise it is zero.
                if (!pokazac()) return 0;

                Currency zwrot = 0.0m;
                foreach (Zadanie zadanie in Projekt.Zadania)
                {
                    if (zadanie.Definicja.Symbol == "PRZY")
                    {
                        ZleceniePrzylaczWorker zw = new ZleceniePrzylaczWorker();
                        zw.Zlecenie = zadanie;
                        zwrot += zw.Koszty;
                    }
                }
                return zwrot;
            }
        }
        public Currency PrzylaczaPrzychody
        {
            get
            {
                if (!pokazac()) return 0;

                Currency zwrot = 0.0m;
                foreach (Zadanie zadanie in Projekt.Zadania)
                {
                    if (zadanie.Definicja.Symbol == "PRZY")
                    {
                        ZleceniePrzylaczWorker zw = new ZleceniePrzylaczWorker();
                        zw.Zlecenie = zadanie;
                        zwrot += zw.Przychody;
                    }
                }
                // Adds the project's overall budget revenue (SprzedazOgolne) on top of the
                // connection-order revenue.
                zwrot += SprzedazOgolne;
                return zwrot;
            }
        }
        /// <summary>
        /// This is stricter than the Szef-or-Prowadzacy rule: being the project's Prowadzacy is not
        /// enough, and the project definition symbol must be P.
        /// </summary>
        private bool pokazac()
        {
            Operator op = Projekt.Session.Login.Operator;
            return Projekt.Definicja.Symbol == "P" && op.Features["Szef"];
        }
        #endregion
        
    }
}
