/*
 * Holds one spreadsheet row as strings, one per column of the list a subclass supplies, and moves
 * values between the row and XML element attributes. Columns are built lazily: GetAllColumns asks
 * EnquireAllColumns and calls BuildAllColumns when it returns null. AddColumn appends a column and
 * records its index by name in the subclass's map. Values pass through Set, which stores empty as
 * null, and are translated between stored names and display aliases when they are compared with a
 * node or written to it.
 */
using Flare_Target_Spreadsheets.Model.Targets;
using System;
using System.Collections.Generic;
using System.Xml;
using Flare_Target_Spreadsheets.Util;

namespace Flare_Target_Spreadsheets.Model.Sheets
{
    public abstract class SheetRow
    {
        protected string[] cells;

        /// <summary>
        /// Calls the subclass's overrides before the subclass constructor body runs, so their
        /// column storage must not depend on that body.
        /// </summary>
        public SheetRow ()
        {
            cells = new string[GetAllColumns().Count];
        }
        public SheetRow(object[,] vals, int rowI)
        {
            List<SheetColumn> columns = GetAllColumns();
            cells = new string[columns.Count];
            for(int i = 0; i < columns.Count; ++i)
            {
                // Cell i comes from column i + 1 of vals, so the array's columns are read as
                // 1-based, while rowI is used as given.
                object val = vals[rowI, i + 1];
                Set(i, val);
            }
        }

        public abstract void InsertTargetInfoFrom(Target target);
        protected abstract List<SheetColumn>    EnquireAllColumns();
        protected abstract void                 BuildAllColumns();
        protected abstract StorageMap<string, int>   GetCellIndicesMap();

        public object[] GetContents()
        {
            object[] res = new object[cells.Length];
            for(int i = 0; i < res.Length; ++i)
            {
                // Columns without a Format get a leading apostrophe, which spreadsheets take as a
                // mark to keep the value as text; a null cell becomes just "'".
                if (GetAllColumns()[i].Format == null) res[i] = "'" + cells[i];
                else res[i] = cells[i];
            }
            return res;
        }

        public void     AddChangeTag(string text)
        {
            // Needs a column named "change" in the subclass's index map.
            Set("change", text);
        }
        public void     AddChangeTag(EntryChange.Type type)
        {
            AddChangeTag(type.ToString());
        }
        internal void   AddAttentionTag()
        {
            AddChangeTag("Attention");
        }
        public string   Get(string propertyName)
        {
            return Get(GetCellIndexByName(propertyName));
        }
        public string   Get(int columnIndex)
        {
            return cells[columnIndex];
        }
        public void     Set(string columnName, object value)
        {
            Set(GetCellIndexByName(columnName), value);
        }
        protected void  Set (int columnIndex, object value)
        {
            string strVal = null;
            if (value != null) strVal = value.ToString();

            // Empty strings are stored as null, so Get never returns "" and SaveDataToNode treats
            // both alike.
            if (strVal == null || strVal == "") cells[columnIndex] = null;
            else cells[columnIndex] = strVal;
        }
        /// <summary>
        /// Returns (cell, attribute alias) when they differ and (null, null) when the attribute is
        /// missing or matches: a boolean attribute "true" against cell "No" gives ("No", "Yes").
        /// </summary>
        protected (string, string)   GetCellChangeFromNode (int columnIndex, XmlElement node)
        {
            SheetColumn column = GetAllColumns()[columnIndex];
            if (!node.HasAttribute(column.Name)) return (null, null);

            string originText = node.GetAttribute(column.Name);
            string currentText = Get(columnIndex);
            string translatedAlias = column.GetDisplayAlias(originText);

            if (currentText == translatedAlias) return (null, null);
            return (currentText, translatedAlias);
        }
        protected void  SaveDataToNode (XmlElement node, int columnIndex)
        {
            // An empty cell writes nothing, so any old attribute stays unless the node was cleared
            // first.
            if (Get(columnIndex) == null) return;

            SheetColumn column = GetAllColumns()[columnIndex];
            // Writes the stored name, not the alias shown in the sheet.
            node.SetAttribute(column.Name, column.GetNameFromAlias(Get(columnIndex)));
            ProgramProcess.IncrementStatus(ProgramProcess.Step.Settings, 1);
        }
        protected void  ClearNodeAttributes (XmlElement node)
        {
            node.RemoveAllAttributes();
        }
        protected void  ClearNodeAttributes (XmlElement parentNode, string childNodeName)
        {
            // childNodeName is used as an XPath query; if nothing matches, nothing is cleared.
            XmlElement node = (XmlElement)parentNode.SelectSingleNode(childNodeName);
            if (node != null) ClearNodeAttributes(node);
        }
        public List<SheetColumn>    GetAllColumns ()
        {
            if (EnquireAllColumns() == null) BuildAllColumns();
            return EnquireAllColumns();
        }
        protected int               GetCellIndexByName(string name)
        {
            return GetCellIndicesMap().Get(name);
        }
        protected void              AddColumn(SheetColumn column)
        {
            GetAllColumns().Add(column);
            // The index is the list position after adding, so columns must be added only through
            // here to keep the list and the map in step.
            GetCellIndicesMap().Put(column.Name, GetAllColumns().Count - 1);
        }
    }
}
