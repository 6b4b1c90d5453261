using Flare_Target_Spreadsheets.Util;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;

namespace Flare_Target_Spreadsheets.Model.Sheets
{
    public class ExcelManipulator
    {
        /// <summary>
        /// Returns whether there was a pre-existing worksheet at this spreadsheet object's
        /// destination path.
        /// </summary>
        public bool HasLoadedContent => _fileExisted;
        private List<FlareSheet> worksheets = new List<FlareSheet>();
        private string _path;

        // Excel object declarations
        #region >>> EXCEL OBJECTS <<<
        private Microsoft.Office.Interop.Excel.Application app;
        private Microsoft.Office.Interop.Excel.Workbooks workBooks;
        private Microsoft.Office.Interop.Excel.Workbook workBook;
        private Microsoft.Office.Interop.Excel.Sheets excelWorksheets;
        #endregion

        private bool _fileExisted;
        private bool _fileSaved;
        private bool _hasUsedInitialTab;
        private int _rowLimit;

        /// <summary>
        /// Sets up an xls writing manipulator with a limit to how many rows should be made available within flaresheets.
        /// </summary>
        public ExcelManipulator(int rowLimit)
        {
            _rowLimit = rowLimit;
        }

        /// <summary>
        /// Attempt to load a pre-existing spreadsheet from the spreadsheet object's path.
        /// </summary>
        public void AttemptLoad(string path)
        {
            // The path is made absolute before opening, so Save and SaveAs later use the same full
            // path.
            this._path = Path.GetFullPath(path);
            app = new Microsoft.Office.Interop.Excel.Application();
            try
            {
                workBooks = app.Workbooks;
                // Open throws a COMException when the file is missing or cannot be opened. That
                // case is treated as "no file", and PrepareForDataInsertion then creates a new
                // workbook.
                workBook = workBooks.Open(this._path);
                excelWorksheets = workBook.Worksheets;
                _fileExisted = true;
                Log.LogEvent("Worksheet found and loaded at \"" + this._path + "\"");
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                _fileExisted = false;
                Log.LogEvent("No worksheet found at \"" + this._path + "\"");
            }

        }

        /// <summary>
        /// Prepares the spreadhsheet for receiving data.
        /// </summary>
        public void PrepareForDataInsertion()
        {
            if (!_fileExisted)
            {
                // Create a new worksheet
                Log.LogEvent("No existing worksheet. Initializing a new one");
                // A single-worksheet workbook; its first tab is reused by GetWorksheetTab.
                workBook = app.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                excelWorksheets = workBook.Worksheets;
                Log.LogEvent("New worksheet initialized");
            }
        }

        /// <summary>
        /// Attempts to return a worksheet tab within the spreadsheet.
        /// If said tab didn't exist before, one will be created (if generateIfNotExisting is true) and returned.
        /// </summary>
        /// <param name="name">The name of the worksheet to get or generate.</param>
        /// <param name="generateIfNotExisting">Determines whether a new worksheet should be generated and returned if one can't be obtained.</param>
        public FlareSheet GetWorksheetTab(string name, bool generateIfNotExisting)
        {
            // Check "FlareSheets" first. If none is found...
            foreach (var s in worksheets)
            { if (s.Name.ToLower() == name.ToLower()) { return s; } }
            // Sheet names are compared without case, the same way Excel treats tab names.
            if (_fileExisted)
            {
                // Check Worksheets. If one is found...
                foreach (Worksheet s in excelWorksheets)
                {
                    if (s.Name.ToLower() == name.ToLower())
                    {
                        // The existing sheet's contents are read once and cached, and the
                        // recursive call then returns it from the cached list.
                        var sheet = new FlareSheet(name, app, s) { RowLimit = _rowLimit };
                        sheet.LoadContent();
                        worksheets.Add(sheet);
                        return GetWorksheetTab(name, generateIfNotExisting);
                    }
                }
            }
            if (generateIfNotExisting)
            {
                Excel.Worksheet worksheet;
                // The blank first tab of a new workbook is used by the first requested name, so the
                // workbook does not keep an empty default sheet. A loaded workbook gets a new tab.
                if (!_hasUsedInitialTab && !_fileExisted)
                {
                    worksheet = excelWorksheets[1] as Excel.Worksheet;
                    _hasUsedInitialTab = true;
                }
                else
                {
                    worksheet = app.Worksheets.Add() as Excel.Worksheet;
                }
                worksheet.Name = name;
                worksheets.Add(new FlareSheet(name, app, worksheet) { RowLimit = _rowLimit });
                // Returns through the cache lookup, so the caller always gets the instance stored
                // in the list.
                return GetWorksheetTab(name, generateIfNotExisting);
            }
            return null;
        }

