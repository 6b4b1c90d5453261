/*
 * ProjectContainer keeps a Flare project group and an Excel workbook in step. LoadSheet opens the
 * workbook and applies each tab's rows to the matching targets. GenerateSheet rewrites every tab
 * from the targets, SetChangeColumnsFiltered toggles filters on the "change" columns,
 * WriteToTargets saves the targets, and BuildTargets hands the marked targets to a TargetBuilder.
 * The members share _projectGroup and _sheetManipulator. SetProjectGroup must be called first, a
 * workbook must be loaded before GenerateSheet, SaveSheet follows GenerateSheet, and CloseSheet
 * releases the workbook. Each phase reports progress through ProgramProcess as SetTask with a step
 * count, one PerformStep per unit, then SetFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flare_Target_Spreadsheets.Model.Build;
using Flare_Target_Spreadsheets.Model.General;
using Flare_Target_Spreadsheets.Model.Language;
using Flare_Target_Spreadsheets.Model.PDFOptions;
using Flare_Target_Spreadsheets.Model.Projects;
using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Model.Targets;
using Flare_Target_Spreadsheets.Model.Variables;
using Flare_Target_Spreadsheets.Util;
using XlLineStyle = Microsoft.Office.Interop.Excel.XlLineStyle;

namespace Flare_Target_Spreadsheets.Model
{
    /// <summary>
    ///     A container for the project group and sheet manipulator.
    /// </summary>
    public class ProjectContainer
    {
        /// <summary>
        /// Together with _noTargetFoundEnd, marks the current run of consecutive sheet rows that
        /// matched no target, with -1 meaning no open run; LoadSheetTab extends it and
        /// PrintMissedEntries logs and resets it.
        /// </summary>
        private int _noTargetFoundStart  = -1;
        private int _noTargetFoundEnd    = -1;
        private ProjectGroup _projectGroup;

        /// <summary>
        /// Assigned by LoadSheet and SetChangeColumnsFiltered and set to null by CloseSheet;
        /// GenerateSheet, SaveSheet and GetRowCountInSheet dereference it directly, so one of the
        /// loading methods has to run before them.
        /// </summary>
        private ExcelManipulator _sheetManipulator;

        /// <summary>
        ///     The path to the Excel worksheet.
        /// </summary>
        public string SheetPath { get; set; }

        /// <summary>
        ///     The limit of rows per worksheet tab; if the size is 0 or negative, no trimming will occur.
        /// </summary>
        public int SheetRowLimit { get; set; }

        /// <summary>
        ///     The project origin file paths.
        /// </summary>
        /// 
        public IEnumerable<string> ProjectOrigins
        {
            // Reads straight through _projectGroup, so SetProjectGroup must have been called
            // before this property is used.
            get { return _projectGroup.ProjectOrigins; }
        }

        #region Target Manipulation

        ////////[ Target Manipulation ]////////

        /// <summary>
        ///     Locate all configured files relative to the initialized Flare project root paths.
        /// </summary>
        /// <param name="cleanup">Whether to cleanup invalid paths.</param>
        public void LocateFiles(bool cleanup)
        {
            _projectGroup.LocateFiles(cleanup);
        }

        /// <summary>
        ///     Begin loading all targets located in the initialized Flare project file paths.
        /// </summary>
        /// <param name="sourceLoad">Whether to load from the source if target directory path is not set.</param>
        /// <param name="sourceForce">Whether to directly load from the source.</param>
        public void LoadTargets(bool sourceLoad, bool sourceForce)
        {
            _projectGroup.Load(sourceLoad, sourceForce);
        }

        #endregion

        #region Sheet Loading

        ////////[ Sheet Loading ]////////

        /// <summary>
        ///     Load the Excel sheet and process its data into Flare projects and targets.
        /// </summary>
        public void LoadSheet()
        {
            // The group is cleared before the workbook is opened, so it is emptied even when no
            // sheet content is found.
            _projectGroup.Clear();

            // Six steps, one per tab loaded below; when the workbook has no content the total is
            // reset to a single "No sheet found" step.
            ProgramProcess.SetTask("Loading Excel Worksheets", 6);

            _sheetManipulator = new ExcelManipulator(SheetRowLimit);
            _sheetManipulator.AttemptLoad(SheetPath);

            if (_sheetManipulator.HasLoadedContent)
            {
                ProgramProcess.PerformStep("Build Configuration");
                // For each tab the first lambda builds a row object from the raw content array and
                // a row index, and the second applies that row to the target it matched.
                LoadSheetTab(
                    "Build Configuration",
                    (contents, row) => new TargetBuildEntry(contents, row),
                    (target, row) => target.SetBuildEntry(row as TargetBuildEntry)
                );

                ProgramProcess.PerformStep("Language");
                LoadSheetTab(
                    "Language",
                    (contents, row) => new LanguageEntry(contents, row),
                    (target, row) => target.SetLanguageOptions(row as LanguageEntry)
                );

                ProgramProcess.PerformStep("PDF Options");
                LoadSheetTab(
                    "PDF Options",
                    (contents, row) => new PDFOptionsEntry(contents, row),
                    (target, row) => target.SetPDFOptions(row as PDFOptionsEntry)
                );

                ProgramProcess.PerformStep("Variables");
                // Variables and Conditional Text add entries rather than set one, since these tabs
                // can hold several rows for one target (generation writes VariableEntries.Count
                // and TagEntries.Count rows per target).
                LoadSheetTab(
                    "Variables",
                    (contents, row) => new VariableEntry(contents, row),
                    (target, row) => target.ForceAddVariableEntry(row as VariableEntry)
                );
                
                ProgramProcess.PerformStep("Conditional Text");
                LoadSheetTab(
                    "Conditional Text",
                    (contents, row) => new TagEntry(contents, row),
                    (target, row) => target.ForceAddTagEntry(row as TagEntry)
                );

                ProgramProcess.PerformStep("General");
                LoadSheetTab(
                    "General",
                    (contents, row) => new GeneralEntry(contents, row),
                    (target, row) => target.SetGeneralOptions(row as GeneralEntry)
                );
            }
            else
            {
                ProgramProcess.SetTotalSteps(1);
                ProgramProcess.PerformStep("No sheet found");
            }

            ProgramProcess.SetFinished();

        }

        #endregion

        #region Sheet Generation

        ////////[ Sheet Generation ]////////

        /// <summary>
        ///     Generate the Excel sheet from the targets in the initialized Flare projects.
        /// </summary>
        public void GenerateSheet()
        {
            ProgramProcess.PrintStatus("Generating Excel file: \"" + SheetPath + "\"...");

            _sheetManipulator.PrepareForDataInsertion();
            // Recalculation stays off during the bulk writes below and is switched back on once
            // every tab has been written.
            _sheetManipulator.SetAutomaticCalculation(false);

            ProgramProcess.SetTask("Generating Excel Worksheets", 6);

            ////

            ProgramProcess.PerformStep("Build Configuration");
            // The last lambda gives the number of rows each target contributes to this tab;
            // MarkSourceProjects uses it to find each anchor target's rows, so it has to agree
            // with the rows the entry getter actually produces.
            GenerateSheetTab(
                "Build Configuration",
                () => new TargetBuildEntry(),
                target => target.BuildEntry,
                target => 1
            );

            ProgramProcess.PerformStep("Language");
            GenerateSheetTab(
                "Language",
                () => new LanguageEntry(),
                target => target.LanguageOptions,
                target => 1
            );

            ProgramProcess.PerformStep("PDF Options");
            // Only targets whose Type is "PDF" count one row here; every other target contributes
            // none to the row positions.
            GenerateSheetTab(
                "PDF Options",
                () => new PDFOptionsEntry(),
                target => target.PDFOptions,
                target => target.Type == "PDF" ? 1 : 0
            );

            ProgramProcess.PerformStep("Variables");
            // One row per variable entry, so a target with three variables occupies three
            // consecutive rows.
            GenerateSheetTab(
                "Variables",
                () => new VariableEntry(),
                target => target.VariableEntries,
                target => target.VariableEntries.Count
            );

            ProgramProcess.PerformStep("Conditional Text");
            GenerateSheetTab(
                "Conditional Text",
                () => new TagEntry(),
                target => target.TagEntries,
                target => target.TagEntries.Count
            );
            
            ProgramProcess.PerformStep("General");
            GenerateSheetTab(
                "General",
                () => new GeneralEntry(),
                target => target.GeneralOptions,
                target => 1
            );

            // The General tab is created if missing and made active, so the saved workbook opens
            // on it.
            _sheetManipulator.GetWorksheetTab("General", true).SetAsActiveSheet();
            _sheetManipulator.SetAutomaticCalculation(true);

            ProgramProcess.SetFinished();
            ProgramProcess.PrintStatus("Saving sheet: \"" + SheetPath + "\"...");

            // "SaveSheet" needs to be called after this!
        }

        /// <summary>
        ///     Set whether to filter out all the columns that aren't changed in the Excel Worksheet.
        /// </summary>
        /// <param name="filterChangeColumn">Whether to filter the change column.</param>
        public void SetChangeColumnsFiltered(bool filterChangeColumn)
        {
            ProgramProcess.PrintStatus("Filtering sheet: \"" + SheetPath + "\"...");

            if (filterChangeColumn)
                ProgramProcess.SetTask("Filtering Excel Worksheets", 6);
            else
                ProgramProcess.SetTask("Unfiltering Excel Worksheets", 6);

            // The workbook is reopened from SheetPath, replacing whatever manipulator was held
            // before.
            _sheetManipulator = new ExcelManipulator(SheetRowLimit);
            _sheetManipulator.AttemptLoad(SheetPath);

            _sheetManipulator.PrepareForDataInsertion();
            _sheetManipulator.SetAutomaticCalculation(false);

            // Each pair holds a tab and the index of its "change" column, taken from the column
            // list of a blank entry; FindIndex gives -1 when no column has that name. The Build
            // Configuration tab is not part of this filtering.
            var sheetTabsColumnUsed = new List<ValueTuple<FlareSheet, int>>
            {
                (_sheetManipulator.GetWorksheetTab("Language", false),
                    new LanguageEntry().GetAllColumns().FindIndex(c => c.Name == "change")
                ),
                (_sheetManipulator.GetWorksheetTab("PDF Options", false),
                    new PDFOptionsEntry().GetAllColumns().FindIndex(c => c.Name == "change")
                ),
                (_sheetManipulator.GetWorksheetTab("Variables", false),
                    new VariableEntry().GetAllColumns().FindIndex(c => c.Name == "change")
                ),
                (_sheetManipulator.GetWorksheetTab("Conditional Text", false),
                    new TagEntry().GetAllColumns().FindIndex(c => c.Name == "change")
                ),
                (_sheetManipulator.GetWorksheetTab("General", false),
                    new GeneralEntry().GetAllColumns().FindIndex(c => c.Name == "change")
                )
            };

            foreach (var (sheet, columnIndex) in sheetTabsColumnUsed)
            {
                // A missing tab still performs an empty step, so the progress count keeps moving
                // through all the tabs.
                if (sheet != null)
                {
                    ProgramProcess.PerformStep(sheet.Name);
                    // Protection is lifted to change filters and restored afterwards; existing
                    // filters are always cleared, so unfiltering just means skipping the next
                    // step.
                    sheet.Unprotect();
                    sheet.ClearFilters();

                    if (filterChangeColumn)
                        sheet.FilterColumnByNotEmpty(columnIndex);

                    sheet.Protect();
                    ProgramProcess.IncrementStatus(ProgramProcess.Step.Targets, 1);

                    Log.LogEvent("Filtered Change column of sheet tab " + sheet.Name + " in " + SheetPath + ".");
                }
                else
                {
                    ProgramProcess.PerformStep("");
                }
            }

            ProgramProcess.SetFinished();
        }

        /// <summary>
        ///     Save the Excel worksheet to file.
        /// </summary>
        public void SaveSheet()
        {
            _sheetManipulator.Save();
        }

        /// <summary>
        ///     Close the Excel worksheet.
        /// </summary>
        public void CloseSheet()
        {
            // Returns early when nothing is open, so calling it twice or before any load does
            // nothing the second time.
            if (_sheetManipulator == null) return;

            ProgramProcess.PrintStatus("Closing Excel file: \"" + SheetPath + "\"...");
            ProgramProcess.SetTask("Closing Excel file", 1);

            _sheetManipulator.Close();
            _sheetManipulator = null;

            ProgramProcess.PerformStep("");
            ProgramProcess.SetFinished();
            ProgramProcess.PrintStatus("Finished closing Excel file: \"" + SheetPath + "\".");
        }

        /// <summary>
        ///     Write all the targets if any configuration has changed from the Excel worksheet tabs.
        /// </summary>
        public void WriteToTargets()
        {
            // The targets are collected first so their count is known for SetTask before any
            // saving starts.
            var list = new List<Target>();

            foreach (var target in _projectGroup.GetAllTargets())
            {
                list.Add(target);
            }

            ProgramProcess.SetTask("Updating Targets", list.Count);

            foreach (var target in list)
            {
                // A target that throws while saving is logged and skipped; progress still advances
                // and the remaining targets are saved.
                try { target.Save(); }
                catch (Exception exc)
                { Log.LogError($"An exception occured when saving \"{target}\": {exc.Message}"); }

                ProgramProcess.IncrementStatus(ProgramProcess.Step.Targets, 1);
                ProgramProcess.PerformStep(target.ToString());
            }

            ProgramProcess.SetFinished();
        }

        #endregion

        #region Target Building

        ////////[ Target Building ]////////

        /// <summary>
        ///     Build all targets with "Build" = TRUE using the Flare command-line.
        /// </summary>
        /// <param name="flareDirectoryPath">The path to the "Flare/bin" directory containing "Flare.exe".</param>
        public void BuildTargets(string flareDirectoryPath)
        {
            // Only targets whose IsSetToBeBuilt returns true are passed to the builder.
            var targetsToBuild = GetAllTargets()
                .Where(t => t.IsSetToBeBuilt()).ToList();

            if (targetsToBuild.Count == 0)
            {
                Log.LogEvent("No targets are marked to be built in " + SheetPath + ".");
                ProgramProcess.PrintStatus("No targets are marked to be built in " + SheetPath + ".");
                return;
            }

            // Progress and completion are reported through the two callbacks registered below, so
            // SetFinished is called from BuildTaskCompleted rather than from this method.
            var builder = new TargetBuilder(flareDirectoryPath, 16);
            builder.AddTargets(targetsToBuild);

            builder.SetStepCall(TargetFinishedBuilding);
            builder.SetCompleteCall(BuildTaskCompleted);

            ProgramProcess.SetTask("Building targets", targetsToBuild.Count);
            Log.LogEvent($"Building {targetsToBuild.Count} targets...");

            builder.Start();
        }

        #endregion

        /// <summary>
        ///     Get the number of rows in specified sheet tab in Excel worksheet file.
        /// </summary>
        public int GetRowCountInSheet(string sheetTabName)
        {
            var sheet = _sheetManipulator.GetWorksheetTab(sheetTabName, false);

            // A tab that does not exist counts as zero rows.
            if (sheet == null) return 0;
            return sheet.ContentRowCount;
        }

        /// <summary>
        ///     Set the project group that this class is containing.
        /// </summary>
        /// <param name="projectGroup">The new project group.</param>
        public void SetProjectGroup(ProjectGroup projectGroup)
        {
            _projectGroup = projectGroup;
        }

        #region Workers

        ////////[ Workers ]////////

        private void LoadSheetTab(string sheetName,
            Func<object[,], int, SheetRow> entryConstructor,
            Action<Target, SheetRow> targetImplementer)
        {
            Log.LogEvent("Reading excel sheet \"" + sheetName + "\" in \"" + SheetPath + "\"...");

            // The tab is requested with create set to false, so it is read only if it already
            // exists in the workbook.
            var sheet = _sheetManipulator.GetWorksheetTab(sheetName, false);
            var contents  = sheet.Contents;
            var beginRow  = sheet.ContentBeginningRow;

            // Reads ContentRowCount rows starting at ContentBeginningRow; with a beginning row of
            // 1 and a count of 3, rows 1, 2 and 3 are read.
            for (var i = beginRow; i < beginRow + sheet.ContentRowCount; i++)
            {
                var entry  = entryConstructor(contents, i);
                // A row is matched to a target through its "target" and "origin" cells.
                var target = GetTargetMatching(entry);

                if (target != null)
                {
                    targetImplementer(target, entry);
                    // A matched row closes any run of unmatched rows, so the run is logged as one
                    // note; if rows 4 to 6 matched nothing and row 7 matches, a single note for
                    // rows #4-6 is written here.
                    PrintMissedEntries();
                }
                else
                {
                    if (_noTargetFoundStart == -1) _noTargetFoundStart = i;
                    _noTargetFoundEnd = i;
                }
            }

            // Logs a run that reaches the end of the tab, so it is not merged into the first rows
            // of the next tab.
            PrintMissedEntries();
        }

        private void GenerateSheetTab(string sheetName,
            Func<SheetRow> genericEntry, 
            Func<Target, IEnumerable<SheetRow>> entriesGetter,
            Func<Target, int> rowCounter)
        {
            // With create set to true, a missing tab is added before writing.
            var sheet = _sheetManipulator.GetWorksheetTab(sheetName, true);
            
            sheet.Unprotect();
            sheet.ClearFilters();

            var columns = genericEntry().GetAllColumns();
            var rows    = GetAllEntries(entriesGetter).ToArray();
            
            sheet.RemoveContents();
            // One extra row is allocated for the header, which sits at row 0 above the entries.
            sheet.Contents = new object[rows.Length + 1, columns.Count];

            // Columns
            ImplementColumnsOnSheet(sheet, columns);

            // Contents
            sheet.SetContents(rows);

            MarkSourceProjects(sheet, GetAllTargets(), rowCounter);

            // The header row is locked; editable columns were unlocked in ImplementColumnsOnSheet,
            // so they stay editable after Protect.
            sheet.SetRowLock(0, true);

            // Formatting
            sheet.SetLineStyle(XlLineStyle.xlContinuous);
            sheet.AutoFilterRow(0);
            sheet.FreezeRow(0);
            sheet.StampContent();
            sheet.AutofitColumns();

            sheet.Protect();
        }

        private void GenerateSheetTab(string sheetName,
            Func<SheetRow> genericEntry, 
            Func<Target, SheetRow> entryGetter,
            Func<Target, int> rowCounter)
        {
            // Adapts a single-entry getter into a one-element sequence; a null entry is dropped
            // later by GetAllEntries.
            Func<Target, IEnumerable<SheetRow>> entriesGetter = 
                t => new[] { entryGetter(t) };

            GenerateSheetTab(sheetName, genericEntry, entriesGetter, rowCounter);
        }

        private void ImplementColumnsOnSheet(FlareSheet sheet, List<SheetColumn> columns)
        {
            for (var col = 0; col < columns.Count; col++)
            {
                var column = columns[col];

                // Headers are written to row 0, column by column, in the order GetAllColumns
                // returns them.
                sheet.Set(0, col, column.Header);

                // Locked columns are colored, while unlocked ones are explicitly unlocked so users
                // can still edit them once the sheet is protected.
                if (column.IsLocked)
                    sheet.SetColumnColor(col, ProgramVariables.LOCKED_COLOR);

                if (column.HeaderColor.HasValue)
                    sheet.SetColor(0, col, column.HeaderColor.Value);

                if (!column.IsLocked)
                    sheet.SetColumnLock(col, false);

                if (column.Format != null)
                    sheet.SetColumnFormat(col, column.Format);

                // Columns with filter strings get a filter on those strings.
                if (column.FilterStrings != null)
                    sheet.AddColumnFilter(col, column.FilterStrings);
            }
        }

        private void MarkSourceProjects(FlareSheet sheet, IEnumerable<Target> targets, Func<Target, int> lineCountFunction)
        {
            var lines       = new List<ValueTuple<int, int>>();
            // Counting starts at 1 because row 0 holds the header. For targets A (anchor, 1 row),
            // B (not an anchor, 2 rows) and C (anchor, 3 rows), the ranges are (1,1) and (4,6).
            var lineHead = 1; // Use Excel line orientation

            foreach (var target in targets)
            {
                var targetLineCount = lineCountFunction.Invoke(target);

                if (target.IsAnchor && targetLineCount > 0)
                {
                    int origin      = lineHead;
                    int destination = lineHead + targetLineCount - 1;
                    lines.Add((origin, destination));
                }

                // The head advances for every target, anchors or not, so the rows of later targets
                // keep the right positions.
                lineHead += targetLineCount;
            }

            var rows = sheet.BuildRowRange(lines);

            // A null range leaves the tab without source coloring.
            if (rows != null)
                sheet.SetColor(rows, ProgramVariables.SOURCE_COLOR);
        }

        #endregion

        #region Handlers

        ////////[ Handlers ]////////

        private void TargetFinishedBuilding(Target target, TimeSpan timeElapsed)
        {
            // Called by the builder once for each target that finishes, with the time that target
            // took.
            ProgramProcess.PerformStep(target.FilePath);
            Log.LogEvent($"Finished building {target} in {timeElapsed}.");

            var logPath = target.GetBuildLogFile();
            
            Log.LogEvent(" Log: " + logPath);
            ProgramProcess.IncrementStatus(ProgramProcess.Step.Targets, 1);
        }

        private void BuildTaskCompleted(TargetBuilder builder)
        {
            // Called by the builder after the whole build, closing the task opened in
            // BuildTargets.
            ProgramProcess.SetFinished();
            ProgramProcess.PrintStatus($"Building completed in {builder.TimeElapsed}.");
            Log.LogEvent($"Building completed in {builder.TimeElapsed}.");
        }

        #endregion

        #region Manipulation Methods

        ////////[ Manipulation Methods ]////////

        private Target GetTargetMatching(SheetRow sheetRow)
        {
            // Matching uses only the row's "target" and "origin" values; a null result sends the
            // row into the unmatched run in LoadSheetTab.
            return _projectGroup.GetTargetMatching(sheetRow.Get("target"), sheetRow.Get("origin"));
        }

        private IEnumerable<SheetRow> GetAllEntries(
            Func<Target, IEnumerable<SheetRow>> entriesFromTarget)
        {
            foreach (var target in GetAllTargets())
            foreach (var entry in entriesFromTarget.Invoke(target))
            {
                // Null entries are skipped, so they produce no row in the tab.
                if (entry != null)
                    yield return entry;
            }
        }

        /// <summary>
        /// Enumerated lazily, so each call walks the project group again and sees its current
        /// targets.
        /// </summary>
        private IEnumerable<Target> GetAllTargets()
        {
            foreach (var target in _projectGroup.GetAllTargets())
            {
                yield return target;
            }
        }

        private void PrintMissedEntries()
        {
            // Logs one note for the open run: a range such as "#4-6" when it spans several rows,
            // or "#4" when it has one.
            if (_noTargetFoundStart != -1)
            {
                if (_noTargetFoundStart != _noTargetFoundEnd)
                    Log.LogNote($"Could not match any project group to rows #{_noTargetFoundStart}-{_noTargetFoundEnd} in sheet.");
                else
                    Log.LogNote($"Could not match any project group to row #{_noTargetFoundStart} in sheet.");
            }

            // Resets both ends so the next unmatched row starts a new run.
            _noTargetFoundStart = -1;
            _noTargetFoundEnd   = -1;
        }

        #endregion
    }
}
