/*
 * Imports loan tasks from an Excel workbook. The action, registered for Zadanie, loads the file
 * named in the context parameters and walks the sheet row by row from row 2. Each row's device
 * identifier is looked up, rows without a matching device are skipped, and an employee is searched
 * for from the name text in column 4. The remaining columns supply the task name, dates, quantity,
 * card number and description. For each matched row a task with definition WYP is created, led by
 * a fixed operator, linked to the device through WypZadExtender, and committed in its own
 * transaction.
 */
using System;
using Soneta.Types;
using System.IO;
using Soneta.Business;
using Soneta.Core;
using Soneta.Business.Db;
using OfficeOpenXml;
using Soneta.Zadania;
using Soneta.Kadry;

[assembly: Worker(typeof(talsaDex.Wypozyczalnia.FunkcjaImportWypozyczenExcel), typeof(Zadanie))]
namespace talsaDex.Wypozyczalnia
{
    public class FunkcjaImportWypozyczenExcel
    {
        /// <summary>
        /// Parameters shown to the user before the import; the path setter raises OnChanged so the
        /// context learns of the new value.
        /// </summary>
        public class ImportDodatkiParms : ContextBase
        {
            string sciezka = @"C:\chwila\Narzędzia.xlsx";

            public

                ImportDodatkiParms(Context cx)

                : base(cx)
            {
            }

            [Caption("Ścieżka pliku")]
            [Priority(1)]
            public string Sciezka
            {
                get { return sciezka; }
                set { sciezka = value; OnChanged(EventArgs.Empty); }
            }

        }
        ImportDodatkiParms parms;

       
        [Context]
        public Context Cx
        {
            get;
            set;
        }


        [Context]
        public ImportDodatkiParms Parms
        {
            get { return parms; }
            set { parms = value; }
        }
        [Action("Narzędzia/Import wypożyczeń",
         Mode = ActionMode.SingleSession)]
        public void DodajUrzadzeniaExcel()
        {
            // The file stream is closed right after Load and before the sheet is read, because the
            // package keeps the loaded content.
            using (ExcelPackage package = new ExcelPackage())
            {
                using (FileStream stream = File.OpenRead(Parms.Sciezka))
                {
                    package.Load(stream);
                }
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                // Row 1 is never read; data starts at row 2.
                int row = 2;
                BusinessModule bs = BusinessModule.GetInstance(Cx.Session);

                // Reading stops at the first row whose column 2 is empty, or after row 4999 at the
                // latest.
                while (row < 5000)
                {
                    if (sheet.Cells[row, 2].Value == null)
                        break;

                    ZadaniaModule zm = ZadaniaModule.GetInstance(Cx.Session);
                    Soneta.Business.App.Operator op = bs.Operators.ByName[  @"Nowak.Jan"  ];

                    // Column 8 holds the device identifier, text or a number; a row without one
                    // throws here and stops the import.
                    string TowarKod = sheet.Cells[row, 8].Value.ToString().Trim();

                    Urzadzenie urzadzenie = zm.Urzadzenia.WgIdent[TowarKod];

                    // An unknown identifier skips the row, so no task is made for it.
                    if (urzadzenie == null)
                    {
                        row++;
                    }
                    else { 
                        //Kadry

                        KadryModule km = KadryModule.GetInstance(Cx.Session);
                        Pracownik pracownik = null;
                        string opis = "";
                        // An empty column 4 leaves pracownik null and opis empty.
                        if (sheet.Cells[row, 4].Value != null)
                        { 
                        opis = sheet.Cells[row, 4].Value.ToString();

                        // Up to four lookups are tried in turn: both words in order, both words
                        // swapped, the first word alone, then the second word alone. Every failure
                        // is swallowed. With a single word such as "A", each lookup that uses
                        // index 1 throws, so only the first-word-alone lookup can match.
                        string[] nazwiska = opis.Split(' ');

                        try {
                            pracownik = km.Pracownicy.WgNazwiska[nazwiska[0], nazwiska[1]].CreateView().GetFirst() as Pracownik;
                        }
                        catch (Exception e) { }
                        if (pracownik == null) {
                            try
                            {
                                pracownik = km.Pracownicy.WgNazwiska[nazwiska[1], nazwiska[0]].CreateView().GetFirst() as Pracownik;
                            }
                            catch (Exception e) { }
                        }
                        if (pracownik == null)
                        {
                            try
                            {
                                pracownik = km.Pracownicy.WgNazwiska[nazwiska[0]].CreateView().GetFirst() as Pracownik;
                            }
                            catch (Exception e) { }
                        }
                        if (pracownik == null)
                        {
                            try
                            {
                                pracownik = km.Pracownicy.WgNazwiska[nazwiska[1]].CreateView().GetFirst() as Pracownik;
                            }
                            catch (Exception e) { }
                        }
                    }
                        string name = "";
                        // Column 10 is cast, not converted, so when present it must hold text.
                        if (sheet.Cells[row, 10].Value != null )
                            name = (string)sheet.Cells[row, 10].Value;

                        string nrK = "";
                        if (sheet.Cells[row, 11].Value != null)
                            nrK = sheet.Cells[row, 11].Value.ToString();

                        // Column 1 gives the task name. Column 7 (a whole-number quantity) and
                        // column 6 (the start date) are required: an empty or unparsable cell
                        // throws and ends the import.
                        string name2 = (string)sheet.Cells[row, 1].Value;
                        int ilosc = int.Parse(sheet.Cells[row, 7].Value.ToString());
                        Date DoWDate = Date.Parse(sheet.Cells[row, 6].Value.ToString());

                        Date EndDate = Date.Empty;
                        if ( sheet.Cells[row, 9].Value != null)
                            EndDate = Date.Parse(sheet.Cells[row, 9].Value.ToString());

                        // Each row's task is built in its own transaction and committed with
                        // CommitUI before the next row is read.
                        using (ITransaction tr = Cx.Session.Logout(true))
                        {
                            Soneta.Zadania.Zadanie zad = new Soneta.Zadania.Zadanie();
                            // The definition with symbol WYP is set before the task is added to
                            // the table.
                            zad.Definicja = zm.DefZadan.WgSymbolu["WYP"];
                            zm.Zadania.AddRow(zad);
                            zad.Nazwa = name2;
                            zad.Prowadzacy = op;
                            zad.DataOd = DoWDate;
                            if(pracownik != null )
                                zad.Features["WypPracownik"] = pracownik;

                            // The extender is used only through its setters: the task is assigned
                            // first, then the device and the quantity.
                            WypZadExtender extender = new WypZadExtender();
                            extender.Wyp = zad;
                            extender.Urzadzenie = urzadzenie;
                            extender.Ilosc = ilosc;
                            if( EndDate != Date.Empty ) zad.DataDo = EndDate;
                            // The card number is written even when column 11 was empty.
                            zad.Features["WypNrKartoteki"] = nrK;
                            // The texts from column 10 and column 4 are joined with no separator,
                            // e.g. "X" and "Y Z" give "XY Z".
                            zad.Opis = name +  opis;

                            tr.CommitUI();
                        }
                        row++;
                    }
                }
            }
        }

    }

}
