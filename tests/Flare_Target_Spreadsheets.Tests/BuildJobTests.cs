/*
 * Checks the /build job. Only targets whose Build Target cell is Yes are built, each into its own
 * language, format and user folder. With no Flare folder given, the installations found are listed
 * instead. With no target marked, nothing is built and the run says so.
 */
using System;
using System.IO;
using Xunit;
using static Flare_Target_Spreadsheets.Tests.Workspace;

namespace Flare_Target_Spreadsheets.Tests
{
    public class BuildJobTests
    {
        /// <summary>
        /// Flare folder passed as flare(...) to the build runs; it lies under the Stubs folder,
        /// which the first test also puts on PATH.
        /// </summary>
        private static readonly string FLARE = Path.Combine(Stubs, "MadCap Software", "Flare 17", "Flare.app");

        [Fact]
        public void BuildBuildsTheTargetsMarkedYes()
        {
            using (var workspace = new Workspace())
            {
                workspace.Generate();
                workspace.SetCell("Build Configuration", EN_PDF, null, "Build Target", "Yes");
                workspace.SetCell("Build Configuration", FR_HTML5, null, "Build Target", "Yes");

                string path = Environment.GetEnvironmentVariable("PATH");
                // Puts the Stubs folder first on PATH so programs there are found before any
                // others. The finally block restores the old PATH even if the run throws, so later
                // tests start with the PATH they had.
                Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + path);
                string output;
                try
                {
                    output = workspace.Run("/build", $"flare({FLARE})");
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", path);
                }

                string user = Environment.UserName;
                // Output is looked for under Output, then the current user name, then the target
                // name, with a log named after the target. Only EN_PDF and FR_HTML5 were marked,
                // so fr PDF and en HTML5 must not appear.
                Assert.True(File.Exists(Path.Combine(workspace.Group, "en", "Manual", "Output", user, "PDF", "PDF.mclog")), output);
                Assert.True(File.Exists(Path.Combine(workspace.Group, "fr", "Manual", "Output", user, "HTML5", "HTML5.mclog")), output);
                Assert.False(Directory.Exists(Path.Combine(workspace.Group, "fr", "Manual", "Output", user, "PDF")));
                Assert.False(Directory.Exists(Path.Combine(workspace.Group, "en", "Manual", "Output", user, "HTML5")));
                Assert.Contains("Building completed in", output);
            }
        }

        [Fact]
        public void WithNoFlareFolderTheInstallationsFoundAreListed()
        {
            using (var workspace = new Workspace())
            {
                // Run from the Stubs folder, so the installation found there is listed by its path
                // relative to that folder, followed by the flare(FOLDER) syntax.
                string output = workspace.RunIn(Stubs, $"group({workspace.Group})", "anchor(en)", $"sheet({workspace.Sheet})", "/build");

                Assert.Contains("Flare 2021: MadCap Software/Flare 17/Flare.app", output);
                Assert.Contains("flare(FOLDER)", output);
            }
        }

        [Fact]
        public void WithNoTargetMarkedNothingIsBuilt()
        {
            using (var workspace = new Workspace())
            {
                workspace.Generate();

                string output = workspace.Run("/build", $"flare({FLARE})");

                Assert.Contains("No targets are marked to be built", output);
                Assert.False(Directory.Exists(Path.Combine(workspace.Group, "en", "Manual", "Output")));
            }
        }
    }
}
