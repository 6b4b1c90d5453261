/*
 * Checks what happens before any job runs. It covers splitting arguments into /flags and
 * name(argument) commands, and the license window's messages when activation or a trial is
 * refused. It also covers the about window's text, and the syntax or errors printed when the
 * arguments name no job or fail their checks; in that case no workbook or configuration is
 * written.
 */
using System.IO;
using System.Windows.Forms;
using Flare_Target_Spreadsheets.Command;
using Flare_Target_Spreadsheets.License;
using Flare_Target_Spreadsheets.UI;
using Xunit;

namespace Flare_Target_Spreadsheets.Tests
{
    public class StartTests
    {
        [Fact]
        public void ArgumentsSplitIntoFlagsAndCommands()
        {
            // The mix holds two flags, a command given twice, one argument with a space in it and
            // one empty argument.
            var arguments = new ArgumentSplitter(new[] { "/Generate", "SHEET(Out File.xlsx)", "rows(5)", "rows(7)", "anchor()", "/source" });

            Assert.True(arguments.HasFlag("generate"));
            Assert.True(arguments.HasFlag("SOURCE"));
            Assert.False(arguments.HasFlag("build"));
            // Names are read without case; the argument keeps its case and spaces.
            Assert.Equal("Out File.xlsx", arguments.GetCommandArgument("sheet"));
            // A repeated command gives its first argument.
            Assert.Equal("5", arguments.GetCommandArgument("rows"));
            // An empty argument still counts as the command given.
            Assert.True(arguments.HasCommand("anchor"));
            Assert.Equal("", arguments.GetCommandArgument("anchor"));
            Assert.False(arguments.HasCommand("group"));
        }

        [Fact]
        public void TheLicenseWindowShowsWhyActivationAndTrialAreRefused()
        {
            var manager = new ZENVITIALicenseManager();
            manager.InitializeLicenseManager();
            // A fresh manager reports no valid license, and none of the refused attempts below may
            // change that.
            Assert.False(manager.HasValidLicense);

            using (var window = new LicenseMenu(manager))
            {
                window.Show();
                // Each pair first fails the format check, then fails the activation or trial
                // request itself with a well-formed key or address. Each message lands in the
                // label beside the button used.
                Assert.Equal("Invalid license key format.", Submit(window, "textBox_license", "ABCD-1234", "button_activate", "label_infoLicense"));
                Assert.Equal("License activation failed.", Submit(window, "textBox_license", "ABCD-1234-EFGH-5678", "button_activate", "label_infoLicense"));
                Assert.Equal("Invalid email format.", Submit(window, "textBox_email", "writer.example.com", "button_trial", "label_infoTrial"));
                Assert.Equal("Trial obtainment failed.", Submit(window, "textBox_email", "writer@example.com", "button_trial", "label_infoTrial"));
            }
            Assert.False(manager.HasValidLicense);
        }

        private static string Submit(Form window, string textBox, string text, string button, string label)
        {
            // Controls are found by name, searching nested containers too, so the text is typed
            // and the button clicked as a user would.
            window.Controls.Find(textBox, true)[0].Text = text;
            ((Button)window.Controls.Find(button, true)[0]).PerformClick();
            return window.Controls.Find(label, true)[0].Text;
        }

        [Fact]
        public void TheAboutWindowShowsWhatTheProgramDoesAndItsVersion()
        {
            using (var window = new AboutWindow())
            {
                string text = window.Controls.Find("label_about", true)[0].Text;
                Assert.Contains("v1.0.0.1", text);
                Assert.Contains("build targets", text);
            }
        }

        [Fact]
        public void WithNoFlagTheSyntaxIsPrinted()
        {
            using (var workspace = new Workspace())
            {
                // Group and anchor alone name no job, so only the syntax is printed and no
                // workbook is made.
                string output = workspace.Run($"group({workspace.Group})", "anchor(en)");

                Assert.Contains("sheet(FILE.xlsx)", output);
                Assert.Contains("/generate", output);
                Assert.False(File.Exists(workspace.Sheet));
            }
        }

        [Fact]
        public void RefusedInputIsReportedAndNothingRuns()
        {
            using (var workspace = new Workspace())
            {
                string missingFolder = Path.Combine(workspace.Folder, "missing");

                // Each run breaks one rule: a sheet in a missing folder, an .xls sheet, a missing
                // group folder, and no group at all. A sheet in a missing folder gets the same
                // .xlsx message.
                Assert.Contains("must end in .xlsx", workspace.Run($"group({workspace.Group})", "anchor(en)", $"sheet({missingFolder}/targets.xlsx)", "/generate"));
                Assert.Contains("must end in .xlsx", workspace.Run($"group({workspace.Group})", "anchor(en)", $"sheet({workspace.Folder}/targets.xls)", "/generate"));
                Assert.Contains("does not exist", workspace.Run($"group({missingFolder})", "anchor(en)", $"sheet({workspace.Sheet})", "/generate"));
                Assert.Contains("needs a project group", workspace.Run($"sheet({workspace.Sheet})", "/generate"));

                // None of the refused runs may leave the workbook or the configuration behind.
                Assert.False(File.Exists(workspace.Sheet));
                Assert.False(File.Exists(workspace.Configuration));
            }
        }
    }
}
