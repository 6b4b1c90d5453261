/*
 * Checks the jobs that work on the workbook. /generate reads every target of the project group
 * into six tabs, and a later run marks in each row what changed since the last. /source and /force
 * carry the anchor language's changes to the other language, and /cleanup drops rows whose tag or
 * target is gone. /filter and /unfilter hide and show unmarked rows, /update writes edited cells
 * back into the target files, and rows(N) and the saved run configuration shape later runs. Each
 * test works in its own Workspace, disposed when the test ends.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ClosedXML.Excel;
using Flare_Target_Spreadsheets.Util;
using Xunit;
using static Flare_Target_Spreadsheets.Tests.Workspace;

namespace Flare_Target_Spreadsheets.Tests
{
    public class SpreadsheetJobTests
    {
        /// <summary>
        /// Names of the tabs every generated workbook holds; where order counts, Skip(1) leaves out
        /// Build Configuration.
        /// </summary>
        private static readonly string[] TABS = { "Build Configuration", "Language", "PDF Options", "Variables", "Conditional Text", "General" };

        [Fact]
        public void GenerateReadsTheGroupIntoSixFormattedTabsAndMarksNothingTheFirstTime()
        {
            using (var workspace = new Workspace())
            {
                // Comments in the sets and a target are passed over.
                workspace.EditFile(@"en/Manual/Project/ConditionTagSets/Default.flcts", "<ConditionTag Name=\"Online\"", "<!-- web --><ConditionTag Name=\"Online\"");
                // These edits put an XML comment right before a tag, a variable in a set and a
                // variable in the EN_PDF target, so the reader meets comment nodes among the
                // elements it reads.
                workspace.EditFile(@"en/Manual/Project/VariableSets/General.flvar", "<Variable Name=\"Version\"", "<!-- print --><Variable Name=\"Version\"");
                workspace.EditFile(EN_PDF, "<Variable Name=\"General/Version\">", "<!-- print --><Variable Name=\"General/Version\">");
                workspace.Generate();

                // The anchor's sets are copied into the other language.
                Assert.True(File.Exists(workspace.TargetFile(@"fr/Manual/Project/ConditionTagSets/Default.flcts")));
                Assert.True(File.Exists(workspace.TargetFile(@"fr/Manual/Project/VariableSets/General.flvar")));

                // Status is read per target: FR_PDF has Print included and Online excluded, while
                // EN_HTML5 leaves Online Not Set.
                Assert.Equal("Include", workspace.Row("Conditional Text", FR_PDF, "Default.Print")["Status"]);
                Assert.Equal("Exclude", workspace.Row("Conditional Text", FR_PDF, "Default.Online")["Status"]);
                Assert.Equal("Not Set", workspace.Row("Conditional Text", EN_HTML5, "Default.Online")["Status"]);
                var version = workspace.Row("Variables", EN_PDF, "General/Version");
                // For EN_PDF's General/Version, the row holds the target's value, the set's
                // default and the comment, read past the XML comment added above the variable.
                Assert.Equal(("print", "2.0", "Version for print"), (version["Target Value"], version["Default Value"], version["Comment"]));
                // PDF options appear by display name rather than stored value; later tests show
                // JPEG Quality 50 as Low and 10 as Minimum, and a boolean as Yes.
                Assert.Equal(("High", "Yes", "Docs Team"), (workspace.Row("PDF Options", FR_PDF)["JPEG Quality"],
                    workspace.Row("PDF Options", FR_PDF)["Downsample images above threshold"], workspace.Row("PDF Options", FR_PDF)["Author"]));
                Assert.Equal("Manuel.pdf", workspace.Row("General", FR_PDF)["Output File"]);
                Assert.Equal("fr-fr", workspace.Row("Language", FR_PDF)["Target Language"]);
                Assert.Equal("No", workspace.Row("Build Configuration", EN_PDF)["Build Target"]);
                // A first generate marks no row: every Change cell is empty on each tab but Build
                // Configuration, which this check leaves out.
                Assert.All(TABS.Skip(1), tab => Assert.All(workspace.Rows(tab), row => Assert.Equal("", row["Change"])));

                using (var book = new XLWorkbook(workspace.Sheet))
                {
                    // Both lists are sorted before comparing, so only the set of tab names counts,
                    // not their order in the workbook.
                    Assert.Equal(TABS.OrderBy(t => t), book.Worksheets.Select(s => s.Name).OrderBy(t => t));
                    var sheet = book.Worksheet("Build Configuration");
                    Assert.True(sheet.IsProtected);
                    Assert.True(sheet.AutoFilter.IsEnabled);
                    // A split row of 1 keeps the header row in view, on a tab that is protected
                    // and has its auto-filter on.
                    Assert.Equal(1, sheet.SheetView.SplitRow);
                    // Column A, Build Target, is the one editable column, with its options as a list.
                    Assert.False(sheet.Cell(2, 1).Style.Protection.Locked);
                    Assert.True(sheet.Cell(2, 2).Style.Protection.Locked);
                    Assert.True(sheet.Cell(1, 1).Style.Protection.Locked);
                    // The list validation is stored as one quoted, comma-separated string of the
                    // column's options.
                    Assert.Equal("\"Yes,No\"", sheet.Cell(2, 1).GetDataValidation().Value);
                    // The header of the editable column and that of a locked column are told apart
                    // by their fill, compared as ARGB values.
                    Assert.Equal(System.Drawing.Color.FromArgb(132, 245, 83).ToArgb(), sheet.Cell(1, 1).Style.Fill.BackgroundColor.Color.ToArgb());
                    Assert.Equal(System.Drawing.Color.FromArgb(255, 238, 153).ToArgb(), sheet.Cell(1, 2).Style.Fill.BackgroundColor.Color.ToArgb());
                    // The anchor's rows come first and are coloured; the other language's are not.
                    Assert.Equal("en", sheet.Cell(3, 5).GetString());
                    // Column E gives the row's language, and the fill of column D tells the two
                    // languages apart.
                    Assert.Equal(ProgramVariables.SOURCE_COLOR.ToArgb(), sheet.Cell(3, 4).Style.Fill.BackgroundColor.Color.ToArgb());
                    Assert.Equal("fr", sheet.Cell(4, 5).GetString());
                    Assert.Equal(ProgramVariables.LOCKED_COLOR.ToArgb(), sheet.Cell(4, 4).Style.Fill.BackgroundColor.Color.ToArgb());
                }
            }
        }

        [Fact]
        public void ALaterGenerateMarksWhatChangedAndKeepsTheNotes()
        {
            using (var workspace = new Workspace())
            {
                workspace.Generate();
                workspace.SetCell("General", EN_PDF, null, "TW Notes", "check the title page");
                // After the first generate, a note is typed into TW Notes. The group is then
                // changed four ways: an output file is renamed, a tag and a variable are added to
                // the anchor's sets, and FR_HTML5's target file is deleted.
                workspace.EditFile(EN_PDF, "OutputFile=\"Manual.pdf\"", "OutputFile=\"Guide.pdf\"");
                workspace.EditFile(@"en/Manual/Project/ConditionTagSets/Default.flcts", "</CatapultConditionTagSet>", "<ConditionTag Name=\"Draft\" /></CatapultConditionTagSet>");
                workspace.EditFile(@"en/Manual/Project/VariableSets/General.flvar", "</CatapultVariableSet>", "<Variable Name=\"Edition\">Pro</Variable></CatapultVariableSet>");
                File.Delete(workspace.TargetFile(FR_HTML5));
                // A tab left with one cell, its first header, reads as a tab without rows.
                using (var book = new XLWorkbook(workspace.Sheet))
                {
                    var tab = book.Worksheet("PDF Options");
                    string header = tab.Cell(1, 1).GetString();
                    // Clear empties the whole tab, values and formats; writing the first header
                    // back leaves a used range of one cell.
                    tab.Clear();
                    tab.Cell(1, 1).Value = header;
                    book.Save();
                }

                workspace.Run("/generate");

                var general = workspace.Row("General", EN_PDF);
                // Only EN_PDF's General row is marked Changed, and the note typed by hand survives
                // the regenerate.
                Assert.Equal(("Guide.pdf", "Changed", "check the title page"), (general["Output File"], general["Change"], general["TW Notes"]));
                Assert.Equal("", workspace.Row("General", EN_HTML5)["Change"]);
                // Additions to the anchor's sets show on the other language as New ConditionTag
                // and New Variable. The deleted target keeps its row, marked Target not found.
                Assert.Equal("New ConditionTag", workspace.Row("Conditional Text", FR_PDF, "Default.Draft")["Change"]);
                Assert.Equal("New Variable", workspace.Row("Variables", EN_HTML5, "General/Edition")["Change"]);
                Assert.Equal("Target not found", workspace.Row("Language", FR_HTML5)["Change"]);
                // The cleared tab is rebuilt with two rows, one each for EN_PDF and FR_PDF.
                Assert.Equal(2, workspace.Rows("PDF Options").Count);
            }
        }

        [Fact]
        public void SourceMarksTheAnchorsChangesOnTheOtherLanguagesAndForceOverridesThem()
        {
            using (var workspace = new Workspace())
            {
                workspace.Generate();
                // Only the anchor's PDF target is edited, from 90 to 50.
                workspace.EditFile(EN_PDF, "JPEGQuality=\"90\"", "JPEGQuality=\"50\"");

                workspace.Generate("/source");
                Assert.Equal(("Changed", "Low"), (workspace.Row("PDF Options", EN_PDF)["Change"], workspace.Row("PDF Options", EN_PDF)["JPEG Quality"]));
                // With /source, the anchor row shows its new value and Changed, while the fr row
                // keeps High and is marked Attention.
                Assert.Equal(("Attention", "High"), (workspace.Row("PDF Options", FR_PDF)["Change"], workspace.Row("PDF Options", FR_PDF)["JPEG Quality"]));

                workspace.EditFile(EN_PDF, "JPEGQuality=\"50\"", "JPEGQuality=\"10\"");
                workspace.Generate("/source", "/force");
                // Adding /force writes the anchor's value over the fr row, here Minimum from 10,
                // and marks the row Forced.
                Assert.Equal(("Forced", "Minimum"), (workspace.Row("PDF Options", FR_PDF)["Change"], workspace.Row("PDF Options", FR_PDF)["JPEG Quality"]));
            }
        }

        [Fact]
        public void CleanupRemovesTagsAndTargetsThatAreGone()
        {
            using (var workspace = new Workspace())
            {
                workspace.Generate();
                workspace.EditFile(@"en/Manual/Project/ConditionTagSets/Default.flcts", "<ConditionTag Name=\"Internal\" Comment=\"Not for customers\" />", "");
                File.Delete(workspace.TargetFile(FR_HTML5));

                // The Internal tag was removed from the anchor's set and FR_HTML5's target
                // deleted, so /cleanup must drop their rows on every tab.
                workspace.Generate("/cleanup");

                Assert.DoesNotContain(workspace.Rows("Conditional Text"), r => r["Tag"] == "Default.Internal");
                Assert.All(TABS, tab => Assert.DoesNotContain(workspace.Rows(tab), r => r["Target File"] == FR_HTML5));
                // Four targets less the deleted one leave three General rows.
                Assert.Equal(3, workspace.Rows("General").Count);
            }
        }

        [Fact]
        public void FilterShowsOnlyRowsWithAChangeMarkAndUnfilterShowsAll()
        {
            using (var workspace = new Workspace())
            {
                workspace.Generate();
                workspace.EditFile(EN_PDF, "OutputFile=\"Manual.pdf\"", "OutputFile=\"Guide.pdf\"");
                // One change is made and marked before filtering, so /filter has a row to show.
                workspace.Run("/generate");

                workspace.Run("/filter");
                using (var book = new XLWorkbook(workspace.Sheet))
                {
                    var general = book.Worksheet("General");
                    // On General only the changed row stays visible, read by its first column.
                    Assert.Equal(new[] { "Guide.pdf" }, general.RangeUsed().Rows().Skip(1).Where(r => !r.WorksheetRow().IsHidden).Select(r => r.Cell(1).GetString()));
                    // Rows 2 to 5 of Language hold the four targets, none marked, so all four are
                    // hidden.
                    Assert.True(Enumerable.Range(2, 4).All(r => book.Worksheet("Language").Row(r).IsHidden));
                    Assert.False(book.Worksheet("Build Configuration").Row(2).IsHidden);
                }

                workspace.Run("/unfilter");
                using (var book = new XLWorkbook(workspace.Sheet))
                {
                    // After /unfilter no used row of any tab is hidden, yet General keeps its
                    // auto-filter.
                    Assert.All(book.Worksheets, sheet => Assert.DoesNotContain(sheet.RangeUsed().Rows(), r => r.WorksheetRow().IsHidden));
                    Assert.True(book.Worksheet("General").AutoFilter.IsEnabled);
                }
            }
        }

        [Fact]
        public void UpdateWritesTheEditedWorkbookIntoTheTargetFiles()
        {
            using (var workspace = new Workspace())
            {
                // Before any workbook exists, an update says so, writes no target file and keeps
                // the run configuration.
                var files = Directory.GetFiles(workspace.Group, "*", SearchOption.AllDirectories).Select(File.ReadAllText).ToList();
                // With no workbook yet, the text of every file in the group is compared before and
                // after the run, so any write would show; the configuration is still saved.
                Assert.Contains("No sheet found", workspace.Run($"group({workspace.Group})", "anchor(en)", $"sheet({workspace.Sheet})", "/update"));
                Assert.Equal(files, Directory.GetFiles(workspace.Group, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
                Assert.True(File.Exists(workspace.Configuration));

                workspace.Generate();
                // The edits cover every tab but Build Configuration: a status, a variable, two PDF
                // options given by display name, a PDF title, an output file and a language.
                workspace.SetCell("Conditional Text", FR_PDF, "Default.Online", "Status", "Include");
                workspace.SetCell("Variables", FR_PDF, "General/Product", "Target Value", "Gadget");
                workspace.SetCell("PDF Options", FR_PDF, null, "JPEG Quality", "Minimum");
                workspace.SetCell("PDF Options", FR_PDF, null, "Downsample images above threshold", "No");
                workspace.SetCell("PDF Options", FR_PDF, null, "Title", "Manuel");
                workspace.SetCell("General", FR_PDF, null, "Output File", "Handbuch.pdf");
                workspace.SetCell("Language", FR_PDF, null, "Target Language", "de");

                workspace.Run("/update");

                var target = new XmlDocument();
                target.Load(workspace.TargetFile(FR_PDF));
                var root = target.DocumentElement;
                // Online joins Print in the include list. Quoted tags are joined with or, and the
                // expression ends in a space.
                Assert.Equal("exclude[\"Default.Internal\"] include[\"Default.Print\" or \"Default.Online\"] ", root.GetAttribute("ConditionTagExpression"));
                Assert.Equal(("Handbuch.pdf", "de"), (root.GetAttribute("OutputFile"), root.GetAttribute("TargetLanguage")));
                Assert.Equal("Gadget", root.SelectSingleNode("Variables/Variable[@Name='General/Product']").InnerText);
                Assert.Equal("print", root.SelectSingleNode("Variables/Variable[@Name='General/Version']").InnerText);
                // Display values are written back as stored ones, Minimum as 10 and No as false,
                // while General/Version keeps print and the unedited PageLayout reads SinglePage.
                Assert.Equal(("10", "false", "SinglePage"), (root.SelectSingleNode("PDF/@JPEGQuality").Value,
                    root.SelectSingleNode("PDF/@DownsampleImages").Value, root.SelectSingleNode("PDF/@PageLayout").Value));
                Assert.Equal("Manuel", root.SelectSingleNode("DocumentProperties/@Title").Value);
            }
        }

        [Fact]
        public void RowsLimitsTheRowsOfEachTab()
        {
            using (var workspace = new Workspace())
            {
                // rows(3) caps each tab at three used rows, header included. Conditional Text,
                // which has 12 rows when unlimited, is cut to exactly three.
                workspace.Generate("rows(3)");

                using (var book = new XLWorkbook(workspace.Sheet))
                {
                    Assert.All(book.Worksheets, sheet => Assert.True(sheet.RangeUsed().RowCount() <= 3));
                    Assert.Equal(3, book.Worksheet("Conditional Text").RangeUsed().RowCount());
                }
            }
        }

        [Fact]
        public void TheSavedConfigurationServesALaterRun()
        {
            using (var workspace = new Workspace())
            {
                // The first run saves the group folder, workbook path, anchor and Flare folder.
                // The second, with /generate alone, rebuilds the deleted workbook from that saved
                // configuration.
                workspace.Run($"group({workspace.Group})", "anchor(en)", $"sheet({workspace.Sheet})", "flare(/opt/Flare.app)", "/generate");
                File.Delete(workspace.Sheet);

                string output = workspace.Run("/generate");

                Assert.Contains("Conditional Text: 12 rows", output);
                Assert.Equal(4, workspace.Rows("General").Count);
                var configuration = new XmlDocument();
                configuration.Load(workspace.Configuration);
                var root = configuration.DocumentElement;
                Assert.Equal(("/opt/Flare.app", workspace.Sheet), (root.GetAttribute("FlareFolder"), root.GetAttribute("SheetPath")));
                Assert.Equal(("en", workspace.Group), (root.SelectSingleNode("ProjectGroup/@AnchorProject").Value, root.SelectSingleNode("ProjectGroup/@Path").Value));
                // Each language folder of the group is saved as an Origin; the names are compared
                // sorted.
                Assert.Equal(new[] { "en", "fr" }, root.SelectNodes("ProjectGroup/Origin/@FolderName").Cast<XmlNode>().Select(n => n.Value).OrderBy(n => n));
            }
        }

        [Fact]
        public void AGroupFolderBelowOrAtTheWorkingFolderGivesTheSameWorkbook()
        {
            using (var workspace = new Workspace())
            {
                // Here group and sheet are given relative to the working folder: first from the
                // folder above the group, then from inside it with ../.
                workspace.RunIn(workspace.Folder, "group(group)", "anchor(en)", "sheet(targets.xlsx)", "/generate");
                AssertTheSameWorkbook(workspace);
            }
            using (var workspace = new Workspace())
            {
                workspace.RunIn(workspace.Group, "group(.)", "anchor(en)", "sheet(../targets.xlsx)", "/generate");
                AssertTheSameWorkbook(workspace);
                // The working folder is saved so that a later run there reads it back.
                workspace.RunIn(workspace.Group, "/generate");
                AssertTheSameWorkbook(workspace);
            }
        }

        /// <summary>
        /// Checks the marks of a full generate: fr's copied set, the four targets in General in
        /// this order, a status from FR_PDF, and all 12 Conditional Text rows.
        /// </summary>
        private static void AssertTheSameWorkbook(Workspace workspace)
        {
            Assert.True(File.Exists(workspace.TargetFile(@"fr/Manual/Project/ConditionTagSets/Default.flcts")));
            Assert.Equal(new[] { EN_HTML5, EN_PDF, FR_HTML5, FR_PDF }, workspace.Rows("General").Select(r => r["Target File"]));
            Assert.Equal("Include", workspace.Row("Conditional Text", FR_PDF, "Default.Print")["Status"]);
            Assert.Equal(12, workspace.Rows("Conditional Text").Count);
        }
    }
}
