using System;
using System.Collections.Generic;
using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Util;

namespace Flare_Target_Spreadsheets.Model.Targets {

	/// <summary>
	/// An entry in a tags spreadsheet.
	/// </summary>
	public class TagEntry : SheetRow {

		// Read-only.
		private static List<SheetColumn> ALL_COLUMNS = null;

		// Read-only.
		private static StorageMap<string, int> COLUMN_INDEX_BY_NAME = new StorageMap<string, int>(false);

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TagEntry() : base() {

		}

		/// <summary>
		/// A constructor with the given information.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="tag">The tag.</param>
		/// <param name="comment">The comment.</param>
		public TagEntry(Target target, string tag, string comment) : base() {
			// Every new tag row starts as "Not Set", the same state given to a blank status read
			// from a sheet.
			Set("outputfile", target.OutputFile);
			Set("targetlanguage", target.TargetLanguage);
			Set("tag", tag);
			Set("status", "Not Set");
			Set("comment", comment);
			Set("origin", target.OriginName);
			Set("target", target.FilePath);
		}

		/// <summary>
		/// A constructor with the given values.
		/// </summary>
		/// <param name="vals">The values.</param>
		/// <param name="rowI">The row index in the Excel spreadhseet.</param>
		public TagEntry(object[,] vals, int rowI) : base(vals, rowI) {

			// If the status is empty then set it to 'Not Set'.
			if (Get("status") == null)
				Set("status", "Not Set");
		}

		/// <summary>
		/// Inserts target information into the current entry from a target.
		/// </summary>
		/// <param name="target">The target.</param>
		public override void InsertTargetInfoFrom(Target target) {

			// Get info from target.
			Set("origin", target.OriginName); 
			// "type" is set here but not in the other constructor, so rows built from a target and
			// tag leave it empty until this runs.
			Set("targetlanguage", target.TargetLanguage);
			Set("type", target.Type);
			Set("target", target.FilePath); 
			Set("outputfile", target.OutputFile); 
		}

		/// <summary>
		/// Converts to string.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString() {
			return string.Format("TAG-ENTRY[{0} - {1}: {2}]", Get("target"),
				Get("tag"), Get("status"));
		}




		/// <summary>
		/// Enquires the columns.
		/// </summary>
		/// <returns>The columns.</returns>
		protected override List<SheetColumn> EnquireAllColumns() {
			// Static list shared by all tag entries.
			return ALL_COLUMNS;
		}

		/// <summary>
		/// Returns the indices map.
		/// </summary>
		/// <returns>The map.</returns>
		protected override StorageMap<string, int> GetCellIndicesMap() {
			// The map is shared by every TagEntry instance.
			return COLUMN_INDEX_BY_NAME;
		}

		/// <summary>
		/// Builds all columns.
		/// </summary>
		override protected void BuildAllColumns() {
			
			// Initialize the list.
			ALL_COLUMNS = new List<SheetColumn>();

			// Add columns.
			AddColumn(new SheetColumn("status", "Status", "exclude/Exclude,include/Include,notset/Not Set"));
			// Status is listed first; its values take the form value/label, and "Not Set" is used
			// as a stored value elsewhere rather than the "notset" key.
			AddColumn(new SheetColumn("tag", "Tag"));
			AddColumn(new SheetColumn("comment", "Comment"));
			AddColumn(new SheetColumn("change", "Change", "string", 200, 255, 176));
			AddColumn(new SheetColumn("notes", "TW Notes", "string", 200, 255, 176));
			AddColumn(new SheetColumn("targetlanguage", "Target Language"));
			AddColumn(new SheetColumn("target", "Target File"));
			AddColumn(new SheetColumn("origin", "Base Folder"));
			AddColumn(new SheetColumn("outputfile", "Output File"));
			AddColumn(new SheetColumn("type", "Type"));
		}
	}
}
