using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Util;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Flare_Target_Spreadsheets.Model.General {

	/// <summary>
	/// An entry that contains information about a target entry.
	/// </summary>
	public class GeneralEntry : TargetXmlEntry {

		// Read-only.
		private static List<SheetColumn>    ALL_COLUMNS         = null;
		
		// Read-only.
		private static StorageMap<string, int> COLUMN_INDEX_BY_NAME = new StorageMap<string, int>(false);

		/// <summary>
		/// Default constructor.
		/// </summary>
		public GeneralEntry() : base() {

		}

		/// <summary>
		/// A constructor with the given values.
		/// </summary>
		/// <param name="vals">The values for the entry.</param>
		/// <param name="rowI">The row index in the spreadsheet.</param>
		public GeneralEntry(object[,] vals, int rowI) : base(vals, rowI) {
			
		}

		/// <summary>
		/// Loads changes.
		/// </summary>
		/// <param name="catapultTargetNode">The target node.</param>
		/// <returns>The changes.</returns>
		public override List<EntryChange> LoadChangesFrom(XmlElement catapultTargetNode) {
			
			// Create a list to store the changes.
			List<EntryChange> changes = new List<EntryChange>();

			// Get change for output file.
			int outputIndex = GetCellIndexByName("OutputFile");
			// Output File is the only setting this sheet reads back from the target node.
			EntryChange change = LoadChangeFrom(catapultTargetNode, outputIndex, "General Setting");

			// If it's not null.
			if (change != null) {
				// A null result means there is nothing to report for this entry.
				changes.Add(change);
			}
	
			// Return the changes.
			return changes;
		}

		/// <summary>
		/// Saves data to node.
		/// </summary>
		/// <param name="catapultTargetNode">The target node.</param>
		/// <param name="doc">The XML document.</param>
		public override void SaveDataTo(XmlDocument doc, XmlElement catapultTargetNode) {

			// Save data for the output file.
			int outputIndex = GetCellIndexByName("OutputFile");
			// Only the output file is written back; the remaining columns are context for the
			// reviewer.
			SaveDataToNode(catapultTargetNode, outputIndex);
		}

		/// <summary>
		/// Inserts general target information from the given target.
		/// </summary>
		/// <param name="target">The target.</param>
		public override void InsertTargetInfoFrom(Targets.Target target) {
			
			// Set the target information.
			Set("TargetLanguage", target.TargetLanguage);
			// "TargetLanguage" here matches this class's column name, which differs in case from
			// the key in PDFOptionsEntry and TagEntry.
			Set("type", target.Type);
			Set("target", target.FilePath);
			Set("origin", target.OriginName);
		}

		/// <summary>
		/// Converts to string.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString() {
			// The number shown is the column index of "target", not its value.
			return string.Format("GENERAL-ENTRY[{0}]", GetCellIndexByName("target"));
		}




		/// <summary>
		/// Enquires the columns.
		/// </summary>
		/// <returns>The columns.</returns>
		protected override List<SheetColumn> EnquireAllColumns() {
			// Static list shared by all general entries.
			return ALL_COLUMNS;
		}

		/// <summary>
		/// Returns the indices map.
		/// </summary>
		/// <returns>The map.</returns>
		protected override StorageMap<string, int> GetCellIndicesMap() {
			// The map is shared by every GeneralEntry instance.
			return COLUMN_INDEX_BY_NAME;
		}

		/// <summary>
		/// Builds all columns.
		/// </summary>
		protected override void BuildAllColumns() {
			
			// Initalize the list of all columns.
			ALL_COLUMNS = new List<SheetColumn>();

			// Add columns.
			AddColumn(new SheetColumn("OutputFile", "Output File", "string"));
			// Output File comes first so the editable value sits at index 0.
			AddColumn(new SheetColumn("change", "Change", "string", 200, 255, 176));
			AddColumn(new SheetColumn("notes", "TW Notes", "string", 200, 255, 176));
			AddColumn(new SheetColumn("TargetLanguage", "Target Language"));
			AddColumn(new SheetColumn("target", "Target File"));
			AddColumn(new SheetColumn("origin", "Base Folder"));
			AddColumn(new SheetColumn("type", "Type"));
		}
	}
}