        /// <summary>
        /// Saves the spreadsheet object's data to a worksheet on its path.
        /// </summary>
        public void Save()
        {
            // If alerts should be displayed, they won't close before save is performed...
            app.DisplayAlerts = false;
            try
            {
                // An existing file is saved in place; a new workbook is saved to the path given to
                // AttemptLoad.
                if (_fileExisted) { workBook.Save(); }
                else { workBook.SaveAs(_path); }
                workBook.Close();
                // Only a successful save sets this flag, so Close saves again after a failed save.
                _fileSaved = true;
                Log.LogEvent("Worksheet saved at \"" + Path.GetFullPath(this._path) + "\".");
                ProgramProcess.PrintStatus("Worksheet saved at \"" + Path.GetFullPath(this._path) + "\".");
            }
            catch (Exception)
            {
                Log.LogError("Something went wrong when saving worksheet to \"" + this._path + "\". Make sure the file is not opened by another program.");
                ProgramProcess.PrintStatus("Exception when saving worksheet.");
            }
        }

        /// <summary>
        /// Closes the spreadsheet object, releasing its resources along the way.
        /// </summary>
        public void Close()
        {
            // A failed save is logged, so the releases and Quit below still run.
            if (!_fileSaved && workBook != null)
            {
                try { workBook.Save(); workBook.Close(); }
                catch (Exception) { Log.LogError("Something went wrong when saving worksheet to \"" + this._path + "\". Make sure the file is not opened by another program."); }
            }
            // Collecting before release frees runtime wrappers held by finished-with temporaries,
            // so Excel can exit.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            foreach (var worksheet in worksheets)
            { worksheet.Close(); }
            if (workBook != null && System.Runtime.InteropServices.Marshal.IsComObject(workBook))
            {
                // ReleaseComObject lowers the count by one; looping to zero drops every reference
                // this wrapper holds.
                do { } while (System.Runtime.InteropServices.Marshal.ReleaseComObject(workBook) > 0);
            }
            if (workBooks != null && System.Runtime.InteropServices.Marshal.IsComObject(workBooks))
            {
                do { } while (System.Runtime.InteropServices.Marshal.ReleaseComObject(workBooks) > 0);
            }
            if (app != null)
            {
                // Quit is called before the final release, so the Excel process is not left
                // running.
                app.Quit();
                if (System.Runtime.InteropServices.Marshal.IsComObject(app))
                    do { } while (System.Runtime.InteropServices.Marshal.ReleaseComObject(app) > 0);
            }
            Log.LogEvent("Worksheet closed.");
        }

        /// <summary>
        /// Sets automatic calculation on or off by setting excel's calculation property and enabling/disabling screen updates.
        /// </summary>
        /// <param name="autoCalculation">Whether automatic spreadsheet calculation should be enabled or not.</param>
        public void SetAutomaticCalculation(bool autoCalculation)
        {
            // Manual calculation with screen updates off speeds up bulk writes. Turn it back on
            // before saving.
            app.Calculation = (autoCalculation ? XlCalculation.xlCalculationAutomatic : XlCalculation.xlCalculationManual);
            app.ScreenUpdating = autoCalculation;
        }
    }
    /// <summary>
    /// Represents a page within a spreadsheet.
    /// </summary>
    public class FlareSheet
    {
        private Microsoft.Office.Interop.Excel.Application _app;
        private Microsoft.Office.Interop.Excel.Worksheet _worksheet;
        private Microsoft.Office.Interop.Excel.Range range;

