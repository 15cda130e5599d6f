/*
 * Imports machine usage from a file into trade documents, creating one MASZYNY document for each
 * project key found in the file. For each key, the document is linked to the matching project's
 * base budget when one exists. Then every file row for that key becomes an item priced at the
 * row's rate. The work is done in one transaction per project, so a later project's failure leaves
 * earlier documents committed.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Zadania.Budzetowanie;
using Soneta.Handel;
using Soneta.Zadania;
using Soneta.Towary;
using Soneta.Types;
using System.Data;

[assembly: Worker(typeof(talsaDex.FunkcjaImportMaszyn), typeof(DokumentHandlowy))]
namespace talsaDex
{
    public class FunkcjaImportMaszyn
    {
        [Context]
        public Context Context
        {
            get { return cx; }
            set { cx = value; }
        }

        [Context]
        public ImportDodatkiParms Parms
        {
            get { return parms; }
            set { parms = value; }
        }

        [Action(
       "Importuj Maszyny",
       Description = "Importuj Maszyny",
       Priority = 1000,
       Icon = ActionIcon.XLS,
       Mode = ActionMode.ReadOnlySession | ActionMode.Menu,
       Target = ActionTarget.ToolbarWithText)]
        public void Funkcja()
        {
            // Nothing happens without a file path.
            if (Parms.Sciezka == null || Parms.Sciezka == "")
                return;

            dsMaszyny ds = new dsMaszyny();
            ds.readFile(Parms.Sciezka);

            if (ds.Maszyny.Count > 0)
            {

                HandelModule hm = HandelModule.GetInstance(cx.Session);
                TowaryModule tm = TowaryModule.GetInstance(cx.Session);
                ZadaniaModule zm = ZadaniaModule.GetInstance(cx.Session);

                // Each project key here produces exactly one document.
                string[] projekty = ds.getProjekty();

                foreach (String str in projekty)
                {

                    using (ITransaction ts = cx.Session.Logout(true))
                    {
                        DokumentHandlowy dok = new DokumentHandlowy();
                        dok.Magazyn = hm.Magazyny.Magazyny.Firma;
                        dok.Definicja = hm.DefDokHandlowych.WgSymbolu["MASZYNY"];
                        hm.DokHandlowe.AddRow(dok);


                        // The settlement month is taken from Okres, and the document date is the
                        // last day of that month.
                        dok.Features["MiesiacRozliczenia"] = Parms.Okres;
                        dok.Data = Parms.Okres.LastDay;

                        dok.Features["ProjektExcel"] = str;

                        // The key from the file is used as a project number. When no project
                        // matches, or it has no base budget, the document simply stays without
                        // project features.
                        Projekt proj = zm.Projekty.NumerWgNumeruDokumentu[str];
                        if(proj != null && proj.BudzetPodstawowy !=null )
                        {
                            dok.Features["DokProjekt"] = (Projekt)proj.BudzetPodstawowy.Projekt;
                            // The loop does not stop at the first match, so if several labour
                            // positions contain SPRZĘT, the last one wins.
                            foreach(PozycjaBudzProj poz in proj.BudzetPodstawowy.PozycjeBudzProj)
                            {
                                if (poz.RodzajPozycjiBudzetu == RodzajPozycjiBudzetu.RobociznaUslugi && poz.Symbol.Contains("SPRZĘT"))
                                {
                                    dok.Features["DokPozycjaBudżetu"] = poz;
                                }
                            }
                            
                            
                        }
                        dok.Opis = str;
                        dok.Data = Parms.Okres.LastDay;


                        // Only the rows whose project equals the current key are turned into items
                        // on this document.
                        foreach(dsMaszyny.MaszynyRow row in ds.Maszyny.Where(x=>x.Projekt.Equals(str)))
                        {
                            Towar towar = null;
                            
                            // Takes the first product with the machine's name. When none exists,
                            // the product with code MASZ.NIEZNANA is used instead.
                            foreach (Towar tow in tm.Towary.WgNazwy[row.Nazwa])
                            {
                                towar = tow;
                                break;

                            }

                            if (towar == null)
                            {
                                towar = tm.Towary.WgKodu["MASZ.NIEZNANA"];
                            }

                            // When both lookups fail, the row is skipped and no item is added.
                            if (towar != null)
                            {
                                PozycjaDokHandlowego poz = new PozycjaDokHandlowego(dok);
                                hm.PozycjeDokHan.AddRow(poz);

                                poz.Towar = towar;
                                // Price and quantity come straight from the file row's rate and
                                // count.
                                poz.Cena = (DoubleCy) row.Stawka;
                                poz.Ilosc = new Quantity((double)row.Ilosc);
                            }

                        }

                        ts.CommitUI();

                    }

                }

            }


        }

        private Context cx;
        private ImportDodatkiParms parms;

        /// <summary>
        /// Form for the import, holding the file path and the settlement month.
        /// </summary>
        public class ImportDodatkiParms: ContextBase
        {
            public ImportDodatkiParms(Context cx)
                : base(cx){}

            private string sciezka;
            [Caption("Ścieżka pliku")]
            [Priority(1)]
            public String Sciezka
            {
                get { return sciezka; }
                set { sciezka = value; OnChanged(EventArgs.Empty); }
            }

            private Soneta.Types.YearMonth okres;
            [Caption("Okres importu")]
            [Priority(2)]
            public Soneta.Types.YearMonth Okres
            {
                get { return okres; }
                set { okres = value; OnChanged(EventArgs.Empty); }
            }


        }

    }
}
