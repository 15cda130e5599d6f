/*
 * Imports devices from an Excel workbook whose path comes from the parameters object. Rows are
 * read from the second one until the column-2 cell is empty or row 4999 has been handled. For each
 * row, a group and a subgroup dictionary entry are looked up or created in one committed
 * transaction. The row's cells are then read and, when the identifier cell is not blank, a new
 * device with its features is added in a second committed transaction. Because the two
 * transactions are separate, a row's groups stay saved even if its device is never created.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Types;
using Soneta.Business.Db;
using Soneta.Zadania;
using System.IO;


using OfficeOpenXml;
[assembly: Worker(typeof(talsaDex.Wypozyczalnia.FunkcjaImportUrzadzenExcel), typeof(Urzadzenie))]
namespace talsaDex.Wypozyczalnia
{
    public class FunkcjaImportUrzadzenExcel
    {
        #region CompUtils



        #region Paramsy

        /// <summary>
        /// Backing field for Parms, filled through the Context attribute before the action runs.
        /// </summary>
        ImportDodatkiParms parms;

        [Context]
        public Context Cx { get; set; }

        [Context]
        public ImportDodatkiParms Parms
        {
            get { return parms; }
            set { parms = value; }
        }

        #endregion
        #region ImportDodatkiParms

        /// <summary>
        /// Parameters shown before the import runs; setting the path raises OnChanged so listeners
        /// of the context see the new value.
        /// </summary>
        public class ImportDodatkiParms : ContextBase
        {
            public ImportDodatkiParms(Context cx) : base(cx) { }

            /// <summary>
            /// Default path used until another is entered; the file is opened read-only when the
            /// action starts, so it must exist at that path then.
            /// </summary>
            string sciezka = @"C:\chwila\Narzędzia.xlsx";
            [Caption("Ścieżka pliku"), Priority(1)]
            public string Sciezka
            {
                get { return sciezka; }
                set { sciezka = value; OnChanged(EventArgs.Empty); }
            }

        }
        #endregion
        #endregion

        #region Funkcje
        [Action("Narzędzia/Dodaj urządzenia", Mode = ActionMode.SingleSession)]
        public void DodajUrzadzeniaExcel()
        {
            // The package is loaded from a read-only stream that is closed straight after Load, so
            // the workbook is read from memory while the rows are processed.
            using (ExcelPackage p = new ExcelPackage())
            {
                using (System.IO.FileStream io = System.IO.File.OpenRead(Parms.Sciezka))
                {
                    p.Load(io);    
                }
                 // Only the worksheet at index 1 is read; any other sheets are ignored.
                 ExcelWorksheet ws = p.Workbook.Worksheets[1];
                 // Row 1 is skipped as a header. Columns used: 1 old number, 2 group, 3 subgroup,
                 // 4 kind, 5 free quantity, 6 issued quantity, 7 producer, 8 service person, 9
                 // identifier, 10 set, 11 inspection flag, 12 warehouse.
                 int i = 2;


                 BusinessModule businessModule = BusinessModule.GetInstance(Cx.Session);

                 // The bound limits the import to rows 2 to 4999 even when later rows are filled.
                 while (i < 5000)
                 {
                     if (ws.Cells[i, 2].Value == null)
                     {
                         break;
                     }

                     // Group and warehouse cells are cast and trimmed with no null check, so an
                     // empty warehouse cell throws and stops the import at that row; an empty
                     // subgroup or identifier cell reads as blank.
                     string gr = ((string)ws.Cells[i,2].Value).Trim();
                     string podgr = Convert.ToString(ws.Cells[i,3].Value).Trim();
                     DictionaryItem grupa = null;
                     DictionaryItem podgrupa = null;

                     // Groups are looked up or created only when both the group and subgroup text
                     // are present; otherwise both stay null.
                     if (!string.IsNullOrEmpty(gr) && !string.IsNullOrEmpty(podgr))
                     {
                         using (ITransaction trans = Cx.Session.Logout(true))
                         {
                             // Groups and subgroups share one dictionary category, so the group is
                             // searched by category and text alone.
                             RowCondition cond = new FieldCondition.Equal("Category", "F.UrzGrupa") & new FieldCondition.Equal("Value", gr);

                             var view = businessModule.Dictionary.CreateView();
                             view.Condition &= cond;
                             // Only the first match is used, so at most one row is loaded.
                             view.LoadingRowsCount = 1;




                             if (view.Count != 0)
                             {
                                 grupa = (DictionaryItem)view.GetFirst();
                             }
                             else
                             {
                                 // A missing group is created under the shared category with the
                                 // row's text, so after the commit later rows with the same group
                                 // text find it instead of adding another.
                                 grupa = new DictionaryItem("F.UrzGrupa", 0);
                                 businessModule.Dictionary.AddRow(grupa);
                                 grupa.Value = gr;
                             }



                             // The subgroup search also filters on Parent, so one subgroup name
                             // under two groups gives two separate entries.
                             cond = new FieldCondition.Equal("Category", "F.UrzGrupa") & new FieldCondition.Equal("Value", podgr) & new FieldCondition.Equal("Parent",grupa);
                             view = businessModule.Dictionary.CreateView();
                             view.Condition &= cond;
                             view.LoadingRowsCount = 1;

                             if (view.Count != 0)
                             {
                                 podgrupa = (DictionaryItem)view.GetFirst();
                             }
                             else
                             {
                                 podgrupa = new DictionaryItem("F.UrzGrupa", 0);
                                 businessModule.Dictionary.AddRow(podgrupa);
                                 podgrupa.Value = podgr;
                                 podgrupa.Parent = grupa;
                             }









                             // Committing here saves the dictionary entries even when no device is
                             // created for this row.
                             trans.CommitUI();
                         }
                     }





                     // Convert.ToString turns an empty cell into an empty string, so a blank old
                     // number ends up as an empty string.
                     string nrStary = Convert.ToString(ws.Cells[i,1].Value);
                     if (string.IsNullOrEmpty(nrStary))
                     {
                         nrStary = "";
                     }
                     else
                     {
                         nrStary = nrStary.Trim();
                     }

                     string rodzaj = (string)ws.Cells[i,4].Value;
                     if (string.IsNullOrEmpty(rodzaj))
                     {
                         rodzaj = "";
                     }
                     else
                     {
                         rodzaj = rodzaj.Trim();
                     }


                     // A numeric identifier or old number is read as its digits.
                     string ident = Convert.ToString(ws.Cells[i,9].Value).Trim();


                     // Quantities are read as numbers and truncated to whole units; the total is
                     // their sum, e.g. 3 free and 2 issued give Ilosc 5.
                     int ilwolna = (int)(double)ws.Cells[i,5].Value;
                     int ilwydana = (int)(double)ws.Cells[i,6].Value;
                     int ilosc = ilwolna + ilwydana;

                     string prod = (string)ws.Cells[i,7].Value;
                     if (string.IsNullOrEmpty(prod))
                     {
                         prod = "";
                     }
                     else
                     {
                         prod = prod.Trim();
                     }

                     string magazyn = ((string)ws.Cells[i,12].Value).Trim();
                     string zestaw = (string)ws.Cells[i,10].Value;
                     if (string.IsNullOrEmpty(zestaw))
                     {
                         zestaw = "";
                     }
                     else
                     {
                         zestaw = zestaw.Trim();
                     }
                     // Inspection is required only when the cell holds exactly T, with no trimming
                     // or case folding.
                     bool przeglad = (string)ws.Cells[i,11].Value == "T";
                     string serwisant = (string)ws.Cells[i,8].Value;
                     if (string.IsNullOrEmpty(serwisant))
                     {
                         serwisant = "";
                     }
                     else
                     {
                         serwisant = serwisant.Trim();
                     }

                     // Rows with a blank identifier create no device, though their groups were
                     // already saved above.
                     if (!string.IsNullOrEmpty(ident))
                     {
                         using (ITransaction trans = Cx.Session.Logout(true))
                         {
                             Urzadzenie uu = new Urzadzenie();
                             ZadaniaModule zadaniaModule = ZadaniaModule.GetInstance(Cx.Session);


                             zadaniaModule.Urzadzenia.AddRow(uu);
                             // Every imported device gets the device type whose symbol is U.
                             uu.TypUrzadzenia = zadaniaModule.TypyUrzadzen.wgSymbol["U"];
                             uu.Identyfikator = ident;
                             // The name joins subgroup and kind with a space, e.g. subgroup Drill
                             // and kind 500W give Drill 500W; an empty kind leaves a trailing
                             // space.
                             uu.Nazwa = podgr + " " + rodzaj;

                             
                             // A row missing its group or subgroup gets no group.
                             uu.Features["UrzGrupa"] = podgrupa?.Path ?? "";
                             uu.Features["NrStary"] = nrStary;
                             uu.Features["Rodzaj"] = rodzaj;
                             uu.Features["Producent"] = prod;
                             uu.Features["UrzMagazyn"] = magazyn;
                             uu.Features["Zestaw"] = zestaw;
                             uu.Features["WymagaPrzegladow"] = przeglad;
                            
                            
                             // Free and issued counts are stored alongside the total, so both
                             // parts of the sum stay on the device.
                             uu.Features["_ilWolna"] = ilwolna;
                             uu.Features["_ilWydana"] = ilwydana;
                             uu.Features["Ilosc"] = ilosc;

                             // Three exact display names in column 8 are mapped to operator logins
                             // written surname.first-name. Any other text, including blank, leaves
                             // Serwisant unset.
                             if (serwisant == "Nowak Jan")
                             {
                                 uu.Serwisant = businessModule.Operators.ByName["Nowak.Jan"];
                             }
                             else if (serwisant == "Wiśniewski Marek")
                             {
                                 uu.Serwisant = businessModule.Operators.ByName["Wiśniewski.Marek"];
                             }
                             else if (serwisant == "Zieliński Tomasz")
                             {
                                 uu.Serwisant = businessModule.Operators.ByName["Zieliński.Tomasz"];
                             }

                             // Each device is committed on its own, so devices from earlier rows
                             // stay saved if a later row throws.
                             trans.CommitUI();
                         }
                     }
                     
                     



                     i++;
                 }
            }
        }
        #endregion
    }
}