        /// <summary>
        /// The rows of the worksheet.
        /// </summary>
        public object[,] Contents { get; set; }
        /// <summary>
        /// The count of columns within the sheet.
        /// </summary>
        private int ColumnCount => Contents.GetLength(1);
        /// <summary>
        /// The count of rows within the sheet.
        /// </summary>
        private int RowCount => Contents.GetLength(0);
        /// <summary>
        /// The name of the sheet.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// A limit on the amount of rows that should be generated.
        /// </summary>
        public int RowLimit { get; set; }
        /// <summary>
        /// The count of rows minus 1, such that the header row is excluded.
        /// </summary>
        public int ContentRowCount => RowCount - 1;
        /// <summary>
        /// The beginning row index. Default is 2, as the first row is reserved for the header.
        /// </summary>
        public int ContentBeginningRow { get; private set; } = 2;
        /// <summary>
        /// Whether or not the sheet has been initialized/prepopulated with content.
        /// </summary>
        public bool HasLoadedContent => Contents != null;

        /// <summary>
        /// A collection of filters supposed to be added to the spreadsheet tab. Note that they are not set when calling AddFilter, but when calling StampContent.
        /// </summary>
        List<(int ColIndex, string[] Options)> _filters = new List<(int ColIndex, string[] Options)>();
        /// <summary>
        /// A collection of formats supposed to be set to a column. Note that they are not set when calling FormatColumn, but when calling StampContent.
        /// </summary>
        List<(int ColIndex, string Format)> _formats = new List<(int ColIndex, string Format)>();

        /// <summary>
        /// What line style to apply to the sheet. Default is Solid.
        /// </summary>
        XlLineStyle _lineStyle = XlLineStyle.xlContinuous;

        List<int> _autoFilterRowIndexes = new List<int>();

        /// <summary>
        /// Manipulates a sheet by writing to it.
        /// </summary>
        /// <param name="name">The name of the sheet.</param>
        /// <param name="app">The excel application to work within.</param>
        /// <param name="worksheet">A designated worksheet instance within the excel worksheet collection.</param>
        public FlareSheet(string name, Microsoft.Office.Interop.Excel.Application app, Worksheet worksheet)
        {
            Name = name;
            _app = app;
            _worksheet = worksheet;
            _worksheet.Name = name;
            // UsedRange covers only cells that hold data, so a new sheet's range starts out empty.
            range = _worksheet.UsedRange;
        }
        /// <summary>
        /// Reads and stores the sheet's pre-existing contents from its instance of "Worksheet".
        /// </summary>
        public void LoadContent()
        {
            try
            {
                // A single used cell, or none, gives its value rather than a 2D array, so it is
                // kept as a table of one cell.
                object value = range.Value;
                Contents = value as object[,] ?? new object[,] { { value } };
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                System.Console.WriteLine(e);
                Log.LogError("Something went wrong when obtaining data from worksheet. No rows read.");
            }


        }

        /// <summary>
        /// Closes the Flaresheet. Included released resources such as Range and Worksheet instances.
        /// </summary>
        public void Close()
        {
            // Disable resource allocation for range instance
            if (range != null && System.Runtime.InteropServices.Marshal.IsComObject(range))
            {
                do { } while (System.Runtime.InteropServices.Marshal.ReleaseComObject(range) > 0);
            }
            // Disable resource allocation for worksheet instance
            if (_worksheet != null && System.Runtime.InteropServices.Marshal.IsComObject(_worksheet))
            {
                do { } while (System.Runtime.InteropServices.Marshal.ReleaseComObject(_worksheet) > 0);
            }
        }

