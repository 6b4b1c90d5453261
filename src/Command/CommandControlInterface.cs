/*
 * Runs the command-line mode. Launch loads the saved run configuration, lets ApplyCommands
 * overwrite it and fill a ProjectContainer with the command values, then lets RunSheetJobs run the
 * flags' jobs on that container. ApplyCommands must run first, because it gives the container its
 * workbook path and project group. At the end the configuration is saved with the project origins
 * the container found, and the about window opens last.
 */
using System;
using System.Linq;
using Flare_Target_Spreadsheets.Model;
using Flare_Target_Spreadsheets.Model.Projects;
using Flare_Target_Spreadsheets.UI;
using Flare_Target_Spreadsheets.Util;

namespace Flare_Target_Spreadsheets.Command
{
    /// <summary>
    /// The command-line mode. Its syntax:
    /// <code>
    /// [config(FILE)] [group(FOLDER) anchor(NAME)] [sheet(FILE.xlsx)] [flare(FOLDER)] [rows(N)]
    /// [/update] [/generate [/cleanup] [/source [/force]]] [/filter | /unfilter] [/build] [/about]
    /// </code>
    /// Commands are a name with its argument in parentheses, flags a name after a slash; the
    /// names are read without case. SYNTAX, printed when no flag is given, says what each does.
    /// The values of commands replace those saved in the run configuration, which is saved at the
    /// end; flags run in the order above.
    /// </summary>
    public class CommandControlInterface : IProgramInput
    {
        /// <summary>
        /// A relative name, so it is looked for in the working folder.
        /// </summary>
        private static readonly string DEFAULT_CONFIGURATION = "cachesettings.xml";

        /// <summary>
        /// The tabs whose row counts are printed after /generate, in this order.
        /// </summary>
        private static readonly string[] SHEET_TABS = { "Build Configuration", "Language", "PDF Options", "Variables", "Conditional Text", "General" };

        /// <summary>
        /// Any one of these needs both a project group and a workbook path. That includes /build,
        /// so building also needs a group.
        /// </summary>
        private static readonly string[] SHEET_FLAGS = { "update", "generate", "filter", "unfilter", "build" };

        private static readonly string SYNTAX =
            "Commands, whose values are saved in the run configuration:\n" +
            "  config(FILE)      the run configuration file; cachesettings.xml in the working folder if not given\n" +
            "  group(FOLDER)     the project group folder, with one subfolder per language\n" +
            "  anchor(NAME)      the language folder of the group that the others follow\n" +
            "  sheet(FILE.xlsx)  the workbook\n" +
            "  flare(FOLDER)     the Flare.app folder that holds madbuild.exe\n" +
            "  rows(N)           at most N rows in each tab (not saved)\n" +
            "Flags:\n" +
            "  /update           write the workbook into the target files\n" +
            "  /generate         read the project group into the workbook\n" +
            "    /cleanup        remove tags, variables and targets that are gone instead of marking them\n" +
            "    /source         load the anchor's targets only and mark their changes on the other languages\n" +
            "    /force          force the anchor's changes onto the other languages\n" +
            "  /filter           show only the rows with a change mark\n" +
            "  /unfilter         show all rows\n" +
            "  /build            build the targets marked Yes in the Build Configuration tab\n" +
            "  /about            show what this program is\n" +
            "  /license          open the license window";

        private ArgumentSplitter _arguments;

        public CommandControlInterface(ArgumentSplitter arguments)
        {
            _arguments = arguments;
        }

        public void Launch()
        {
            var configuration = new RunConfiguration();
            // Loaded before the commands are read, so a command's value replaces the saved one.
            configuration.Load(_arguments.GetCommandArgument("config") ?? DEFAULT_CONFIGURATION);

            var container = new ProjectContainer();
            // A refused value ends the run here, before anything is saved, so the configuration
            // file stays as it was.
            if (!ApplyCommands(configuration, container)) return;

            bool sheetJob = SHEET_FLAGS.Any(_arguments.HasFlag);
            if (sheetJob && (configuration.ProjectGroup == null || configuration.SheetPath == null))
            {
                Console.WriteLine("This needs a project group, group(FOLDER) with anchor(NAME), and a workbook, sheet(FILE.xlsx).");
                return;
            }

            if (sheetJob) RunSheetJobs(configuration, container);
            else if (!_arguments.HasFlag("about")) Console.WriteLine(SYNTAX);

            if (configuration.ProjectGroup != null)
            {
                // A job that read no language folders keeps the origins saved before.
                if (container.ProjectOrigins.Any()) configuration.SetProjectOrigins(container.ProjectOrigins);
                // Saved whenever a group is known, even when no job ran. The row limit lives only
                // in the container, so it is never saved.
                configuration.Save();
            }

            // The about window opens after the save, so the configuration is already stored while
            // the window is open.
            if (_arguments.HasFlag("about")) new AboutWindow().Run();
        }

