/*
 * Describes one spreadsheet column: the attribute name it maps to, its header text and colour, an
 * optional format and an optional list of allowed values. A filter string unlocks the column for
 * editing and defines those values, each pairing a stored name with the alias shown in the sheet.
 * GetDisplayAlias and GetNameFromAlias translate between the two.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Flare_Target_Spreadsheets.Model.Sheets
{
    public class SheetColumn
    {
        /// <summary>
        /// Columns start locked; only a filter string unlocks them.
        /// </summary>
        public bool             IsLocked { get; set; } = true;
        public string           Name { get; private set; }
        public string           Header { get; private set; }
        public Color?           HeaderColor { get; private set; }
        public string           Format { get; set; }
        public List<string>     FilterStrings { get; private set; }
        public string           FilterString { get; private set; }
        List<(string, string)>  _filterOptions;

        private SheetColumn(string name, string header, string filterString, Color? color)
        {
            Name = name;
            Header = header;
            if (filterString != null)
            {
                SetFilter(filterString);
                IsLocked = false;
            }

            if (color != null) HeaderColor = color;
            // An explicit colour wins; otherwise locked columns get the info colour and editable
            // ones the editable colour. The RGB constructor without a filter therefore makes a
            // locked column with its own colour.
            if (HeaderColor == null) HeaderColor = IsLocked ? COLOR_COLUMN_INFO : COLOR_COLUMN_EDITABLE;
        }
        public SheetColumn(string name, string header, string filterString, int R, int G, int B) : this(name, header, filterString, Color.FromArgb(R, G, B)) { }
        public SheetColumn (string name, string header, int R, int G, int B) : this(name, header, null, R, G, B) { }
        public SheetColumn(string name, string header, string filterString) : this(name, header, filterString, null) { }
        public SheetColumn(string name, string header) : this(name, header, null) { }
        /// <summary>
        /// Unknown names, and every name on a column without options, come back unchanged; if a
        /// name appears twice, the first alias wins.
        /// </summary>
        public string   GetDisplayAlias (string name)
        {
            if (_filterOptions == null) return name;
            foreach ((string origin, string alias) in _filterOptions)
            {
                if (origin == name) return alias;
            }
            return name;
        }
        /// <summary>
        /// Reverse of GetDisplayAlias: "Yes" on a boolean column gives "true", and text that is not
        /// among the aliases is returned as is.
        /// </summary>
        public string   GetNameFromAlias (string alias)
        {
            if (_filterOptions == null) return alias;
            foreach ((string origin, string alias_) in _filterOptions)
            {
                if (alias_ == alias) return origin;
            }
            return alias;
        }

        private void    SetFilter(string filterString)
        {
            FilterString = filterString;
            // "boolean" gives fixed options, including an empty value shown as empty.
            if (filterString.Equals("boolean"))
            {
                AddFilterOption("true", "Yes");
                AddFilterOption("false", "No");
                AddFilterOption("", "");
                return;
            }
            // "string" and "int" add no options, so FilterStrings stays null and both alias
            // lookups pass values through.
            if (filterString.Equals("string") || filterString.Equals("int")) return;

            // Otherwise a comma list of name or name/alias: "a/Alpha,b" gives (a, Alpha) and (b,
            // b), with FilterStrings ["Alpha", "b"]. Parts are not trimmed, and anything after a
            // second slash is ignored.
            string[] filterStringSeparated = filterString.Split(',');
            foreach (string option in filterStringSeparated)
            {
                string[] parsed = option.Split('/');
                string name = parsed[0];
                string alias = name;
                if (parsed.Length >= 2) alias = parsed[1];
                AddFilterOption(name, alias);
            }
        }
        private void    AddFilterOption(string name, string alias)
        {
            // FilterStrings holds the aliases, the values shown in the sheet, in the order given.
            if (FilterStrings == null)      FilterStrings = new List<string>();
            if (_filterOptions == null)     _filterOptions = new List<(string, string)>();
            FilterStrings.Add(alias);
            _filterOptions.Add((name, alias));
        }
        /// <summary>
        /// Static initializers run before any instance constructor, so these are set when the
        /// constructor reads them.
        /// </summary>
        private static Color COLOR_COLUMN_EDITABLE = Color.FromArgb(132, 245, 83);
        private static Color COLOR_COLUMN_INFO = Color.FromArgb(255, 238, 153);
    }
}