        /// <summary>
        /// Sets the worksheet's contents to an array of SheetRow entries.
        /// </summary>
        /// <param name="entries">The entries in the form of a rows.</param>
        public void SetContents(SheetRow[] entries)
        {
            // Writes start at index 1, leaving row index 0 for the header. Contents must already
            // be large enough for every entry and column.
            int rowI = 1;
            foreach (var e in entries)
            {
                var cont = e.GetContents();
                for (int colI = 0; colI < cont.Length; colI++)
                {
                    Set(rowI, colI, cont[colI]);
                }
                rowI++;
            }
        }
        /// <summary>
        /// Stamps the sheet's contents to the worksheet.
        /// </summary>
        public void StampContent()
        {
            // The whole range is written with one assignment of the array, which is far faster
            // than writing cell by cell through interop.
            range = GetRange(0, 0, RowCount - 1, ColumnCount - 1);
            range.Value = Contents;
            range.Cells.Borders.LineStyle = _lineStyle;
            // Enables a header row that can be navigated by arrow keys.
            foreach (var rowIndex in _autoFilterRowIndexes)
            {
                // Excel's AutoFilter field argument counts from 1.
                range.AutoFilter(rowIndex + 1); // 0-indexed to 1-indexed
            }

            // Apply special column filters
            foreach (var filter in _filters)
            {
                ApplyColumnFilter(filter.ColIndex, filter.Options);
            }

            // Apply special column formats
            foreach (var format in _formats)
            {
                ApplyColumnFormat(format.ColIndex, format.Format);
            }

            // The font is set last, so it covers every cell that was just written.
            range.Font.Name = "Calibri Light";
            range.Font.Size = 9;
        }
        /// <summary>
        /// Protects all cells from being edited, except ones that have been set to be editable.
        /// </summary>
        public void Protect()
        {
            // Only cells whose Locked flag was set false stay editable. Users can still resize
            // columns and filter, but cannot sort or change rows.
            _worksheet.Protect(null, AllowFormattingCells: false, AllowFormattingColumns: true, AllowFormattingRows: false, AllowInsertingColumns: false, AllowInsertingRows: false, AllowInsertingHyperlinks: false, AllowDeletingColumns: false, AllowDeletingRows: false, AllowSorting: false, AllowFiltering: true);
        }
        /// <summary>
        /// Releases restrictions on editing cells.
        /// </summary>
        public void Unprotect()
        {
            if (_worksheet != null)
            {
                _worksheet.Unprotect(null);
            }
        }

