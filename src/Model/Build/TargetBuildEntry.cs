/*
 * Describes one spreadsheet row listing a Flare target and whether to build it. Its six columns
 * live in static fields shared by every row, and the base SheetRow reaches them through the
 * overridden accessors.
 */
using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Model.Targets;
using Flare_Target_Spreadsheets.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Flare_Target_Spreadsheets.Model.Build
{
    public class TargetBuildEntry : SheetRow
    {
        static List<SheetColumn> ALL_COLUMNS;
        static StorageMap<string, int> COLUMN_INDEX_BY_NAME = new StorageMap<string, int>(false);

        public TargetBuildEntry() : base()
        {

        }

        public TargetBuildEntry(Target target) : this()
        {
            Set("build", "No");
        }

        public TargetBuildEntry(object[,] vals, int rowI) : base(vals, rowI)
        {
            // Rows read from a sheet with an empty build cell default to "No", as new rows do, so
            // every row carries a build value.
            if (Get("build") == null)
                Set("build", "No");
        }

        public override void InsertTargetInfoFrom(Target target)
        {
            Set("origin", target.OriginName);
            Set("targetlanguage", target.TargetLanguage);
            Set("type", target.Type);
            Set("target", target.FilePath);
            Set("outputfile", target.OutputFile);
        }

        protected override List<SheetColumn> EnquireAllColumns()
        {
            return ALL_COLUMNS;
        }

        protected override StorageMap<string, int> GetCellIndicesMap()
        {
            return COLUMN_INDEX_BY_NAME;
        }


        protected override void BuildAllColumns()
        {
            // Each call replaces the shared list, so every instance sees the columns from the
            // latest call; the first names given are the keys that Get, Set and
            // InsertTargetInfoFrom use.
            ALL_COLUMNS = new List<SheetColumn>();
            AddColumn(new SheetColumn("build", "Build Target", "Yes/Yes,No/No"));
            AddColumn(new SheetColumn("outputfile", "Output File"));
            AddColumn(new SheetColumn("targetlanguage", "Target Language"));
            AddColumn(new SheetColumn("target", "Target File"));
            AddColumn(new SheetColumn("origin", "Base Folder"));
            AddColumn(new SheetColumn("type", "Type"));
        }
    }
}
