using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Util;
using System.Collections.Generic;
using System.Xml;

namespace Flare_Target_Spreadsheets.Model
{
    /// <summary>
    /// Represents an entry that is read from or written to an XML document.
    /// </summary>
    public abstract class TargetXmlEntry : SheetRow
    {
        /// <summary>
        /// Abstract implementation of a data recipient that loads data changes from an XmlElement.
        /// </summary>
        public abstract List<EntryChange> LoadChangesFrom(XmlElement catapultTargetNode);

        /// <summary>
        /// Abstract implementation of a data donator that passes down data to be stored in an XmlElement.
        /// </summary>
        public abstract void SaveDataTo(XmlDocument doc, XmlElement catapultTargetNode);

        public TargetXmlEntry() : base() { }

        public TargetXmlEntry(object[,] vals, int rowI) : base(vals, rowI) { }

        /// <summary>
        /// Attempts to load a change from an XmlElement.
        /// </summary>
        /// <param name="columnIndex">The column index as defined within catapult.</param>
        protected EntryChange LoadChangeFrom(XmlElement node, int columnIndex, string changeCategory)
        {
            // A missing node means the entry has no stored data for this column, so no change is
            // reported.
            if (node == null) { return null; }
            var changes = GetCellChangeFromNode(columnIndex, node);
            // If there is no change, return.
            if (changes.Item1 == null && changes.Item2 == null) { return null; }
            // Depends on the column list being built already and on columnIndex being in range.
            var columnName = GetAllColumns()[columnIndex].Name;
            return new EntryChange(changeCategory, null, null, columnName, changes.Item1, changes.Item2);
        }

        /// <summary>
        /// Stores the entry's data into an XmlElement.
        /// </summary>
        /// <param name="doc">The working XmlDocument.</param>
        /// <param name="parentNode">The parent XmlElement of the node to store the entry's data in.</param>
        /// <param name="childNodeName">The name of the node to store the entry's data in.</param>
        /// <param name="columnIndex">The column index as defined within Flare catapult.</param>
        protected void SaveDataToNode(XmlDocument doc, XmlElement parentNode, string childNodeName, int columnIndex)
        {
            // Reuses an existing child node of this name, so saving twice updates one node instead
            // of adding duplicates.
            var node = (XmlElement)parentNode.SelectSingleNode(childNodeName);
            if (node == null)
            {
                node = doc.CreateElement(childNodeName);
                parentNode.AppendChild(node);
            }
            SaveDataToNode(node, columnIndex);
        }
    }
}
