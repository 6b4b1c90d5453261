// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), which needs Excel itself and
// is not served here. It has only the members the program calls, and hands the work to ClosedXML,
// so real .xlsx files are written and read.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The application: its open workbooks, the active one, and the settings the program sets.
    /// </summary>
    public class Application
    {
        public Workbooks Workbooks { get; }
        public bool DisplayAlerts { get; set; }
        public bool ScreenUpdating { get; set; }
        public XlCalculation Calculation { get; set; }

        internal Workbook ActiveWorkbook { get; set; }

        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        /// <summary>
        /// The worksheets of the active workbook.
        /// </summary>
        public Sheets Worksheets => ActiveWorkbook.Worksheets;

        /// <summary>
        /// The window of the active workbook, showing its active sheet.
        /// </summary>
        public Window ActiveWindow => new Window(ActiveWorkbook.ActiveSheet);

        /// <summary>
        /// One range made of the areas of both ranges.
        /// </summary>
        public Range Union(Range Arg1, Range Arg2)
        {
            return new Range(Arg1.Areas.Concat(Arg2.Areas));
        }

        /// <summary>
        /// Closes every open workbook without saving it.
        /// </summary>
        public void Quit()
        {
            foreach (var workbook in Workbooks.Items.ToList())
                workbook.Close();
        }
    }

    /// <summary>
    /// The open workbooks of the application.
    /// </summary>
    public class Workbooks
    {
        private readonly Application _app;

        internal List<Workbook> Items { get; } = new List<Workbook>();

        internal Workbooks(Application app)
        {
            _app = app;
        }

        /// <summary>
        /// Opens a workbook file. As in Excel, a file that is missing or cannot be read throws a
        /// COMException.
        /// </summary>
        public Workbook Open(string Filename)
        {
            ClosedXML.Excel.XLWorkbook book;
            try
            {
                book = new ClosedXML.Excel.XLWorkbook(Filename);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException("Cannot open \"" + Filename + "\": " + e.Message);
            }
            return Opened(book);
        }

        /// <summary>
        /// Adds a new workbook; the worksheet template gives it one worksheet, Sheet1.
        /// </summary>
        public Workbook Add(XlWBATemplate Template)
        {
            var book = new ClosedXML.Excel.XLWorkbook();
            book.AddWorksheet("Sheet1");
            return Opened(book);
        }

        private Workbook Opened(ClosedXML.Excel.XLWorkbook book)
        {
            var workbook = new Workbook(_app, book);
            Items.Add(workbook);
            _app.ActiveWorkbook = workbook;
            return workbook;
        }
    }
}
