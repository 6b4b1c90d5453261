// Part of the stand-in for Excel's object model: see Application.cs.
using System.Collections;
using System.Reflection;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A worksheet of an open workbook.
    /// </summary>
    public class Worksheet
    {
        private readonly Workbook _workbook;
        internal IXLWorksheet Sheet { get; }

        internal Worksheet(Workbook workbook, IXLWorksheet sheet)
        {
            _workbook = workbook;
            Sheet = sheet;
        }

        public Application Application => _workbook.App;

        public string Name
        {
            get { return Sheet.Name; }
            set { Sheet.Name = value; }
        }

        /// <summary>
        /// The smallest range that holds every cell with a value; A1 alone on an empty sheet.
        /// </summary>
        public Range UsedRange => new Range(Sheet.RangeUsed(XLCellsUsedOptions.Contents) ?? Sheet.Range(1, 1, 1, 1));

        /// <summary>
        /// Every cell of the sheet; its indexer takes a row and a column counted from 1.
        /// </summary>
        public Range Cells => new Range(Sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));

        /// <summary>
        /// Every cell of the sheet; its indexer takes the two corner cells of a range.
        /// </summary>
        public Range Range => Cells;

        /// <summary>
        /// The columns of the sheet, as far as they hold values.
        /// </summary>
        public Range Columns => UsedRange;

        public bool EnableAutoFilter { get; set; }

        public bool AutoFilterMode => Sheet.AutoFilter.IsEnabled;

        /// <summary>
        /// The sheet's auto-filter, or null when it has none.
        /// </summary>
        public AutoFilter AutoFilter => Sheet.AutoFilter.IsEnabled ? new AutoFilter(Sheet.AutoFilter) : null;

        /// <summary>
        /// Makes this the active and only selected sheet, and its workbook the active one.
        /// </summary>
        public void Activate()
        {
            foreach (var sheet in Sheet.Workbook.Worksheets)
            {
                sheet.TabActive = false;
                sheet.TabSelected = false;
            }
            Sheet.TabActive = true;
            Sheet.TabSelected = true;
            _workbook.App.ActiveWorkbook = _workbook;
        }

        /// <summary>
        /// Protects the sheet. Selecting cells is always allowed, as in Excel; the program sets no
        /// password, and none is set here.
        /// </summary>
        public void Protect(object Password, bool AllowFormattingCells = false, bool AllowFormattingColumns = false,
            bool AllowFormattingRows = false, bool AllowInsertingColumns = false, bool AllowInsertingRows = false,
            bool AllowInsertingHyperlinks = false, bool AllowDeletingColumns = false, bool AllowDeletingRows = false,
            bool AllowSorting = false, bool AllowFiltering = false)
        {
            var allowed = XLSheetProtectionElements.SelectEverything;
            if (AllowFormattingCells) allowed |= XLSheetProtectionElements.FormatCells;
            if (AllowFormattingColumns) allowed |= XLSheetProtectionElements.FormatColumns;
            if (AllowFormattingRows) allowed |= XLSheetProtectionElements.FormatRows;
            if (AllowInsertingColumns) allowed |= XLSheetProtectionElements.InsertColumns;
            if (AllowInsertingRows) allowed |= XLSheetProtectionElements.InsertRows;
            if (AllowInsertingHyperlinks) allowed |= XLSheetProtectionElements.InsertHyperlinks;
            if (AllowDeletingColumns) allowed |= XLSheetProtectionElements.DeleteColumns;
            if (AllowDeletingRows) allowed |= XLSheetProtectionElements.DeleteRows;
            if (AllowSorting) allowed |= XLSheetProtectionElements.Sort;
            if (AllowFiltering) allowed |= XLSheetProtectionElements.AutoFilter;

            Sheet.Protect(allowed);
        }

        public void Unprotect(object Password)
        {
            Sheet.Unprotect();
        }
    }

    /// <summary>
    /// The auto-filter of a sheet.
    /// </summary>
    public class AutoFilter
    {
        private readonly IXLAutoFilter _filter;

        internal AutoFilter(IXLAutoFilter filter)
        {
            _filter = filter;
        }

        /// <summary>
        /// Drops every filter criterion and shows all rows; the filter arrows stay.
        /// </summary>
        public void ShowAllData()
        {
            // ClosedXML 0.105 keeps a column whose criterion is cleared and then cannot save the
            // filter, and has no call that removes one, so its columns are dropped directly.
            var columns = (IDictionary)_filter.GetType().GetField("_columns", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_filter);
            columns.Clear();
            _filter.Reapply();
        }
    }
}
