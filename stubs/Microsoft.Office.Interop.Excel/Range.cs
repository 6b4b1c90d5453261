// Part of the stand-in for Excel's object model: see Application.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// One or more rectangular areas of cells on a sheet.
    /// </summary>
    public class Range
    {
        internal List<IXLRange> Areas { get; }

        private Validation _validation;

        internal Range(IEnumerable<IXLRange> areas)
        {
            Areas = areas.ToList();
        }

        internal Range(IXLRange area) : this(new[] { area }) { }

        private IXLRange First => Areas[0];

        /// <summary>
        /// The cell at a row and a column counted from 1 within the range.
        /// </summary>
        public Range this[int RowIndex, int ColumnIndex] => new Range(First.Cell(RowIndex, ColumnIndex).AsRange());

        /// <summary>
        /// The range spanned by two cells, in any order.
        /// </summary>
        public Range this[Range Cell1, Range Cell2]
        {
            get
            {
                var a = Cell1.First.RangeAddress.FirstAddress;
                var b = Cell2.First.RangeAddress.LastAddress;
                return new Range(First.Worksheet.Range(
                    Math.Min(a.RowNumber, b.RowNumber), Math.Min(a.ColumnNumber, b.ColumnNumber),
                    Math.Max(a.RowNumber, b.RowNumber), Math.Max(a.ColumnNumber, b.ColumnNumber)));
            }
        }

        public Range Cells => this;

        /// <summary>
        /// Reads one cell as its value, and more cells as an array counted from 1. Writing an array
        /// fills only the range's own cells; a text that starts with an apostrophe is stored as
        /// text without it.
        /// </summary>
        public object Value
        {
            get
            {
                int rows = First.RowCount(), columns = First.ColumnCount();
                if (rows == 1 && columns == 1)
                    return ToObject(First.FirstCell().Value);

                var values = (object[,])Array.CreateInstance(typeof(object), new[] { rows, columns }, new[] { 1, 1 });
                for (int row = 1; row <= rows; row++)
                    for (int column = 1; column <= columns; column++)
                        values[row, column] = ToObject(First.Cell(row, column).Value);
                return values;
            }
            set
            {
                var values = (object[,])value;
                int rows = Math.Min(First.RowCount(), values.GetLength(0));
                int columns = Math.Min(First.ColumnCount(), values.GetLength(1));
                for (int row = 0; row < rows; row++)
                    for (int column = 0; column < columns; column++)
                        First.Cell(row + 1, column + 1).Value = ToCellValue(
                            values[row + values.GetLowerBound(0), column + values.GetLowerBound(1)]);
            }
        }

        public Borders Borders => new Borders(this);
        public Font Font => new Font(this);
        public Interior Interior => new Interior(this);
        public Validation Validation => _validation ?? (_validation = new Validation(this));

        public bool Locked
        {
            set { Areas.ForEach(a => a.Style.Protection.Locked = value); }
        }

        public string NumberFormatLocal
        {
            set { Areas.ForEach(a => a.Style.NumberFormat.Format = value); }
        }

        /// <summary>
        /// Clears values, formats and validation.
        /// </summary>
        public void Clear()
        {
            Areas.ForEach(a => a.Clear());
        }

        /// <summary>
        /// Fits the width of the range's columns to their contents.
        /// </summary>
        public void AutoFit()
        {
            Areas.ForEach(a => a.Worksheet.Columns(a.RangeAddress.FirstAddress.ColumnNumber, a.RangeAddress.LastAddress.ColumnNumber).AdjustToContents());
        }

        /// <summary>
        /// Puts the sheet's auto-filter on this range. A criterion "&lt;&gt;value" shows the rows
        /// whose cell in the field differs from the value, so "&lt;&gt;" shows those that hold
        /// something; any other criterion shows the rows equal to it.
        /// </summary>
        public void AutoFilter(int Field, string Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlFilterValues)
        {
            var filter = First.SetAutoFilter();
            if (Criteria1 == null)
                return;

            bool notEqual = Criteria1.StartsWith("<>");
            string value = notEqual ? Criteria1.Substring(2) : Criteria1;
            if (notEqual)
                filter.Column(Field).NotEqualTo(value, false);
            else
                filter.Column(Field).EqualTo(value, false);

            // The criterion is saved for Excel, but the rows are hidden here: ClosedXML lets empty
            // cells pass "<>", where Excel hides them.
            foreach (var row in filter.Range.Rows(2, filter.Range.RowCount()))
            {
                bool equal = string.Equals(row.Cell(Field).GetString(), value, StringComparison.CurrentCultureIgnoreCase);
                if (equal == notEqual)
                    row.WorksheetRow().Hide();
            }
        }

        private static object ToObject(XLCellValue value)
        {
            switch (value.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.Number: return value.GetNumber();
                case XLDataType.DateTime: return value.GetDateTime();
                default: return value.ToString(CultureInfo.CurrentCulture);
            }
        }

        private static XLCellValue ToCellValue(object value)
        {
            if (value is string text && text.StartsWith("'"))
                return text.Substring(1);
            return XLCellValue.FromObject(value, CultureInfo.CurrentCulture);
        }
    }

    public class Borders
    {
        private readonly Range _range;

        internal Borders(Range range)
        {
            _range = range;
        }

        /// <summary>
        /// Draws the line around and between all cells of the range.
        /// </summary>
        public XlLineStyle LineStyle
        {
            set
            {
                var style = value == XlLineStyle.xlContinuous ? XLBorderStyleValues.Thin : XLBorderStyleValues.None;
                foreach (var area in _range.Areas)
                {
                    area.Style.Border.OutsideBorder = style;
                    area.Style.Border.InsideBorder = style;
                }
            }
        }
    }

    public class Font
    {
        private readonly Range _range;

        internal Font(Range range)
        {
            _range = range;
        }

        public string Name
        {
            set { _range.Areas.ForEach(a => a.Style.Font.FontName = value); }
        }

        public double Size
        {
            set { _range.Areas.ForEach(a => a.Style.Font.FontSize = value); }
        }
    }

    public class Interior
    {
        private readonly Range _range;

        internal Interior(Range range)
        {
            _range = range;
        }

        /// <summary>
        /// The fill colour as an OLE colour, 0x00BBGGRR.
        /// </summary>
        public int Color
        {
            set
            {
                var color = XLColor.FromArgb(value & 0xFF, (value >> 8) & 0xFF, (value >> 16) & 0xFF);
                _range.Areas.ForEach(a => a.Style.Fill.BackgroundColor = color);
            }
        }
    }

    /// <summary>
    /// The data validation of a range.
    /// </summary>
    public class Validation
    {
        private readonly Range _range;
        private List<IXLDataValidation> _rules = new List<IXLDataValidation>();

        internal Validation(Range range)
        {
            _range = range;
        }

        /// <summary>
        /// Removes every validation rule that reaches into the range.
        /// </summary>
        public void Delete()
        {
            foreach (var area in _range.Areas)
                area.Worksheet.DataValidations.Delete(rule => rule.Ranges.Any(r => r.Intersects(area)));
            _rules.Clear();
        }

        /// <summary>
        /// Adds a list of allowed values, given as one text with the culture's list separator
        /// between them, as Excel takes it.
        /// </summary>
        public void Add(XlDVType Type, XlDVAlertStyle AlertStyle, XlFormatConditionOperator Operator, string Formula1)
        {
            var list = Formula1.Replace(CultureInfo.CurrentCulture.TextInfo.ListSeparator, ",");
            foreach (var area in _range.Areas)
            {
                var rule = area.CreateDataValidation();
                rule.List("\"" + list + "\"");
                rule.ErrorStyle = XLErrorStyle.Stop;
                _rules.Add(rule);
            }
        }

        public bool IgnoreBlank
        {
            set { _rules.ForEach(r => r.IgnoreBlanks = value); }
        }

        public bool InCellDropdown
        {
            set { _rules.ForEach(r => r.InCellDropdown = value); }
        }
    }
}