        /// <summary>
        /// Inserts a value into a row and a column index within the range of the RowCount and ColumnCount properties.
        /// </summary>
        public void Set(int row, int col, object val)
        {
            Contents[row, col] = val;
        }
        /// <summary>
        /// Adds a filter to a column, such that only certain values can be entered in said column.
        /// </summary>
        /// <param name="columnIndex">The index of the column to apply the filter to.</param>
        /// <param name="options">The options that should be visibly selectable in the filter.</param>
        public void AddColumnFilter(int columnIndex, List<string> options)
        {
            // Only stored here; StampContent applies it after the values are written.
            _filters.Add((columnIndex, options.ToArray()));
        }
        /// <summary>
        /// Locks or opens up all cells within a certain column index within a worksheet.
        /// </summary>
        public void SetColumnLock(int columnIndex, bool locked)
        {
            // Covers all rows, header included, subject to the row limit in GetRange.
            Range rng = GetRange(0, columnIndex, RowCount - 1, columnIndex);
            SetLocked(rng, locked);
        }
        /// <summary>
        /// Locks or opens up all cells within a certain row within a worksheet.
        /// </summary>
        public void SetRowLock(int rowIndex, bool locked)
        {
            SetRowsLock(rowIndex, rowIndex, locked);
        }
        /// <summary>
        /// Locks or opens up all cells within a range of rows within a certain row index within a worksheet.
        /// </summary>
        public void SetRowsLock(int rowIndexStart, int rowIndexEnd, bool locked)
        {
            Range rng = GetRange(rowIndexStart, 0, rowIndexEnd, ColumnCount - 1);
            SetLocked(rng, locked);
        }
        /// <summary>
        /// Applies a format to cells at a certain column index.
        /// </summary>
        public void SetColumnFormat(int columnIndex, string format)
        {
            _formats.Add((columnIndex, format));
        }
        /// <summary>
        /// Sets the color of a cell on a row and a column index, within the range of the RowCount and ColumnCount properties.
        /// </summary>
        public void SetColor(int row, int col, System.Drawing.Color color)
        {
            Range rng = GetRange(row, col, row, col);
            SetColor(rng, color);
        }
        /// <summary>
        /// Sets the color of an entire row on a certain row index.
        /// </summary>
        public void SetRowColor(int rowIndex, System.Drawing.Color color)
        {
            SetRowsColor(rowIndex, rowIndex, color);
        }
        /// <summary>
        /// Sets the color of all cells within a range of rows, within the range of rows starting and ending at the 2 provided row indices,
        /// within the range of the RowCount and ColumnCount properties.
        /// </summary>
        public void SetRowsColor(int rowIndexStart, int rowIndexEnd, System.Drawing.Color color)
        {
            Range rng = GetRange(rowIndexStart, 0, rowIndexEnd, ColumnCount - 1);
            SetColor(rng, color);
        }
        /// <summary>
        /// Sets the color of a column at a certain index.
        /// </summary>
        public void SetColumnColor(int columnIndex, System.Drawing.Color color)
        {
            SetColumnsColor(columnIndex, columnIndex, color);
        }
        /// <summary>
        /// Sets the color of all cells within a range of columns, within the range of the columns given by the 2 provided 
        /// column indices, within the range of the RowCount and ColumnCount properties.
        /// </summary>
        public void SetColumnsColor(int columnIndexStart, int columnIndexEnd, System.Drawing.Color color)
        {
            Range rng = GetRange(0, columnIndexStart, RowCount - 1, columnIndexEnd);
            SetColor(rng, color);
        }

        public Excel.Range BuildRowRange(List<(int StartRow, int EndRow)> ranges)
        {
            // Null for an empty list, so callers must check it before use.
            if (ranges.Count == 0) { return null; }
            var rng = GetRange(ranges[0].StartRow, 0, ranges[0].EndRow, ColumnCount - 1);
            // If there are more than one range...
            if (ranges.Count > 1)
            {
                for (int i = 1; i < ranges.Count; i++)
                {
                    // Union builds one range from rows that are not next to each other, so they
                    // can be styled together.
                    rng = _app.Union(rng, GetRange(ranges[i].StartRow, 0, ranges[i].EndRow, ColumnCount - 1));
                }
            }
            return rng;
        }

        /// <summary>
        /// Sets the current line style of the worksheet.
        /// </summary>
        /// <param name="style">The style to set the worksheet to.</param>
        public void SetLineStyle(Excel.XlLineStyle style)
        {
            _lineStyle = style;
        }

        public void AutoFilterRow(int rowIndex)
        {
            _autoFilterRowIndexes.Add(rowIndex);
        }

        public void FilterColumnByNotEmpty(int columnIndex)
        {
            // AutoFilter fields count from 1, while callers pass 0-based columns.
            columnIndex++;
            _worksheet.EnableAutoFilter = true;
            _worksheet.UsedRange.AutoFilter(columnIndex, "<>", Excel.XlAutoFilterOperator.xlFilterValues);
        }

        public void FreezeRow(int rowIndex)
        {
            _worksheet.Activate();
            // Split counts rows above the split, so freezing up to row index 0 sets 1.
            _worksheet.Application.ActiveWindow.SplitRow = rowIndex + 1;
            _worksheet.Application.ActiveWindow.FreezePanes = true;
        }