        /// <summary>
        /// Puts the values of the commands given into the configuration and the container. Returns
        /// false, after saying why, when a value is refused.
        /// </summary>
        private bool ApplyCommands(RunConfiguration configuration, ProjectContainer container)
        {
            string groupPath = _arguments.GetCommandArgument("group");
            string anchor = _arguments.GetCommandArgument("anchor");
            // Either command alone is enough, and the missing half comes from the saved group. For
            // example, anchor(FR) alone keeps the saved folder with the new anchor.
            if (groupPath != null || anchor != null)
            {
                groupPath = groupPath ?? configuration.ProjectGroup?.FolderPath;
                anchor = anchor ?? configuration.ProjectGroup?.AnchorLanguage;
                if (!Utilities.IsValidDirectoryPath(groupPath))
                {
                    Console.WriteLine($"The project group folder \"{groupPath}\" does not exist.");
                    return false;
                }
                if (string.IsNullOrEmpty(anchor))
                {
                    Console.WriteLine("A project group needs its anchor language, anchor(NAME).");
                    return false;
                }
                // A new group replaces the saved one, even when neither value changed.
                configuration.ProjectGroup = new ProjectGroup(groupPath, anchor);
            }

            string sheetPath = _arguments.GetCommandArgument("sheet");
            if (sheetPath != null)
            {
                if (!Utilities.IsValidPath(sheetPath, ".xlsx"))
                {
                    Console.WriteLine($"The workbook \"{sheetPath}\" must end in .xlsx and lie in a folder that exists.");
                    return false;
                }
                configuration.SheetPath = sheetPath;
            }

            // The Flare folder is not checked here. Only /build reads it, and only to see whether
            // it is null.
            configuration.FlarePath = _arguments.GetCommandArgument("flare") ?? configuration.FlarePath;

            string rows = _arguments.GetCommandArgument("rows");
            if (rows != null)
            {
                // Only the parse is checked. For example, rows(12a) is refused, but rows(-5) is
                // passed on as -5.
                if (!int.TryParse(rows, out int rowLimit))
                {
                    Console.WriteLine($"The row limit \"{rows}\" is not a whole number.");
                    return false;
                }
                // Kept in the container only, so the limit holds for this run alone.
                container.SheetRowLimit = rowLimit;
            }

            // Taken from the configuration, so a workbook saved by an earlier run is used without
            // sheet(...).
            container.SheetPath = configuration.SheetPath;
            // With no group the container gets none. Launch has already refused workbook jobs in
            // that case.
            if (configuration.ProjectGroup != null) container.SetProjectGroup(configuration.ProjectGroup);
            return true;
        }

        /// <summary>
        /// Each job loads the workbook and closes it again itself. The order is fixed: /update
        /// writes the workbook into the targets before /generate reads the targets back.
        /// </summary>
        private void RunSheetJobs(RunConfiguration configuration, ProjectContainer container)
        {
            if (_arguments.HasFlag("update"))
            {
                // Nothing here calls SaveSheet, so the job changes only the target files.
                container.LoadSheet();
                container.WriteToTargets();
                container.CloseSheet();
            }

            if (_arguments.HasFlag("generate"))
            {
                container.LoadSheet();
                // /cleanup, /source and /force are read only here, so without /generate they do
                // nothing.
                container.LocateFiles(_arguments.HasFlag("cleanup"));
                container.LoadTargets(_arguments.HasFlag("source"), _arguments.HasFlag("force"));
                container.GenerateSheet();
                foreach (string tab in SHEET_TABS)
                    Console.WriteLine($"{tab}: {container.GetRowCountInSheet(tab)} rows");
                container.SaveSheet();
                container.CloseSheet();
            }

            if (_arguments.HasFlag("filter") || _arguments.HasFlag("unfilter"))
            {
                // When both flags are given, /filter is true and wins, so the rows are filtered.
                container.SetChangeColumnsFiltered(_arguments.HasFlag("filter"));
                container.SaveSheet();
                container.CloseSheet();
            }

            if (_arguments.HasFlag("build"))
            {
                // Without a Flare folder, the installations found are listed and nothing is built.
                // The earlier jobs have already run.
                if (configuration.FlarePath == null)
                {
                    Console.WriteLine("No Flare folder is set. Flare installations found:");
                    foreach ((string name, string path) in Utilities.LocateFlareInstallations())
                        Console.WriteLine($"  {name}: {path}");
                    Console.WriteLine("Give the Flare.app folder to build with as flare(FOLDER).");
                }
                else
                {
                    container.LoadSheet();
                    container.BuildTargets(configuration.FlarePath);
                    container.CloseSheet();
                }
            }
        }
    }
}
