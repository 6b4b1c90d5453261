using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Util;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Flare_Target_Spreadsheets.Model.PDFOptions {

	/// <summary>
	/// An entry that contains information about a target entry.
	/// </summary>
	public class PDFOptionsEntry : TargetXmlEntry {

		// Read-only.
		private static (int, int)   PDF_INDEX_INTERVAL          = (5, 28);
		/// <summary>
		/// Both intervals are overwritten by BuildAllColumns with indices counted from the columns
		/// added before them, so these initial values only hold until the columns are built.
		/// </summary>
		private static (int, int)   DOC_INDEX_INTERVAL          = (29, 32);
		/// <summary>
		/// Shared by every PDFOptionsEntry and replaced by BuildAllColumns; EnquireAllColumns
		/// returns null until that has run.
		/// </summary>
		private static List<SheetColumn>    ALL_COLUMNS         = null;

		// Read-only.
		private static StorageMap<string, int> COLUMN_INDEX_BY_NAME = new StorageMap<string, int>(false);

		/// <summary>
		/// Returns the amount of options.
		/// </summary>
		private static int OPTIONS_COUNT {
			// Both intervals are inclusive, so each adds one; with the initial values this is 24 +
			// 4 = 28.
			get {
				return PDF_INDEX_INTERVAL.Item2 - PDF_INDEX_INTERVAL.Item1 + 1 +
					 (DOC_INDEX_INTERVAL.Item2 - DOC_INDEX_INTERVAL.Item1 + 1);
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PDFOptionsEntry() : base() {

		}

		/// <summary>
		/// A constructor with the given values.
		/// </summary>
		/// <param name="vals">The values for the entry.</param>
		/// <param name="rowI">The row index in the spreadsheet.</param>
		public PDFOptionsEntry(object[,] vals, int rowI) : base(vals, rowI) {
			
		}

		/// <summary>
		/// Loads changes.
		/// </summary>
		/// <param name="catapultTargetNode">The node.</param>
		/// <returns>The changes.</returns>
		public override List<EntryChange> LoadChangesFrom(XmlElement catapultTargetNode) {

			// Create a list to store the changes.
			List<EntryChange> changes = new List<EntryChange>();

			// Get the pdf node.
			XmlElement pdfNode = (XmlElement) catapultTargetNode.SelectSingleNode("PDF");

			// Go through all of the pdf options.
			for (int i = PDF_INDEX_INTERVAL.Item1; i <= PDF_INDEX_INTERVAL.Item2; i++) {
					
				// Load the change.
				EntryChange change = LoadChangeFrom(pdfNode, i, "PDF Option");

				// If it's not null.
				if (change != null) {
					// A null result is skipped, so the list holds only options whose value
					// produced a change.
					changes.Add(change);
				}
			}

			// Get the document properties node.
			XmlElement docNode = (XmlElement) catapultTargetNode.SelectSingleNode("DocumentProperties");

			// Go through all of the document properties.
			for (int i = DOC_INDEX_INTERVAL.Item1; i <= DOC_INDEX_INTERVAL.Item2; i++) {

				// Load the change.
				EntryChange change = LoadChangeFrom(docNode, i, "PDF Option");

				// If it's not null.
				if (change != null) {
					// Document properties are reported under the same "PDF Option" label as the
					// PDF settings.
					changes.Add(change);
				}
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

			// Clear the node attributes.
			ClearNodeAttributes(catapultTargetNode, "PDF");
			
			// Go through all of the PDF options.
			for (int i = PDF_INDEX_INTERVAL.Item1; i <= PDF_INDEX_INTERVAL.Item2; i++) {

				// Save the data.
				SaveDataToNode(doc, catapultTargetNode, "PDF", i);
			}

			// Clear the node attributes.
			ClearNodeAttributes(catapultTargetNode, "DocumentProperties");

			// Go through all of the document properties.
			for (int i = DOC_INDEX_INTERVAL.Item1; i <= DOC_INDEX_INTERVAL.Item2; i++) {
				// The attributes of this node were cleared just above, so only values written in
				// this loop remain.
				SaveDataToNode(doc, catapultTargetNode, "DocumentProperties", i);
			}
		}

		/// <summary>
		/// Inserts general target information from the given target.
		/// </summary>
		/// <param name="target">The target.</param>
		public override void InsertTargetInfoFrom(Targets.Target target) {
			
			// Set the target information.
			Set("origin", target.OriginName);
			// These keys must match column names added in BuildAllColumns, which use lowercase
			// here.
			Set("targetlanguage", target.TargetLanguage);
			Set("target", target.FilePath);
		}

		/// <summary>
		/// Converts to string.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString() {
			// The number shown is the column index of "target", not a row or a file path, and is
			// the same for every PDF entry.
			return string.Format("PDF-ENTRY[{0}]", GetCellIndexByName("target"));
		}




		/// <summary>
		/// Enquires the columns.
		/// </summary>
		/// <returns>The columns.</returns>
		protected override List<SheetColumn> EnquireAllColumns() {
			// Returns the shared static list, so every instance sees the same columns in the same
			// order.
			return ALL_COLUMNS;
		}

		/// <summary>
		/// Returns the indices map.
		/// </summary>
		/// <returns>The map.</returns>
		protected override StorageMap<string, int> GetCellIndicesMap() {
			// The name-to-index map is static and shared by all PDF entries.
			return COLUMN_INDEX_BY_NAME;
		}

		/// <summary>
		/// Builds all columns.
		/// </summary>
		protected override void BuildAllColumns() {

			// Initalize the list of all columns.
			ALL_COLUMNS = new List<SheetColumn>();

			// Add columns.
			AddColumn(new SheetColumn("change", "Change", "string", 200, 255, 176));
			// The three numbers after the type are passed identically to both editable columns,
			// marking them apart from the read-only target columns.
			AddColumn(new SheetColumn("notes", "TW Notes", "string", 200, 255, 176));
			AddColumn(new SheetColumn("targetlanguage", "Target Language"));
			AddColumn(new SheetColumn("target", "Target File"));
			AddColumn(new SheetColumn("origin", "Base Folder"));

			// Set PDF options start.
			PDF_INDEX_INTERVAL.Item1 = GetAllColumns().Count;

			// Add columns.
			AddColumn(new SheetColumn("DownsampleImages", "Downsample images above threshold", "boolean"));
			// From here to RestrictCopying, each column name is used as a node attribute name, so
			// reordering or inserting columns moves the PDF interval.
			AddColumn(new SheetColumn("ImagePPIThreshold", "Pixels per inch", "int"));
			AddColumn(new SheetColumn("ImageCompression", "Compression", "JPEG/JPEG,Automatic/Automatic"));
			AddColumn(new SheetColumn("JPEGQuality", "JPEG Quality", "10/Minimum,50/Low,75/Medium,90/High,100/Maximum"));
			AddColumn(new SheetColumn("ShowUsedBookmarks", "Include non-TOC bookmarks in the bookmarks pane", "boolean"));
			AddColumn(new SheetColumn("ConvertBookmarks", "Create named destinations for bookmarks", "boolean"));
			AddColumn(new SheetColumn("CropAndRegistrationMarks", "Include Crop and Registration Marks", "boolean"));
			AddColumn(new SheetColumn("ConvertToCMYK", "Convert RGB Colors to CMYK", "boolean"));
			AddColumn(new SheetColumn("ConvertToBlackAndWhite", "Convert spot colors to black and white", "boolean"));
			AddColumn(new SheetColumn("Tagged", "Generate tagged PDF", "boolean"));
			// Entries take the form value/label, separated by commas; the part before the slash is
			// what the option holds.
			AddColumn(new SheetColumn("InitialMagnification", "Magnification", "0/Default,Actual/Actual Size,Fit/Fit Page,FitH/Fit Width,FitV/Fit Height,FitBH/Fit Visible,25/25%,50/50%,75/75%,100/100%,125/125%,150/150%,200/200%,400/400%,800/800%,1600/1600%,2400/2400%,3200/3200%,6400/6400%"));
			AddColumn(new SheetColumn("PageMode", "Navigation", "UseNone/Page Only,UseOutlines/Bookmarks Panel and Page"));
			AddColumn(new SheetColumn("PageLayout", "Page Layout", "null/null,SinglePage/Single Page,OneColumn/Single Page Continuos,TwoPageLeft/Two-Up (Facing),TwoPageRight/Two-Up (Cover Page),TwoColumnRight/Two-Up Continuous (Cover Page)"));
			AddColumn(new SheetColumn("TitleBar", "Title bar", "FileName/File Name,DocumentTitle/Document Title"));
			AddColumn(new SheetColumn("CollapsedBookmarks", "Collapsed bookmarks", "boolean"));
			AddColumn(new SheetColumn("FullScreen", "Open in full screen mode", "boolean"));
			AddColumn(new SheetColumn("RequireOpenPassword", "Require password to open", "boolean"));
			AddColumn(new SheetColumn("OpenPassword", "Open Password", "string"));
			// Passwords are ordinary string columns, so their values appear as plain text in the
			// sheet.
			AddColumn(new SheetColumn("RestrictPermissions", "Restrict permissions (Adobe Ac. 9.0+)", "boolean"));
			AddColumn(new SheetColumn("ModifyPassword", "Permissions password", "string"));
			AddColumn(new SheetColumn("Encryption", "Encryption Type", "40bit/40-bit (Adobe Ac. 3.0+),128bit/128-bit (Adobe Ac. 5.0+)"));
			AddColumn(new SheetColumn("RestrictPrinting", "Restrict Printing", "boolean"));
			AddColumn(new SheetColumn("RestrictEditing", "Restrict Editing", "boolean"));
			AddColumn(new SheetColumn("RestrictCopying", "Restrict Copying", "boolean"));
			
			// Set PDF options end.
			PDF_INDEX_INTERVAL.Item2 = GetAllColumns().Count - 1;

			// Set document properties intervals.
			DOC_INDEX_INTERVAL.Item1 = GetAllColumns().Count;

			// Add columns.
			AddColumn(new SheetColumn("Title", "Title", "string"));
			// The document-property interval starts right after the last PDF column, so a column
			// added between the two groups would fall into neither loop.
			AddColumn(new SheetColumn("Author", "Author", "string"));
			AddColumn(new SheetColumn("Subject", "Subject", "string"));
			AddColumn(new SheetColumn("Keywords", "Keywords", "string"));
			// Set last so the interval is inclusive of Keywords.
			DOC_INDEX_INTERVAL.Item2 = GetAllColumns().Count - 1;
		}
	}
}