        public void FreezeColumn(int columnIndex)
        {
            _worksheet.Activate();
            // Split counts columns left of the split, so freezing up to column index 0 sets 1.
            _worksheet.Application.ActiveWindow.SplitColumn = columnIndex + 1;
            _worksheet.Application.ActiveWindow.FreezePanes = true;
        }

        public void AutofitColumns()
        {
            _worksheet.Columns.AutoFit();
        }

        /// <summary>
        /// Resets the colors of the worksheet to white.
        /// </summary>
        public void ResetColors()
        {
            if (Contents != null)
            {
                SetColumnsColor(0, ColumnCount - 1, System.Drawing.Color.White);
            }
        }

        public void RemoveContents()
        {
            if (Contents != null)
            {
                range.Clear();
            }
        }

        public void ClearFilters()
        {
            // ShowAllData throws when no filter is active, so it runs only while a filter is on.
            if (_worksheet != null && _worksheet.AutoFilter != null && _worksheet.AutoFilterMode)
            {
                _worksheet.AutoFilter.ShowAllData();
            }
        }

        public void SetColor(Range rng, System.Drawing.Color color)
        {
            rng.Interior.Color = System.Drawing.ColorTranslator.ToOle(color);
        }

        public void SetLocked(Range rng, bool locked)
        {
            rng.Locked = locked;
        }

        private void ApplyColumnFilter(int col, string[] options)
        {
            // Starts at row index 1, leaving the header without validation.
            var range = GetRange(1, col, RowCount - 1, col);
            // Items are joined with the culture's list separator, which Excel expects in a list
            // formula. The result must stay under 256 characters.
            var join = string.Join(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator, options);
            if (join.Length >= 256) { Log.LogNote($"Worksheet filter could not be applied to column[{col}]. (More than 255 characters)"); return; }
            // Existing validation is removed first, because adding on top of it fails.
            range.Validation.Delete();
            try
            {
                range.Validation.Add(XlDVType.xlValidateList, XlDVAlertStyle.xlValidAlertStop, XlFormatConditionOperator.xlBetween, join);
                range.Validation.IgnoreBlank = true;
                range.Validation.InCellDropdown = true;
            }
            catch (Exception e) when (e is System.Reflection.TargetInvocationException || e is System.Runtime.InteropServices.COMException)
            {
                System.Console.WriteLine(e);
                Log.LogError($"Something went wrong when applying column filter to column[{col}].");
            }
        }

        public void SetAsActiveSheet()
        {
            _worksheet.Activate();
        }

        /// <summary>
        /// Applies a format to a column.
        /// </summary>
        private void ApplyColumnFormat(int col, string format)
        {
            // The local format uses the user's regional symbols, e.g. a decimal comma.
            GetRange(1, col, RowCount - 1, col).NumberFormatLocal = format;
        }

        /// <summary>
        /// Returns a range within the worksheet from one point to another
        /// Will fall back to the row limit if the indices are above the row limit.
        /// </summary>
        private Excel.Range GetRange(int startRowIndex, int startColumnIndex, int endRowIndex, int endColumnIndex)
        {
            // Account for a potential limit to the amount of rows that should be featured within this worksheet.
            if (RowLimit > 0)
            {
                // If the next row to be styled is higher than the limit...
                if (startRowIndex > RowLimit - 1)
                {
                    // Set the start row to the limit as well.
                    startRowIndex = RowLimit;
                    endRowIndex = RowLimit;
                }
                else if (endRowIndex > RowLimit - 1)
                {
                    endRowIndex = RowLimit - 1;
                }
            }
            // Report back the designated range.
            Excel.Range startCell = _worksheet.Cells[startRowIndex + 1, startColumnIndex + 1];
            Excel.Range endCell = _worksheet.Cells[endRowIndex + 1, endColumnIndex + 1];
            return _worksheet.Range[startCell, endCell];
        }
    }
}
