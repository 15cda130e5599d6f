/*
 * Loads machine-work lines from a spreadsheet into a DataSet with one typed table, Maszyny, and
 * lists the projects they name. readFile fills the table through AddMaszynyRow, and getProjekty
 * and the row properties read it back; nothing clears the table, so each call to readFile appends
 * to rows already read.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

using OfficeOpenXml;
namespace talsaDex
{
    /// <summary>
    /// Typed DataSet of the machine-work import: one row per line of the .xlsx file.
    /// </summary>
    public class dsMaszyny : DataSet
    {
        public dsMaszyny()
        {
            DataSetName = "dsMaszyny";
            Maszyny = new MaszynyDataTable();
            Tables.Add(Maszyny);
        }

        public MaszynyDataTable Maszyny { get; }

        /// <summary>
        /// Reads the first worksheet: row 1 is the header, data from row 2 in the columns Projekt,
        /// Nazwa, Stawka, Ilosc, up to the first row with an empty Projekt cell.
        /// </summary>
        public void readFile(string path)
        {
            using (ExcelPackage p = new ExcelPackage())
            {
                // Load reads the package from the stream, so the file can be closed before the
                // worksheet is read.
                using (FileStream io = File.OpenRead(path))
                {
                    p.Load(io);
                }
                ExcelWorksheet ws = p.Workbook.Worksheets[1];
                // There is no upper bound: reading stops only at a Projekt cell that is empty or
                // whitespace, so a blank line in the middle cuts off every row below it.
                for (int i = 2; ; i++)
                {
                    string projekt = Convert.ToString(ws.Cells[i, 1].Value).Trim();
                    if (string.IsNullOrEmpty(projekt))
                        break;
                    // Empty numeric cells count as 0.
                    Maszyny.AddMaszynyRow(projekt,
                        Convert.ToString(ws.Cells[i, 2].Value).Trim(),
                        Convert.ToDecimal(ws.Cells[i, 3].Value),
                        Convert.ToDecimal(ws.Cells[i, 4].Value));
                }
            }
            // This line is not reached when a Stawka or Ilosc cell holds text that is not a
            // number: Convert.ToDecimal throws, and the rows read so far stay in the table.
            System.Diagnostics.Trace.WriteLine("Wczytano wierszy: " + Maszyny.Count, "dsMaszyny");
        }

        /// <summary>
        /// The distinct Projekt values in file order.
        /// </summary>
        public string[] getProjekty()
        {
            // Values were trimmed on reading, so " P1" and "P1" count as one project, while "p1"
            // stays separate because string comparison is case-sensitive.
            return Maszyny.Select(x => x.Projekt).Distinct().ToArray();
        }

        public class MaszynyDataTable : TypedTableBase<MaszynyRow>
        {
            public MaszynyDataTable()
            {
                TableName = "Maszyny";
                Columns.Add("Projekt", typeof(string));
                Columns.Add("Nazwa", typeof(string));
                Columns.Add("Stawka", typeof(decimal));
                Columns.Add("Ilosc", typeof(decimal));
            }

            public int Count => Rows.Count;

            public MaszynyRow AddMaszynyRow(string projekt, string nazwa, decimal stawka, decimal ilosc)
            {
                // Rows.Add fills columns by position, so the arguments must follow the column
                // order set in the constructor; the cast holds because NewRowFromBuilder makes
                // every row a MaszynyRow.
                return (MaszynyRow)Rows.Add(projekt, nazwa, stawka, ilosc);
            }

            protected override Type GetRowType() => typeof(MaszynyRow);
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new MaszynyRow(builder);
        }

        public class MaszynyRow : DataRow
        {
            internal MaszynyRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// These casts throw on DBNull; rows from readFile always hold a string and decimals.
            /// </summary>
            public string Projekt { get => (string)this["Projekt"]; set => this["Projekt"] = value; }
            public string Nazwa { get => (string)this["Nazwa"]; set => this["Nazwa"] = value; }
            public decimal Stawka { get => (decimal)this["Stawka"]; set => this["Stawka"] = value; }
            public decimal Ilosc { get => (decimal)this["Ilosc"]; set => this["Ilosc"] = value; }
        }
    }
}
