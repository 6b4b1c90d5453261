/*
 * Represents one target XML file in the spreadsheet model and keeps its settings as sheet rows.
 * Load reads the CatapultTarget root and merges general options, language options, the condition
 * tag expression, variables and PDF options into those rows, and Save writes tag statuses,
 * variable values and option rows back to the same file. Every row edit goes through
 * PerformChange, which finds the row by category and filter, optionally checks an expected current
 * value, sets the new value, tags and logs it, and returns an EntryChange holding the old value.
 * Load hands those returned changes to the parallel targets it is given, forcing them or marking
 * rows for attention according to the Connection value. SetConditionTagSets and SetVariableSets
 * reconcile the rows with sets supplied by the caller, using the action chosen through
 * SetMissingDataAction for rows found on only one side.
 */
using Flare_Target_Spreadsheets.Model.Build;
using Flare_Target_Spreadsheets.Model.Conditions;
using Flare_Target_Spreadsheets.Model.General;
using Flare_Target_Spreadsheets.Model.Language;
using Flare_Target_Spreadsheets.Model.PDFOptions;
using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Model.Variables;
using Flare_Target_Spreadsheets.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Flare_Target_Spreadsheets.Model.Targets
{
    /// <summary>
    /// Holds one target's rows: the tag and variable lists plus single rows for general, language,
    /// PDF and build settings, each located by PerformChange through GetSheetRowChanged.
    /// </summary>
    public class Target
    {
        /// <summary>
        /// Captures the text between "exclude[" and the next "]" without the brackets; for
        /// exclude["A" or "B"] include["C"] the match value is "A" or "B". ExtractConditionTags
        /// calls Match once, so only the first exclude block is read.
        /// </summary>
        static string REGEX_EXCLUDE_S = "(?<=exclude\\[)([^\\]]*)?(?=\\])";
        static Regex REGEX_EXCLUDE = new Regex(REGEX_EXCLUDE_S);
        /// <summary>
        /// Same capture for the include block; in the example exclude["A" or "B"] include["C"] it
        /// yields "C".
        /// </summary>
        static string REGEX_INCLUDE_S = "(?<=include\\[)([^\\]]*)?(?=\\])";
        static Regex REGEX_INCLUDE = new Regex(REGEX_INCLUDE_S);
        /// <summary>
        /// Split pattern for a bracket body: it matches the quote-or-quote joints, a leading quote
        /// after optional spaces, and a trailing quote before optional spaces. Splitting "A" or "B"
        /// gives an empty piece, A, B and another empty piece; the caller drops the empty pieces.
        /// </summary>
        static string REGEX_TAG_GAP_S = "\"* or \"*|^ *\"|\" *$";
        static Regex REGEX_TAG_GAP = new Regex(REGEX_TAG_GAP_S);

        /// <summary>
        /// When an EntryChange's ExpectedSetting equals this value, PerformChange skips its check
        /// that the row's current value matches the expected one and applies the change whatever
        /// the row holds.
        /// </summary>
        static string DONT_EXPECT = "cG#<Ymc~8__t";

        /// <summary>
        /// Decides what happens to a tag or variable present on one side only: Warning keeps the
        /// row and gives it a change tag, Remove drops the row or skips the loaded item.
        /// </summary>
        public enum MissingDataAction { Warning, Remove };
        /// <summary>
        /// Decides how changes found while loading spread to the parallel targets passed to Load:
        /// None leaves them alone, Mark adds attention tags to matching rows, Override forces the
        /// new value onto them.
        /// </summary>
        public enum Connection { None, Mark, Override };
        public List<TagEntry> TagEntries { get; } = new List<TagEntry>();
        public List<VariableEntry> VariableEntries { get; } = new List<VariableEntry>();

        /// <summary>
        /// Holds Warning, the enum's zero value, until SetMissingDataAction is called; the loaders
        /// and Set...Sets methods read it at the time they run.
        /// </summary>
        private MissingDataAction _missingDataAction;

        public string FullPath { get; private set; }
        public string FilePath { get; private set; }
        public string OutputFile { get; private set; }
        public string TargetLanguage { get; private set; }
        public string OriginName { get; private set; }
        public string Type { get; private set; }
        public GeneralEntry GeneralOptions { get; private set; }
        public LanguageEntry LanguageOptions { get; private set; }
        public PDFOptionsEntry PDFOptions { get; private set; }
        public TargetBuildEntry BuildEntry { get; private set; }

        /// <summary>
        /// Read only in LoadVariables here: an anchor target fills the default and comment columns
        /// from the entry's ED data and passes the comment on to parallel targets.
        /// </summary>
        public bool IsAnchor { get; set; }
        public bool HasBeenLocated { get; set; }

        // When the sheet tags get generated, the entries are marked with change and attention tags
        // This does not happen for the first time the targets are loaded
        public bool FirstTimeLoaded = true;

        /// <summary>
        /// Only records the paths and the origin name; the option rows stay null and the lists
        /// empty until Load or the Set... methods fill them.
        /// </summary>
        public Target(string originFolderName, string fullPath, string relativePath)
        {
            OriginName = originFolderName;
            FilePath = relativePath;
            FullPath = fullPath;
        }

        /// <summary>
        /// Merges the file into the existing rows. The loaders run in a fixed order, and only after
        /// all of them does each row receive InsertTargetInfoFrom, so rows created during loading
        /// also get this target's info.
        /// </summary>
        public void Load(IEnumerable<Target> parallelTargets, Connection connection)
        {
            Log.LogEvent("Loading target " + ToString() + "...");

            // For a missing file every current row is tagged "Target not found" and loading stops;
            // an exception from one row is swallowed so the remaining rows are still tagged.
            if (!File.Exists(FullPath))
            {
                Log.LogNote($"The file {this} could not be found.");

                foreach(var entry in GetAllEntries())
                {
                    try { entry.AddChangeTag("Target not found"); }
                    catch (Exception) { }
                }

                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(FullPath);

            // Properties of catapultTarget - OutputFile and TargetLanguage
            var catapultTarget = (XmlElement)doc.SelectSingleNode("CatapultTarget");
            // Each attribute is copied only when present, so a missing attribute keeps whatever an
            // earlier Load stored instead of clearing it.
            if (catapultTarget.Attributes["OutputFile"] != null)
            {
                OutputFile = catapultTarget.Attributes["OutputFile"].Value;
            }

            if (catapultTarget.Attributes["TargetLanguage"] != null)
            {
                TargetLanguage = catapultTarget.Attributes["TargetLanguage"].Value;
            }

            if (catapultTarget.Attributes["Type"] != null)
            {
                Type = catapultTarget.Attributes["Type"].Value;
            }

            LoadGeneralOptions(catapultTarget, parallelTargets, connection);
            LoadLanguageOptions(catapultTarget);
            LoadConditionTagExpression(catapultTarget, parallelTargets, connection);
            LoadVariables(catapultTarget, parallelTargets, connection);
            LoadPDFOptions(catapultTarget, parallelTargets, connection);

            // Makes sure a build row exists so IsSetToBeBuilt and GetAllEntries have one to read;
            // the new row's build cell is whatever TargetBuildEntry starts with.
            if (BuildEntry == null)
                BuildEntry = new TargetBuildEntry(this);

            foreach (var entry in GetAllEntries())
            {
                entry.InsertTargetInfoFrom(this);
            }
        }

        /// <summary>
        /// Rewrites the condition tag expression and the Variables element from the rows, then lets
        /// each non-null option row write its own part; the file must already exist.
        /// </summary>
        public void Save()
        {
            // Save never creates a file; without one it only logs and returns.
            if (!File.Exists(FullPath))
            {
                Log.LogNote("No target file found at \"" + FilePath + "\". Could not save.");
                return;
            }

            // Cleared first so that doc.Save at the end can overwrite the file.
            Utilities.ClearReadOnlyFlag(FullPath);

            // Only Include and Exclude statuses reach the expression; any other status, such as
            // Not Set, leaves the tag out of the file, and LoadConditionTagExpression reads such
            // an absent tag back as Not Set.
            List<TagEntry> tagEntriesToSave = TagEntries
                .Where(e => e.Get("status") == "Include" || e.Get("status") == "Exclude")
                .ToList();

            // Rows with a null value are left out, matching LoadVariables, which sets the value to
            // null for a variable the file lacks.
            List <VariableEntry> variableEntriesToSave = VariableEntries
                .Where(e => e.Get("value") != null)
                .ToList();

            Log.LogEvent($"Updating {this} with {tagEntriesToSave.Count} tag-entries and {variableEntriesToSave.Count} variable-entries...");
            
            XmlDocument doc = new XmlDocument();
            doc.Load(FullPath);
            XmlElement catapultTarget = (XmlElement)doc.SelectSingleNode("CatapultTarget");

            // Set new condition tag expression (replace old)
            string newExpression = GenerateConditionTagExpression(tagEntriesToSave);
            // The whole attribute is replaced, so any part of the old expression other than the
            // generated exclude and include blocks is lost.
            catapultTarget.SetAttribute("ConditionTagExpression", newExpression);

            // Replace current variables with variable entries
            XmlNode varDefRoot = catapultTarget.SelectSingleNode("Variables");
            // A file without a Variables element gets one appended, so the following
            // clear-and-refill always has a parent.
            if (varDefRoot == null)
            {
                varDefRoot = doc.CreateElement("Variables");
                catapultTarget.AppendChild(varDefRoot);
            }
            // Clear all child nodes
            varDefRoot.RemoveAll();
            // Add new ones from list
            foreach (var variableEntry in variableEntriesToSave)
            {
                // Each kept row becomes a Variable element with a Name attribute and the value as
                // inner text, the same shape LoadVariables reads.
                XmlElement newDef = doc.CreateElement("Variable");
                newDef.SetAttribute("Name", variableEntry.Get("variable"));
                newDef.InnerText = variableEntry.Get("value");
                varDefRoot.AppendChild(newDef);
                ProgramProcess.IncrementStatus(ProgramProcess.Step.Variables, 1);
            }

            // Save pdf options
            PDFOptions?.SaveDataTo(doc, catapultTarget);

            // Save general options
            GeneralOptions?.SaveDataTo(doc, catapultTarget);

            // Save language options
            LanguageOptions?.SaveDataTo(doc, catapultTarget);

            // Save changes to document
            doc.Save(FullPath);
        }

        /// <summary>
        /// Quotes the project path and the target path relative to the project's target folder,
        /// with forward slashes as produced by GetTargetPathForBuild.
        /// </summary>
        public string GetBuildCommand()
        {
            return "madbuild.exe -project \"" + GetProjectPath() + "\" -target \"" + GetTargetPathForBuild() + "\"";
        }

        /// <summary>
        /// Builds the log path under an Output folder beside the project file, inside a subfolder
        /// named after the current user name, then a folder path taken from the target build path.
        /// </summary>
        public string GetBuildLogFile()
        {
            string userTopDirectory = Path.Combine(Path.Combine(Directory.GetParent(GetProjectPath()).FullName, "Output\\"), Environment.UserName + "\\");
            var targetPath = GetTargetPathForBuild();
            var extensionLength = ProgramVariables.BUILD_LOG_EXTENSION.Length;
            // Cuts as many characters from the end of the target build path as BUILD_LOG_EXTENSION
            // has, then turns forward slashes back into backslashes so the rest serves as a folder
            // below the user directory.
            int lengthWithoutExtension = targetPath.Length - extensionLength;
            string relativePathFromOutputFolder = targetPath.Substring(0, lengthWithoutExtension).Replace("/", "\\");
            string outputFolder = Path.Combine(userTopDirectory, relativePathFromOutputFolder + "\\");

            // The log file name is this target's file name without its extension, followed by
            // BUILD_LOG_EXTENSION.
            string targetOutputFileName = Path.GetFileNameWithoutExtension(FilePath);
            return Path.Combine(outputFolder, targetOutputFileName + ProgramVariables.BUILD_LOG_EXTENSION);
        }

        /// <summary>
        /// Appends with no check for an existing row of the same tag name, unlike
        /// SetConditionTagSets; LoadConditionTagExpression uses it to seed parallel targets.
        /// </summary>
        public void ForceAddTagEntry(TagEntry entry)
        {
            TagEntries.Add(entry);
        }

        /// <summary>
        /// Appends with no name check; LoadVariables uses it to copy variables into parallel
        /// targets.
        /// </summary>
        public void ForceAddVariableEntry(VariableEntry entry)
        {
            VariableEntries.Add(entry);
        }

        /// <summary>
        /// These setters replace a row outright, with no change tag, log line or progress step,
        /// unlike rows changed through PerformChange.
        /// </summary>
        public void SetPDFOptions(PDFOptionsEntry entry)
        {
            PDFOptions = entry;
        }

        public void SetGeneralOptions(GeneralEntry entry)
        {
            GeneralOptions = entry;
        }

        public void SetLanguageOptions(LanguageEntry entry)
        {
            LanguageOptions = entry;
        }

        public void SetBuildEntry(TargetBuildEntry entry)
        {
            BuildEntry = entry;
        }

        /// <summary>
        /// Reconciles TagEntries by tag name with the tags the given sets report for this target:
        /// rows absent from the sets are warned about or removed, new tags are added, and existing
        /// rows take the comment from the sets.
        /// </summary>
        public void SetConditionTagSets(IEnumerable<ConditionTagSet> conditionTagSets)
        {
            // An empty list means this is the first fill, and newly added tags then get no "New
            // ConditionTag" tag.
            bool firstTimeLoaded = TagEntries.Count == 0;

            var givenEntries = new List<TagEntry>();
            foreach (var set in conditionTagSets)
            {
                givenEntries.AddRange(set.GetTagsForTarget(this));
            }

            // Collect condition tags not found in source
            var toRemove = new List<TagEntry>();
            // Each row whose tag name matches no given entry counts as missing from the sets.
            foreach (var tagEntry in TagEntries.Where(e1 => !givenEntries.Any(e2 => e1.Get("tag") == e2.Get("tag"))))
            {
                string tagName = tagEntry.Get("tag");
                // Warning keeps the row and tags it; Remove only collects it here.
                switch (_missingDataAction)
                {
                    case MissingDataAction.Warning:
                        tagEntry.AddChangeTag("ConditionTag not found");
                        Log.LogEvent($"Warning #1: ConditionTag named {tagName} was found in sheet but not in {this}'s project files.");
                        break;
                    case MissingDataAction.Remove:
                        toRemove.Add(tagEntry);
                        Log.LogEvent($"Removed ConditionTag named {tagName} as it was found in sheet but not in {this}'s project files.");
                        break;
                }

            }
            // Remove tags collected
            foreach (TagEntry tag in toRemove)
            {
                // Removal waits until the Where enumeration over TagEntries above has finished,
                // because removing from a List while enumerating it throws.
                TagEntries.Remove(tag);
            }

            // Add condition tags that don't already exist
            foreach (var entry in givenEntries)
            {
                // A name that is already present, including a later duplicate inside givenEntries,
                // takes the else branch and only updates the comment.
                if (!TagEntries.Any(e => e.Get("tag") == entry.Get("tag")))
                {
                    TagEntries.Add(entry);
                    if (!firstTimeLoaded)
                    {
                        // Existing target entries that are not yet loaded should not be marked as new
                        entry.AddChangeTag("New ConditionTag");
                    }
                    ProgramProcess.IncrementStatus(ProgramProcess.Step.Tags, 1);
                }
                else
                {
                    // The existing row keeps its status; only the comment is aligned with the
                    // given entry, and DONT_EXPECT makes the update unconditional. An equal
                    // comment makes PerformChange return null without tagging.
                    var change = new EntryChange("Condition-Tag", "tag", entry.Get("tag"), "comment", DONT_EXPECT, entry.Get("comment"));
                    PerformChange(change, EntryChange.Type.Changed);
                }
            }
        }

        /// <summary>
        /// Same reconciliation as SetConditionTagSets, matched by the "variable" column, with
        /// progress counted on the Variables step.
        /// </summary>
        public void SetVariableSets(IEnumerable<VariableSet> variableSets)
        {
            bool firstTimeLoaded = VariableEntries.Count == 0;

            var givenEntries = new List<VariableEntry>();
            foreach (var varSet in variableSets)
            {
                givenEntries.AddRange(varSet.GetVariablesForTarget(this));
            }

            var toRemove = new List<VariableEntry>();
            // Each row whose variable name matches no given entry counts as missing from the sets.
            foreach (var varEntry in VariableEntries.Where(e1 => !givenEntries.Any(e2 => e1.Get("variable") == e2.Get("variable"))))
            {
                string varName = varEntry.Get("variable");
                switch (_missingDataAction)
                {
                    case MissingDataAction.Warning:
                        varEntry.AddChangeTag("Variable not found");
                        Log.LogEvent($"Warning #1: Variable named {varName} was found in sheet but not found in {this}'s project files.");
                        break;
                    case MissingDataAction.Remove:
                        toRemove.Add(varEntry);
                        Log.LogEvent($"Removed Variable named {varName} because it was found in sheet but not in {this}'s project files.");
                        break;
                }

            }
            // Remove variables collected
            foreach (VariableEntry variable in toRemove)
            {
                // Removal is deferred past the Where enumeration over VariableEntries for the same
                // reason as with tags.
                VariableEntries.Remove(variable);
            }

            // Add variables that don't already exist
            foreach (VariableEntry entry in givenEntries)
            {
                // Only names not yet present are added; a name already present goes to the else
                // branch.
                if (!VariableEntries.Any(e => e.Get("variable") == entry.Get("variable")))
                {
                    VariableEntries.Add(entry);
                    if (!firstTimeLoaded)
                    {
                        // Existing target entries that are not yet loaded should not be marked as new
                        entry.AddChangeTag("New Variable");
                    }
                    ProgramProcess.IncrementStatus(ProgramProcess.Step.Variables, 1);
                }
                else
                {
                    // Check settings of default and comment here.
                    VariableEntry existingEntry = VariableEntries.Find(e => e.Get("variable") == entry.Get("variable"));
                    // When the incoming entry carries ED data, that data replaces the existing
                    // row's ED and the default and comment columns are left as they are; otherwise
                    // both columns are set from the incoming entry.
                    if (existingEntry != null && entry.ED != null)
                    {
                        existingEntry.ED = entry.ED;
                    }
                    else
                    {
                        var defaultChange = new EntryChange("Variable", "variable", entry.Get("variable"), "default", DONT_EXPECT, entry.Get("default"));
                        var commentChange = new EntryChange("Variable", "variable", entry.Get("variable"), "comment", DONT_EXPECT, entry.Get("comment"));
                        PerformChange(defaultChange, EntryChange.Type.Changed);
                        PerformChange(commentChange, EntryChange.Type.Changed);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the action read by SetConditionTagSets, SetVariableSets, LoadConditionTagExpression
        /// and LoadVariables when they next run.
        /// </summary>
        public void SetMissingDataAction(MissingDataAction action)
        {
            _missingDataAction = action;
        }

        /// <summary>
        /// Only the exact value "Yes" counts; a missing row or any other value means the target is
        /// not built.
        /// </summary>
        public bool IsSetToBeBuilt()
        {
            return BuildEntry != null && BuildEntry.Get("build") == "Yes";
        }

        public override string ToString()
        {
            return "[TARGET " + FilePath + "]";
        }

        /// <summary>
        /// Yields the rows lazily in a fixed order, skipping null option rows, so callers see the
        /// lists as they are at enumeration time.
        /// </summary>
        private IEnumerable<SheetRow> GetAllEntries()
        {
            if (GeneralOptions != null)
                yield return GeneralOptions;
            foreach (var x in TagEntries)
                yield return x;
            foreach (var x in VariableEntries)
                yield return x;
            if (LanguageOptions != null)
                yield return LanguageOptions;
            if (PDFOptions != null)
                yield return PDFOptions;
            if (BuildEntry != null)
                yield return BuildEntry;
        }

        /// <summary>
        /// Creates the general row when none exists, applies each change LoadChangesFrom reports,
        /// and passes the change to parallel targets according to the connection.
        /// </summary>
        private void LoadGeneralOptions(XmlElement catapultTarget, IEnumerable<Target> anchoredTargets, Connection connection)
        {
            if (GeneralOptions == null)
            {
                GeneralOptions = new GeneralEntry();
                GeneralOptions.InsertTargetInfoFrom(this);
            }

            foreach (var change in GeneralOptions.LoadChangesFrom(catapultTarget))
            {
                PerformChange(change, EntryChange.Type.Changed);

                if (connection == Connection.Override) 
                {
                    // The same change object is set to DONT_EXPECT after the local PerformChange,
                    // so each parallel target takes the new value whatever it held;
                    // PerformChange's return value is not used here.
                    change.ExpectedSetting = DONT_EXPECT;
                    foreach (var otherTarget in anchoredTargets)
                    {
                        otherTarget.PerformChange(change, EntryChange.Type.Forced);
                    }
                }
                else if (connection == Connection.Mark)
                {
                    foreach (var otherTarget in anchoredTargets)
                    {
                        otherTarget.AddAttentionToSetting(change);
                    }
                }
            }
        }

        /// <summary>
        /// Language option changes are applied to this target only and never reach parallel
        /// targets.
        /// </summary>
        private void LoadLanguageOptions(XmlElement catapultTarget)
        {
            if (LanguageOptions == null)
            {
                LanguageOptions = new LanguageEntry();
                LanguageOptions.InsertTargetInfoFrom(this);
            }

            foreach (var change in LanguageOptions.LoadChangesFrom(catapultTarget))
            {
                PerformChange(change, EntryChange.Type.Changed);
            }
        }

        /// <summary>
        /// Sets each tag row's status from the file's expression, marks rows absent from the
        /// expression as Not Set, then copies missing tags to parallel targets and forwards the
        /// real status changes according to the connection.
        /// </summary>
        private void LoadConditionTagExpression(XmlElement catapultTarget, IEnumerable<Target> anchoredTargets, Connection connection)
        {
            // Pairs each tag name with Exclude or Include as found in the file; an absent
            // attribute gives an empty list, so every row turns Not Set below.
            List<(string tag, string setting)> loadedConditionTags = ExtractConditionTags(catapultTarget);
            var formerChanges = new List<EntryChange>();

            // Load excluded and included tags from project file
            // Tags missing in the sheet are added or skipped depending on the missing-data action
            foreach (var loadedTag in loadedConditionTags)
            {
                // A tag in the file but with no row in the sheet is added with a "Warning #1" tag,
                // or skipped under Remove.
                if (!TagEntries.Any(e => e.Get("tag") == loadedTag.tag))
                {
                    switch (_missingDataAction)
                    {
                        case MissingDataAction.Warning:
                            var newTagEntry = new TagEntry(this, loadedTag.tag, null);
                            newTagEntry.AddChangeTag("Warning #1");
                            Log.LogEvent($"Warning #1: ConditionTag named {loadedTag.tag} was not found in {this}'s project files.");
                            TagEntries.Add(newTagEntry);
                            break;
                        case MissingDataAction.Remove:
                            Log.LogEvent($"Removed ConditionTag {loadedTag.tag} from {this} because it was found in the target the project files.");
                            // The continue applies to the foreach, so a skipped tag also gets no
                            // status change.
                            continue; // skip to next tag
                    }

                }

                // DONT_EXPECT applies the status regardless of the old one; the returned change
                // carries the previous status and is collected only when the status really
                // changed.
                var change = new EntryChange("Condition-Tag", "tag", loadedTag.tag, "status", DONT_EXPECT, loadedTag.setting);
                var formerChange = PerformChange(change, EntryChange.Type.Changed);
                if (formerChange != null)
                    formerChanges.Add(formerChange);
            }

            // Mark condition tags missing in target file as not set
            foreach (var tag in TagEntries.Where(e1 => e1.Get("status") != "Not Set" && !loadedConditionTags.Any(e2 => e2.tag == e1.Get("tag")))) 
            {
                // Only rows not already Not Set are changed, so unchanged rows produce no change
                // tags, log lines or progress steps.
                var change = new EntryChange("Condition-Tag", "tag", tag.Get("tag"), "status", DONT_EXPECT, "Not Set");
                var formerChange = PerformChange(change, EntryChange.Type.Changed);
                if (formerChange != null)
                    formerChanges.Add(formerChange);
            }

            // Update anchored targets
            foreach (var anchoredTarget in anchoredTargets)
            {
                // Add tags that aren't in the anchored target
                foreach (var tag in TagEntries.Where(e => !anchoredTarget.TagEntries.Any(e1 => e1.Get("tag") == e.Get("tag"))))
                {
                    // Add the tag to the anchored target as a not-set entry
                    var tagToAdd = new TagEntry(anchoredTarget, tag.Get("tag"), tag.Get("comment"));
                    // Tags are copied to every parallel target whatever the connection, even None;
                    // the new row gets the tag name and comment but no status.
                    anchoredTarget.ForceAddTagEntry(tagToAdd);
                    Log.LogEvent($"Added new unset condition tag \"{tagToAdd.Get("tag")}\" to {anchoredTarget} based on parallel target.");
                }

                // Override resets each collected change to DONT_EXPECT and forces it; Mark only
                // adds an attention tag to the matching row.
                if (connection == Connection.Override)
                {
                    foreach (var former in formerChanges)
                    {
                        former.ExpectedSetting = DONT_EXPECT;
                        anchoredTarget.PerformChange(former, EntryChange.Type.Forced);
                    }
                }
                else if (connection == Connection.Mark)
                {
                    foreach(var change in formerChanges)
                    {
                        anchoredTarget.AddAttentionToSetting(change);
                    }
                }
            }
        }

        /// <summary>
        /// Sets each variable row's value from the file's Variables element, clears the value of
        /// rows the file lacks, fills default and comment on anchor targets, then copies missing
        /// variables to parallel targets and marks forwarded changes.
        /// </summary>
        private void LoadVariables(XmlElement catapultTarget, IEnumerable<Target> anchoredTargets, Connection connection)
        {
            var formerChanges = new List<EntryChange>();
            var loadedVariables = new List<string>();

            XmlNode varDefRoot = catapultTarget.SelectSingleNode("Variables");
            if (varDefRoot != null)
            {
                // Child nodes that are not elements have null Attributes, which the ?. check below
                // turns into a skip.
                foreach (XmlNode varDef in varDefRoot.ChildNodes)
                {
                    string variableName;
                    if (varDef.Attributes?["Name"] != null)
                    {
                        variableName = varDef.Attributes["Name"].Value;
                        string variableValue = varDef.InnerText;

                        // Only the first Variable element with a given name counts; later
                        // duplicates are ignored entirely.
                        if (!loadedVariables.Any(v => v == variableName))
                        {
                            loadedVariables.Add(variableName);

                            // Check for variable matching name in table
                            if (!VariableEntries.Any(e => e.Get("variable") == variableName))
                            {
                                switch (_missingDataAction)
                                {
                                    case MissingDataAction.Warning:
                                        var newEntry = new VariableEntry(this, variableName, variableValue);
                                        newEntry.AddChangeTag("Warning #1");
                                        Log.LogEvent($"Warning #1: Variable {variableName} was not found in {this}'s project files.");
                                        VariableEntries.Add(newEntry);
                                        break;
                                    case MissingDataAction.Remove:
                                        Log.LogEvent($"Ignored loaded Variable {variableName} as it was found in {this} but not in the project files.");
                                        // The continue applies to the foreach, so an ignored
                                        // variable neither gets a value nor enters
                                        // loadedVariables' effect on the rows.
                                        continue; // skip to next loaded variable
                                }

                            }

                            // The value is applied regardless of the old one; the returned change
                            // holds the old value and is collected only when the value really
                            // changed.
                            EntryChange change = new EntryChange("Variable", "variable", variableName, "value", DONT_EXPECT, variableValue);
                            var formerChange = PerformChange(change, EntryChange.Type.Changed);
                            if (formerChange != null)
                                formerChanges.Add(formerChange);

                            if (IsAnchor)
                            {
                                // Update third and fourth columns. Only performed if this is an "anchor" target, i.e. no other targets exist with the same origin.
                                VariableEntry entry = VariableEntries.FirstOrDefault(e => e.Get("variable") == variableName);
                                if (entry != null && entry.ED != null)
                                {
                                    // ED picks a comment and default fitting the new value; both
                                    // are applied with Type.None, so they add no change tag, log
                                    // line or progress step, and only the comment goes to parallel
                                    // targets.
                                    var (selectedComment, selectedDefaultValue) = entry.ED.GetFitForTargetValue(change.NewSetting);
                                    
                                    var defaultChange = new EntryChange("Variable", "variable", variableName, "default", DONT_EXPECT, selectedDefaultValue);
                                    PerformChange(defaultChange, EntryChange.Type.None);

                                    var commentChange = new EntryChange("Variable", "variable", variableName, "comment", DONT_EXPECT, selectedComment);
                                    PerformChange(commentChange, EntryChange.Type.None);

                                    foreach(var anchoredTarget in anchoredTargets)
                                    {
                                        anchoredTarget.PerformChange(commentChange, EntryChange.Type.None);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Mark variables that are not found in the target as "Removed"
            foreach (var variableEntry in VariableEntries.Where(e => !loadedVariables.Contains(e.Get("variable"))).ToList())
            {
                // ExpectedSetting is the row's own current value, so the check passes and the
                // value becomes null; a value that is already null makes PerformChange return
                // null.
                var change = new EntryChange("Variable", "variable", variableEntry.Get("variable"), "value", variableEntry.Get("value"), null);
                var formerChange = PerformChange(change, EntryChange.Type.Changed);
                if (formerChange != null)
                    formerChanges.Add(formerChange);
            }

            // Update anchored targets
            if (connection == Connection.Mark || connection == Connection.Override)
            {
                // Unlike tags, variables reach parallel targets only under Mark or Override, and
                // both modes only add attention tags here; no value is forced.
                foreach (var anchoredTarget in anchoredTargets)
                {
                    // Add variables that aren't in the anchored target
                    foreach (var entry in VariableEntries.Where(e => !anchoredTarget.VariableEntries.Any(e1 => e1.Get("variable") == e.Get("variable"))))
                    {
                        // The copy takes this target's default, value and comment for the new row
                        // in the parallel target.
                        var toPass = new VariableEntry(anchoredTarget, entry.Get("variable"), entry.Get("default"), entry.Get("value"), entry.Get("comment"));
                        Log.LogEvent($"Added new variable \"{toPass.Get("variable")}\" to {anchoredTarget} based on parallel target.");
                        anchoredTarget.ForceAddVariableEntry(toPass);
                    }

                    foreach (var change in formerChanges)
                    {
                        anchoredTarget.AddAttentionToSetting(change);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a PDF row only for targets whose Type attribute is "PDF"; an existing row forwards
        /// its changes like the general options, a newly created one does not.
        /// </summary>
        private void LoadPDFOptions(XmlElement catapultTarget, IEnumerable<Target> anchoredTargets, Connection connection)
        {
            // Other targets lose the PDF row, so Save and GetAllEntries skip it.
            if (!catapultTarget.HasAttribute("Type") || catapultTarget.GetAttribute("Type") != "PDF")
            {
                PDFOptions = null;
                return;
            }

            // TargetElement is a PDF target, meaning there could be pdf options

            if (PDFOptions != null)
            {
                foreach (var change in PDFOptions.LoadChangesFrom(catapultTarget))
                {
                    PerformChange(change, EntryChange.Type.Changed);
                    if (connection == Connection.Override)
                    {
                        change.ExpectedSetting = DONT_EXPECT;
                        foreach (var otherTarget in anchoredTargets)
                        {
                            otherTarget.PerformChange(change, EntryChange.Type.Forced);
                        }
                    }
                    else if (connection == Connection.Mark)
                    {
                        foreach (var otherTarget in anchoredTargets)
                        {
                            otherTarget.AddAttentionToSetting(change);
                        }
                    }
                }
            }
            else
            {
                // Create missing table
                PDFOptions = new PDFOptionsEntry();
                // A newly created row gets its values from the file, and those changes stay on
                // this target.
                foreach (var change in PDFOptions.LoadChangesFrom(catapultTarget))
                {
                    PerformChange(change, EntryChange.Type.Changed);
                }
            }
        }

        /// <summary>
        /// Finds the underlying data that needs to be changed and changes it.
        /// Returns an EntryChange which represents he change performed.
        /// </summary>
        private EntryChange PerformChange(EntryChange change, EntryChange.Type changeType)
        {
            // The first part of this method finds a sheet that matches this change
            SheetRow sheetToChange = GetSheetRowChanged(change);

            // No matching row makes the change a no-op with a log line; callers get null and
            // collect nothing.
            if (sheetToChange == null)
            {
                Log.LogEvent($"{change.Category} named {change.InfoFilter} was not found in {this}'s project files.");
                return null;
            }

            // Check for setting in sheet and update data
            string sheetValue = sheetToChange.Get(change.ChangeColumn);

            // A change whose ExpectedSetting is "Include" leaves a row whose current value is
            // "Exclude" untouched and returns null, while DONT_EXPECT would set the new value on
            // it.
            if (change.ExpectedSetting != DONT_EXPECT && sheetValue != change.ExpectedSetting)
            {
                // Std behavior is only to make changes after confirming the currently saved setting
                return null;
            } else if (sheetValue == change.NewSetting)
            {
                // An equal value also returns null, so no tag, log line or progress step is
                // produced for a change that changes nothing.
                return null;
            }

            // Holds the row's name with a leading space for the log line, or stays empty when the
            // change has no InfoColumn.
            string affectedItemName = "";
            if (change.InfoColumn != null) // Defines which condition-tag/var this is even though it's not really necessary
                affectedItemName = " " + sheetToChange.Get(change.InfoColumn);

            // This is where the actual update happens
            sheetToChange.Set(change.ChangeColumn, change.NewSetting);

            // Add change tag
            if (!FirstTimeLoaded && changeType != EntryChange.Type.None) 
            { 
                // Rows are tagged only after the first load, and Type.None never tags.
                sheetToChange.AddChangeTag(changeType); 
            }

            // Logging and progress are tied to the change type. The returned EntryChange copies
            // this change but holds the old value as ExpectedSetting, so forwarding it applies
            // only where a row still holds that old value unless the caller resets it to
            // DONT_EXPECT.
            if (changeType != EntryChange.Type.None)
            {
                Log.LogEvent($"Changed {change.Category}{affectedItemName} in {this}: {sheetValue} => {change.NewSetting}");
                
                if (change.Category == "Condition-Tag")
                    ProgramProcess.IncrementStatus(ProgramProcess.Step.Tags, 1);
                else if (change.Category == "Variable")
                    ProgramProcess.IncrementStatus(ProgramProcess.Step.Variables, 1);
                else if (change.Category == "PDF Option" || change.Category == "General Setting" || change.Category == "Language Setting")
                    ProgramProcess.IncrementStatus(ProgramProcess.Step.Settings, 1);
            }

            // Create an object that holds the information about this change. 
            // This object can then be passed to other targets to cause a change.
            return new EntryChange(change.Category, change.InfoColumn, change.InfoFilter, change.ChangeColumn, sheetValue, change.NewSetting);
        }

        /// <summary>
        /// Marks the matching row whatever values it holds; a change with no matching row does
        /// nothing.
        /// </summary>
        private void AddAttentionToSetting(EntryChange change)
        {
            var rowToMark = GetSheetRowChanged(change);

            if (rowToMark == null)
                return;

            rowToMark.AddAttentionTag();
            Log.LogEvent($"Attention: {change.Category} {change.InfoFilter} changed in source of {this}.");
        }

        /// <summary>
        /// Option categories return their single row and ignore InfoColumn and InfoFilter; tag and
        /// variable changes find the first row whose InfoColumn equals InfoFilter. An unknown
        /// category throws ArgumentException out of PerformChange or AddAttentionToSetting.
        /// </summary>
        private SheetRow GetSheetRowChanged(EntryChange change)
        {
            switch (change.Category)
            {
                case "Condition-Tag": return TagEntries.FirstOrDefault(e => e.Get(change.InfoColumn) == change.InfoFilter);
                case "Variable": return VariableEntries.FirstOrDefault(e => e.Get(change.InfoColumn) == change.InfoFilter);
                case "PDF Option": return PDFOptions;
                case "General Setting": return GeneralOptions;
                case "Language Setting": return LanguageOptions;

                default: throw new ArgumentException("Invalid category " + change.Category);
            }
        }

        /// <summary>
        /// Reads the exclude and include blocks of the ConditionTagExpression attribute into tag
        /// and status pairs, each tag name once.
        /// </summary>
        private List<(string tag, string setting)> ExtractConditionTags(XmlElement catapultTarget)
        {
            List<(string tag, string setting)> tagsFound = new List<(string, string)>();
            if (catapultTarget.Attributes["ConditionTagExpression"] != null)
            {
                string conditionTagExpression = catapultTarget.Attributes["ConditionTagExpression"].Value;

                // Exclude and include tags
                var excludeMatch = REGEX_EXCLUDE.Match(conditionTagExpression);
                var includeMatch = REGEX_INCLUDE.Match(conditionTagExpression);

                if (excludeMatch.Success)
                {
                    // Newlines are removed and the body trimmed before splitting, so a multi-line
                    // expression splits as one line would.
                    var splittedString = REGEX_TAG_GAP.Split(excludeMatch.Value.Trim().Replace("\n", ""));
                    var splittedEntries = splittedString.Where(s => !string.IsNullOrWhiteSpace(s));
                    foreach (var tag in splittedEntries)
                    {
                        // Exclude is read first, so a tag listed in both blocks ends up as Exclude
                        // and its include entry is ignored.
                        if (!tagsFound.Any(t => t.tag == tag))
                            tagsFound.Add((tag, "Exclude"));
                    }
                }

                if (includeMatch.Success)
                {
                    var splittedString = REGEX_TAG_GAP.Split(includeMatch.Value.Trim().Replace("\n", ""));
                    var splittedEntries = splittedString.Where(s => !string.IsNullOrWhiteSpace(s));
                    foreach (var tag in splittedEntries)
                    {
                        if (!tagsFound.Any(t => t.tag == tag))
                            tagsFound.Add((tag, "Include"));
                    }
                }
            }

            return tagsFound;
        }

        /// <summary>
        /// Writes both blocks even when empty: Exclude on A and B with Include on C gives
        /// exclude["A" or "B"] include["C"] with a trailing space, and no entries give exclude[]
        /// include[] , which ExtractConditionTags reads back as no tags.
        /// </summary>
        private string GenerateConditionTagExpression(IEnumerable<TagEntry> entriesToSave)
        {
            StringBuilder expressionBuilder = new StringBuilder();
            expressionBuilder.Append("exclude[");

            bool firstExcludedEntry = true;
            foreach (var entry in entriesToSave.Where(e => e.Get("status") == "Exclude"))
            {
                if (!firstExcludedEntry)
                    expressionBuilder.Append(" or ");
                expressionBuilder.Append("\"");
                expressionBuilder.Append(entry.Get("tag"));
                expressionBuilder.Append("\"");
                firstExcludedEntry = false;
                // Progress advances once per tag written, in both blocks.
                ProgramProcess.IncrementStatus(ProgramProcess.Step.Tags, 1);
            }

            expressionBuilder.Append("] include[");

            bool firstIncludedEntry = true;
            foreach (var entry in entriesToSave.Where(e => e.Get("status") == "Include"))
            {
                if (!firstIncludedEntry)
                    expressionBuilder.Append(" or ");
                expressionBuilder.Append("\"");
                expressionBuilder.Append(entry.Get("tag"));
                expressionBuilder.Append("\"");
                firstIncludedEntry = false;
                ProgramProcess.IncrementStatus(ProgramProcess.Step.Tags, 1);
            }

            expressionBuilder.Append("] ");

            return expressionBuilder.ToString();
        }

        /// <summary>
        /// Finds the project file by the project file pattern through Utilities, starting from this
        /// target's full path; GetBuildCommand, GetBuildLogFile and GetTargetPathForBuild all
        /// depend on it.
        /// </summary>
        private string GetProjectPath()
        {
            return Utilities.GetFirstFileInParentDirectoryByFilter(FullPath, ProgramVariables.PROJECT_FILE_PATTERN);
        }

        private string GetTargetPathForBuild()
        {
            // Produces the target's path relative to the target folder beside the project file,
            // with forward slashes as used in the build command.
            return Utilities.GetPathInRelationToRoot(Path.Combine(Directory.GetParent(GetProjectPath()).FullName, ProgramVariables.PATH_TARGETFOLDER), FullPath).Replace("\\", "/");
        }
    }
}
