/*
 * Final settlement on a trade document spreads the gap between a budget item's planned and
 * realised cost over the hourly-work lines booked for that item, adding one correction line per
 * employee. Nothing happens unless the document's "DokPozycjaBudżetu" item is set, not closed, and
 * has "TypRozliczenia" equal to "zadaniowo". Work lines of "PR.PRACA.GODZ" goods on "ROZ"
 * documents for that item are summed per employee in PracaTotal, whose static totals are reset at
 * the start of each run. A factor derived from the totals sizes each correction. The document is
 * then flagged "RozliczenieKońcowe", which makes IsVisibleFunkcja hide the action.
 */
using System;
using System.Collections;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kadry;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Zadania.Budzetowanie;
using Soneta.Ksiega;
using System.Diagnostics;

using Soneta.Core;


[assembly: Worker(typeof(talsaDex.FunkcjaRozliczenieKoncowe), typeof(DokumentHandlowy))]
namespace talsaDex
{
    public class FunkcjaRozliczenieKoncowe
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
        
        [Action("Rozliczenie końcowe",
        Mode = ActionMode.ReadOnlySession,
        Target = ActionTarget.ToolbarWithSelection,
        Icon = ActionIcon.Find,
        Description = "Zamyka rozliczenie fazy",
        Priority = 1000)
        ]
        public void Funkcja()
        {
            PozycjaBudzProj bzpro = (PozycjaBudzProj)Dokument.Features["DokPozycjaBudżetu"];
            YearMonth ym = (YearMonth)Dokument.Features["MiesiacRozliczenia"];
            if (bzpro == null)
            {
                return ;
            }
            if((bool)bzpro.Features["Zamknięta"])
            {
                return;
            }
            string typRozliczenia = (string)bzpro.Features["TypRozliczenia"];
            if (typRozliczenia != "zadaniowo")
            {
                return;
            }
            string rodzajStawki = (string)bzpro.Features["RodzajStawki"];

            HandelModule handelModule = HandelModule.GetInstance(cx.Session);
            TowaryModule towaryModule = TowaryModule.GetInstance(cx.Session);
            KsiegaModule ksiegaModule = KsiegaModule.GetInstance(cx.Session);

            Soneta.Handel.DefDokHandlowego rozlad = handelModule.DefDokHandlowych.WgSymbolu["ROZ"];
            Soneta.Towary.Towar rbh = towaryModule.Towary.WgKodu["PR.PRACA.GODZ"];

            // Matches lines of the hourly-work goods on "ROZ" documents whose "DokPozycjaBudżetu"
            // feature points at this budget item; the condition narrows the goods index and is
            // also added to the view.
            Soneta.Business.RowCondition rcon=(new FieldCondition.Equal("Towar", rbh) &
                    new FieldCondition.Equal("Dokument.Definicja", rozlad) &
                    new FieldCondition.Equal("Dokument.Features.DokPozycjaBudżetu", bzpro));
            View viewItems = handelModule.PozycjeDokHan.WgTowar[rbh][rcon].CreateView();
            viewItems.Condition &= rcon;

            // Maps employee ID to that employee's PracaTotal, so several lines of one employee add
            // up in one entry.
            Hashtable hashp = new Hashtable();
            
            // licze wszystko
            PracaTotal.total = 0;
            // Both statics are reset before counting because they are per-thread, not per-run, and
            // would otherwise carry sums from an earlier run on the same thread.
            PracaTotal.totalGodz = 0;
            foreach (PozycjaDokHandlowego pos in viewItems)
            {
                Soneta.Kadry.Pracownik pra = (Soneta.Kadry.Pracownik)pos.Features["PozPracownik"];
                if(!hashp.ContainsKey(pra.ID))
                {
                    hashp.Add(pra.ID, new PracaTotal(pra));
                }
                PracaTotal pt = (PracaTotal)hashp[pra.ID];
                pt.addPozycja(pos);
            }
            PozycjaBudzProjInfoWorker wbudzet = new PozycjaBudzProjInfoWorker();
            wbudzet.PozycjaBudzProj = bzpro;

            // Positive when realised cost is below plan, negative when it exceeds plan.
            decimal bilansKosztow = wbudzet.PlanKwotaKoszt.Value - wbudzet.RealizacjaKwotaKoszt.Value;
            // Scales each employee's value so the sum meets the plan. Example: total 1000, plan
            // 1500, realised 1200 gives balance 300 and factor 1.3. With no lines (total zero)
            // there is nothing to spread the balance over, and the document is left unchanged.
            if (PracaTotal.total == 0)
            {
                return;
            }
            decimal wspCorekt = (PracaTotal.total + bilansKosztow) / PracaTotal.total;

            Trace.WriteLine("Wartość rozliczeń"+PracaTotal.total+". Kwota do korekty: "+bilansKosztow+", współczynnik: "+wspCorekt, "Rozliczenie końcowe");
            using (Soneta.Business.ITransaction transaction = Dokument.Session.Logout(true))
            {
                foreach (PracaTotal pt in hashp.Values)
                {
                    // Each employee's correction is value × (factor − 1), a share of the balance
                    // in proportion to their value; e.g. value 400 with factor 1.3 gives 120, and
                    // the corrections of all employees add up to the balance.
                    Decimal x = pt.wartosc * wspCorekt-pt.wartosc;

                    Soneta.Handel.PozycjaDokHandlowego pos = new PozycjaDokHandlowego(Dokument);

                    handelModule.PozycjeDokHan.AddRow(pos);

                    // Each correction line uses goods "PR.KOREKTA" with quantity 1 and keeps the
                    // employee in "PozPracownik".
                    pos.Towar = towaryModule.Towary.WgKodu["PR.KOREKTA"];
                    pos.Ilosc = new Quantity(1);
                    pos.WartoscCy = (Currency)x;
                    pos.Features["PozPracownik"] = pt.prac;


                    /// zapis do księgi
                    Soneta.Ksiega.ElemOpisuAnalitycznego elemOpis = new Soneta.Ksiega.ElementOpisuZrodla(pos);
                    // Books the correction's net amount on the same budget item with symbol
                    // "PRACA" and the goods code as dimension.
                    ksiegaModule.OpisAnalityczny.AddRow(elemOpis);
                    
                    elemOpis.IBudzetProjektu = bzpro.BudzetProjektu;
                    elemOpis.PozycjaBudzProj = bzpro;
                    elemOpis.Kwota = pos.NettoCy;
                    elemOpis.Symbol = "PRACA";
                    elemOpis.Wymiar = (pos.Towar).Kod;
                }
                // The flag is saved in the same commit as the correction lines.
                Dokument.Features["RozliczenieKońcowe"] = true;
                transaction.CommitUI();
            }
        }

