// Stand-in for Excel's interop (Microsoft.Office.Interop.Excel), a host program that can't run here:
// a workbook of worksheets and their named tables, opened from a plain XML file and saved back to it.
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    public enum XlCalculation { xlCalculationManual = -4135 }

    public enum XlYesNoGuess { xlNo = 2 }

    /// <summary>
    /// The members of Excel's application object; Application.Application gives the object itself.
    /// </summary>
    public class _Application
    {
        public Application Application { get { return (Application)this; } }
        public XlCalculation Calculation { get; set; }
        public bool ScreenUpdating { get; set; }
        public Microsoft.Office.Core.COMAddIns COMAddIns { get; protected set; }
    }

    /// <summary>
    /// Excel, with the COM add-ins that the host says are loaded.
    /// </summary>
    public class Application : _Application
    {
        public Application(params string[] comAddInProgIds)
        {
            this.COMAddIns = new Microsoft.Office.Core.COMAddIns(comAddInProgIds);
        }
    }

    /// <summary>
    /// A workbook file: a Worksheet element a sheet, a Table element a named table, with its Column
    /// headers and its Rows of Cells. Values are stored as text, and an empty cell reads back as null.
    /// </summary>
    public class Workbook
    {
        private readonly string path;
        private readonly XDocument document;

        public Workbook(Application application, string path)
        {
            this.Application = application;
            this.path = path;
            this.document = XDocument.Load(path);
            this.Worksheets = new Dictionary<string, Worksheet>();
            foreach (XElement sheet in this.document.Root.Elements("Worksheet"))
            {
                Worksheet worksheet = new Worksheet();
                foreach (XElement table in sheet.Elements("Table"))
                {
                    worksheet.Range[(string)table.Attribute("Name")] = new Range(table);
                }
                this.Worksheets[(string)sheet.Attribute("Name")] = worksheet;
            }
        }

        public Application Application { get; private set; }
        public Dictionary<string, Worksheet> Worksheets { get; private set; }

        public void Save()
        {
            foreach (Range table in this.Worksheets.Values.SelectMany(sheet => sheet.Range.Values))
            {
                table.Store();
            }
            this.document.Save(this.path);
        }
    }

    /// <summary>
    /// A sheet: Range["tblName"] gives that named table's data body.
    /// </summary>
    public class Worksheet
    {
        public readonly Dictionary<string, Range> Range = new Dictionary<string, Range>();
    }

    /// <summary>
    /// A named table's data body, or one cell of it (row and column 1-based, relative to the table).
    /// As an Excel table does, writing below the last row grows the table and reading past it gives
    /// null. As COM passes it, an enum is stored as its number.
    /// </summary>
    public class Range
    {
        private readonly XElement table;
        private readonly List<object[]> rows;
        private readonly int row;
        private readonly int column;
        private readonly bool entireRow;

        internal Range(XElement table)
            : this(table, table.Elements("Row").Select(r => r.Elements("Cell").Select(c => c.Value == "" ? null : (object)c.Value).ToArray()).ToList(), 0, 0, false)
        {
        }

        private Range(XElement table, List<object[]> rows, int row, int column, bool entireRow)
        {
            this.table = table;
            this.rows = rows;
            this.row = row;
            this.column = column;
            this.entireRow = entireRow;
        }

        public dynamic this[int row, int column]
        {
            get
            {
                return new Range(this.table, this.rows, row, column, false);
            }
            set
            {
                while (this.rows.Count < row)
                {
                    this.rows.Add(new object[this.table.Elements("Column").Count()]);
                }
                object given = value;
                this.rows[row - 1][column - 1] = given is Enum ? Convert.ToInt32(given) : given;
            }
        }

        public object Value2
        {
            get { return this.row <= this.rows.Count ? this.rows[this.row - 1][this.column - 1] : null; }
        }

        /// <summary>
        /// The cells of the data body; for EntireRow, its rows.
        /// </summary>
        public int Count
        {
            get { return this.rows.Count * (this.entireRow ? 1 : this.table.Elements("Column").Count()); }
        }

        public Range EntireRow
        {
            get { return new Range(this.table, this.rows, this.row, this.column, true); }
        }

        /// <summary>
        /// Leaves the table with no rows.
        /// </summary>
        public void ClearContents()
        {
            this.rows.Clear();
        }

        /// <summary>
        /// Drops each row whose value in the column repeats an earlier row's; the data body has no
        /// header row.
        /// </summary>
        public void RemoveDuplicates(int column, XlYesNoGuess header)
        {
            HashSet<string> seen = new HashSet<string>();
            this.rows.RemoveAll(r => !seen.Add(Convert.ToString(r[column - 1], CultureInfo.InvariantCulture)));
        }

        internal void Store()
        {
            this.table.Elements("Row").Remove();
            this.table.Add(this.rows.Select(r => new XElement("Row", r.Select(v => new XElement("Cell", Convert.ToString(v, CultureInfo.InvariantCulture))))));
        }
    }
}
