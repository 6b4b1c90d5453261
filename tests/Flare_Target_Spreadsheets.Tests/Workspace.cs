using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Flare_Target_Spreadsheets.Command;
using Xunit;

// The tests share the console, the working folder and the program's static progress state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Flare_Target_Spreadsheets.Tests
{
    /// <summary>
    /// A temporary folder with a copy of the test project group (languages en, the anchor, and
    /// fr; one project each with a PDF and an HTML5 target), in which the command-line mode runs
    /// as Main runs it after the licence check, with a run configuration of its own.
    /// </summary>
    internal sealed class Workspace : IDisposable
    {
        // Target paths as the sheet shows them, relative to the group folder.
        public const string EN_PDF = @"en/Manual/Project\Targets/PDF.fltar";
        public const string EN_HTML5 = @"en/Manual/Project\Targets/HTML5.fltar";
        public const string FR_PDF = @"fr/Manual/Project\Targets/PDF.fltar";
        public const string FR_HTML5 = @"fr/Manual/Project\Targets/HTML5.fltar";

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "targets-" + Guid.NewGuid().ToString("N"));
        public string Group => Path.Combine(Folder, "group");
        public string Sheet => Path.Combine(Folder, "targets.xlsx");
        public string Configuration => Path.Combine(Folder, "configuration.xml");

        /// <summary>
        /// The repository's stubs folder, which holds the stand-in Flare installation.
        /// </summary>
        public static string Stubs
        {
            get
            {
                var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(folder.FullName, "stubs", "cmd.exe"))) folder = folder.Parent;
                return Path.Combine(folder.FullName, "stubs");
            }
        }

        public Workspace()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProjectGroup");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Group, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        /// <summary>
        /// Runs the command-line mode with the arguments and returns what it printed.
        /// </summary>
        public string Run(params string[] arguments)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                var all = arguments.Concat(new[] { $"config({Configuration})" }).ToArray();
                new CommandControlInterface(new ArgumentSplitter(all)).Launch();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Runs the command-line mode as Run does, from another working folder.
        /// </summary>
        public string RunIn(string workingFolder, params string[] arguments)
        {
            string folder = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(workingFolder);
            try
            {
                return Run(arguments);
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
        }

        public string Generate(params string[] flags)
        {
            return Run(new[] { $"group({Group})", "anchor(en)", $"sheet({Sheet})", "/generate" }.Concat(flags).ToArray());
        }

        public string TargetFile(string targetPath)
        {
            return Path.Combine(Group, targetPath.Replace('\\', '/'));
        }

        /// <summary>
        /// Replaces a text in a file of the group, as a writer edits a target or a set.
        /// </summary>
        public void EditFile(string pathInGroup, string oldText, string newText)
        {
            string path = TargetFile(pathInGroup);
            string text = File.ReadAllText(path);
            Assert.Contains(oldText, text);
            File.WriteAllText(path, text.Replace(oldText, newText));
        }

        /// <summary>
        /// The rows of a tab below its header, each as its cells by header.
        /// </summary>
        public List<Dictionary<string, string>> Rows(string tab)
        {
            using (var book = new XLWorkbook(Sheet))
            {
                var used = book.Worksheet(tab).RangeUsed();
                var headers = used.Row(1).Cells().Select(c => c.GetString()).ToList();
                return used.Rows().Skip(1)
                    .Select(row => headers.Select((header, i) => (header, i)).ToDictionary(h => h.header, h => row.Cell(h.i + 1).GetString()))
                    .ToList();
            }
        }

        /// <summary>
        /// The one row of a tab for a target, and for a tag or variable where the tab has one per
        /// target.
        /// </summary>
        public Dictionary<string, string> Row(string tab, string targetPath, string item = null)
        {
            return Rows(tab).Single(r => r["Target File"] == targetPath && (item == null || r.ContainsValue(item)));
        }

        /// <summary>
        /// Sets a cell of the row found as Row finds it, as a user edits the workbook.
        /// </summary>
        public void SetCell(string tab, string targetPath, string item, string header, string value)
        {
            using (var book = new XLWorkbook(Sheet))
            {
                var used = book.Worksheet(tab).RangeUsed();
                int column = used.Row(1).Cells().First(c => c.GetString() == header).Address.ColumnNumber;
                var row = used.Rows().Skip(1).Single(r => r.Cells().Any(c => c.GetString() == targetPath)
                    && (item == null || r.Cells().Any(c => c.GetString() == item)));
                row.Cell(column).Value = value;
                book.Save();
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