        /// <summary>
        /// The action is shown only for buffered "ROZ" documents that are not yet settled; the
        /// "RozliczenieKońcowe" feature is unboxed as bool.
        /// </summary>
        public static bool IsVisibleFunkcja(DokumentHandlowy Dokument)
        {
            return Dokument.Bufor && Dokument.Definicja.Symbol == "ROZ" && !(bool)(Dokument.Features["RozliczenieKońcowe"]);
        }

        #region KlasyPomocnicze

        /// <summary>
        /// Per-employee accumulator: instance fields hold one employee's hours and value, while the
        /// static fields hold the sums over all employees.
        /// </summary>
        class PracaTotal
        {
            public Pracownik prac;
            public int ilGodzin;
            public decimal wartosc;
            // One run's totals: each thread (each user's run) keeps its own.
            [ThreadStatic] public static decimal total;
            [ThreadStatic] public static decimal totalGodz;
            
            public PracaTotal(Pracownik p){
                prac=p;
            }

            public void addPozycja(PozycjaDokHandlowego poz){
                // Hours are rounded per line before adding, using banker's rounding of Math.Round,
                // so 6.5 becomes 6 and 7.5 becomes 8.
                ilGodzin += (int)(Math.Round(poz.Ilosc.Value));
                totalGodz += (int)(Math.Round(poz.Ilosc.Value));
                wartosc += poz.Wartość;
                total += poz.Wartość;
            }
        }

        #endregion
        
    }
}
