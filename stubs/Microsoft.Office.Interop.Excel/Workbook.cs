// Part of the stand-in for Excel's object model: see Application.cs.
using System.Collections;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An open workbook.
    /// </summary>
    public class Workbook
    {
        internal Application App { get; }
        internal XLWorkbook Book { get; }

        internal Workbook(Application app, XLWorkbook book)
        {
            App = app;
            Book = book;
        }

        public Sheets Worksheets => new Sheets(this);

        internal IXLWorksheet ActiveSheet => Book.Worksheets.FirstOrDefault(s => s.TabActive) ?? Book.Worksheet(1);

        /// <summary>
        /// Saves the workbook to the file it was opened from or last saved as.
        /// </summary>
        public void Save()
        {
            Book.Save();
        }

        public void SaveAs(string Filename)
        {
            Book.SaveAs(Filename);
        }

        /// <summary>
        /// Closes the workbook without saving it.
        /// </summary>
        public void Close()
        {
            App.Workbooks.Items.Remove(this);
            if (App.ActiveWorkbook == this)
                App.ActiveWorkbook = App.Workbooks.Items.LastOrDefault();
            Book.Dispose();
        }
    }

    /// <summary>
    /// The worksheets of a workbook, counted from 1 in tab order.
    /// </summary>
    public class Sheets : IEnumerable
    {
        private readonly Workbook _workbook;

        internal Sheets(Workbook workbook)
        {
            _workbook = workbook;
        }

        public Worksheet this[int Index] => new Worksheet(_workbook, _workbook.Book.Worksheet(Index));

        /// <summary>
        /// As in Excel, the new worksheet goes before the active sheet and becomes the active one.
        /// </summary>
        public object Add()
        {
            int number = _workbook.Book.Worksheets.Count + 1;
            while (_workbook.Book.Worksheets.Contains("Sheet" + number))
                number++;

            var sheet = new Worksheet(_workbook, _workbook.Book.Worksheets.Add("Sheet" + number, _workbook.ActiveSheet.Position));
            sheet.Activate();
            return sheet;
        }

        public IEnumerator GetEnumerator()
        {
            return _workbook.Book.Worksheets.Select(s => new Worksheet(_workbook, s)).GetEnumerator();
        }
    }

    /// <summary>
    /// The window of a workbook; its split and freeze apply to the sheet it shows.
    /// </summary>
    public class Window
    {
        private readonly IXLWorksheet _sheet;

        internal Window(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public int SplitRow
        {
            set { _sheet.SheetView.SplitRow = value; }
        }

        public int SplitColumn
        {
            set { _sheet.SheetView.SplitColumn = value; }
        }

        /// <summary>
        /// Freezes the rows above and the columns left of the split.
        /// </summary>
        public bool FreezePanes
        {
            set
            {
                if (value)
                    _sheet.SheetView.Freeze(_sheet.SheetView.SplitRow, _sheet.SheetView.SplitColumn);
            }
        }
    }
}
