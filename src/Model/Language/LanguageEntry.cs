using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Util;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Flare_Target_Spreadsheets.Model.Language {

	/// <summary>
	/// An entry that contains information about a target entry.
	/// </summary>
	public class LanguageEntry : TargetXmlEntry {

		// Read-only.
		private static List<SheetColumn>    ALL_COLUMNS         = null;

		// Read-only.
		private static StorageMap<string, int> COLUMN_INDEX_BY_NAME = new StorageMap<string, int>(false);

		/// <summary>
		/// Default constructor.
		/// </summary>
		public LanguageEntry() : base() {

		}

		/// <summary>
		/// A constructor with the given values.
		/// </summary>
		/// <param name="vals">The values for the entry.</param>
		/// <param name="rowI">The row index in the spreadsheet.</param>
		public LanguageEntry(object[,] vals, int rowI) : base(vals, rowI) {

		}

		/// <summary>
		/// Loads changes.
		/// </summary>
		/// <param name="catapultTargetNode">The target node.</param>
		/// <returns>The changes.</returns>
		public override List<EntryChange> LoadChangesFrom(XmlElement catapultTargetNode) {
			
			// Create a list to store the changes.
			List<EntryChange> changes = new List<EntryChange>();

			// Get change for target language.
			int targLangIndex = GetCellIndexByName("TargetLanguage");
			// "TargetLanguage" must match the column name exactly, since LanguageEntry uses
			// different casing from the "targetlanguage" key used elsewhere.
			EntryChange change = LoadChangeFrom(catapultTargetNode, targLangIndex, "Language Setting");

			// If it's not null.
			if (change != null) {
				// Only a non-null change is added, so an unchanged language gives an empty list.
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

			// Save data for the target language.
			int targLangIndex = GetCellIndexByName("TargetLanguage");
			// Only the language value is written; the other columns are for display or review.
			SaveDataToNode(catapultTargetNode, targLangIndex);
		}

		/// <summary>
		/// Inserts general target information from the given target.
		/// </summary>
		/// <param name="target">The target.</param>
		public override void InsertTargetInfoFrom(Targets.Target target) {
			
			// Set the target information.
			Set("type", target.Type);
			// No column named "type" is missing here, so all three keys match columns built below.
			Set("target", target.FilePath);
			Set("origin", target.OriginName);
		}

		/// <summary>
		/// Converts to string.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString() {
			// The number shown is the column index of "target", not the target path.
			return string.Format("LANGUAGE-ENTRY[{0}]", GetCellIndexByName("target"));
		}




		/// <summary>
		/// Enquires the columns.
		/// </summary>
		/// <returns>The columns.</returns>
		protected override List<SheetColumn> EnquireAllColumns() {
			// Static list shared by all language entries; it stays null until BuildAllColumns
			// runs.
			return ALL_COLUMNS;
		}

		/// <summary>
		/// Returns the indices map.
		/// </summary>
		/// <returns>The map.</returns>
		protected override StorageMap<string, int> GetCellIndicesMap() {
			// The map is shared by every LanguageEntry instance.
			return COLUMN_INDEX_BY_NAME;
		}

		/// <summary>
		/// Builds all columns.
		/// </summary>
		protected override void BuildAllColumns() {
			
			// Initalize the list of all columns.
			ALL_COLUMNS = new List<SheetColumn>();

			// Add columns.
			AddColumn(new SheetColumn("TargetLanguage", "Target Language", 
				"aa,ab,af,ak,am,an,ar,ar-ae,ar-bh,ar-dz,ar-eg,ar-iq,ar-jo,ar-kw,ar-lb,ar-ly,ar-ma,ar-om,ar-qa,ar-sa,ar-sy,ar-tn,ar-ye,as,av,ay,az,ba,be,bg,bh,bi,bm,bn,bn-bd,bn-in,bo,br,bs,ca,ce,ch,co,cr,cs,cv,cy-gb,da,da-dk,de,de-at,de-ch,de-de,de-li,de-lu,dv,dv-mv,dz,ee,el,en,en-au,en-bz,en-ca,en-gb,en-ie,en-jm,en-nz,en-ph,en-tt,en-us,en-za,en-zw,eo,es,es-ar,es-bo,es-cl,es-co,es-cr,es-do,es-ec,es-es,es-gt,es-hn,es-mx,es-ni,es-pa,es-pe,es-pr,es-py,es-sv,es-ve,et,eu,fa,ff,fi,fil-ph,fj,fo,fr,fr-be,fr-ca,fr-ch,fr-fr,fr-lu,fy,ga-ie,gd,gl,gn,gu,gv,ha,he,he-il,hi,ho,ht,hu,hy,hz,id,ig,ii,ii-cn,ik,io,is,it,it-ch,it-it,iu,ja,ja-ja,jv,ka,kg,ki,kj,kk,kl,km,km-kh,kn,ko,ko-kr,kr,ks,ku,kv,kw,ky,la,lb,lg,li,ln,lo,lt,lu,lv,mg,mh,mi,mk,ml,mn,mr,ms,mt-mt,my,na,nb-no,nd,ne,ng,nl,nl-be,nl-nl,nn-no,no,no-no,nr,nv,ny,oc,oj,om,or,os,pa,pi,pl,ps,pt,pt-br,pt-pt,qu,rm,rn,ro,ro-mo,ro-ro,ru,ru-mo,ru-ru,rw,sa,sc,sd,se,sg,si,sk,sl,sm,sn,so,sq,sr,ss,st,su,sv,sv-fi,sv-se,sw,ta,te,tg,th,ti,tk,tl,tn,to,tr,ts,tt,tw,ty,ug,uk,ur,uz,vi,wa,wo,xh,yi,yo,za,zh-cn,zh-hk,zh-mo,zh-sg,zh-tw,zu"));
			// Target Language is added first, so it takes column index 0 ahead of the editable
			// note columns.
			AddColumn(new SheetColumn("change", "Change", "string", 200, 255, 176));
			AddColumn(new SheetColumn("notes", "TW Notes", "string", 200, 255, 176));
			AddColumn(new SheetColumn("target", "Target File"));
			AddColumn(new SheetColumn("origin", "Base Folder"));
			// "type" is the last column and is filled by InsertTargetInfoFrom.
			AddColumn(new SheetColumn("type", "Type"));
		}
	}
}
