using System.Collections.Generic;
using System.IO;
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Linq;

namespace Flare_Target_Spreadsheets.Util
{
    public class Utilities
    {
        /// <summary>
        /// Given a root path and a child path computes and returns a substring of <c>child</c> 
        /// that describes the path of <c>child</c> relative to <c>root</c>
        /// </summary>
        /// <param name="parentPath">The root path</param>
        /// <param name="childPath">The child path</param>
        /// <returns></returns>
        public static string GetPathInRelationToRoot(string parentPath, string childPath)
        {
            // Matching is case-sensitive and plain text, so a root of C:\Docs with a child of
            // c:\docs\a comes back unchanged.
            if (!childPath.StartsWith(parentPath)) { return childPath; }
            if (parentPath.Length > childPath.Length) { return ""; }

            // For example, root C:\Docs and child C:\Docs\Proj\a.flprj give Proj\a.flprj once the
            // leading backslash, or the directory separator of this platform, is removed.
            string output = childPath.Substring(parentPath.Length);
            if (output.StartsWith(@"\") || output.StartsWith(Path.DirectorySeparatorChar.ToString())) { output = output.Substring(1); }
            // A sibling whose name only begins with the root's, e.g. C:\Docs2 for C:\Docs, is no child.
            else if (output.Length > 0 && !parentPath.EndsWith(@"\") && !parentPath.EndsWith(Path.DirectorySeparatorChar.ToString())) { return childPath; }

            return output;
        }

        /// <summary>
        /// Returns the result of <c>GetPathInRelationToRoot</c> with the parent path argument equal to
        /// the value returned by <c>Directory.GetCurrentDirectory()</c>
        /// </summary>
        public static string GetPathInRelationToRoot(string childPath)
        {
            return GetPathInRelationToRoot(Directory.GetCurrentDirectory(), childPath);
        }

        /// <summary>
        /// Returns a substring of the root path argument up to the first occurance of <c>searchString</c>.
        /// If <c>searchString</c> is not found, then this method throws an <c>ArgumentException</c>
        /// </summary>
        /// <param name="rootPath"></param>
        /// <param name="searchString"></param>
        /// <returns></returns>
        public static string GetPathUntil(string rootPath, string searchString)
        {
            int length = 0;
            string tempRoot = rootPath;
            // The loop drops one leading character at a time, so length ends as the index of the
            // first match. For example, C:\A\Project\x with search Project gives C:\A.
            while (!tempRoot.StartsWith(searchString))
            {
                tempRoot = tempRoot.Substring(1);
                ++length;

                // The search text is never checked against the last single character, so a match
                // that begins there also throws.
                if (string.IsNullOrEmpty(tempRoot))
                {
                    throw new ArgumentException("No occurance of " + searchString + " was found in " + rootPath);
                }
            }

            String result = rootPath.Substring(0, length);
            while (result.EndsWith(@"\")) { result = result.Substring(0, result.Length - 1); }
            return result;
        }

        /// <summary>
        /// Locates the list of installed versions of Flare on the current machine.
        /// Results in the return value are in the form of a list of pairs where the first item in the pair is 
        /// the year of the installation and the second item is the installation path.
        /// </summary>
        /// <returns></returns>
        public static List<(string, string)> LocateFlareInstallations()
        {
            List<(string, string)> installs = new List<(string, string)>();

            string progFilesDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "MadCap Software"
            );

            string wow6432Dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "MadCap Software"
            );

            if (Directory.Exists(progFilesDir))
            {
                foreach (string programDirectory in Directory.GetDirectories(progFilesDir))
                {
                    
                    string executablePath = Path.Combine(
                        Path.GetFullPath(programDirectory),
                        @"Flare.app\madbuild.exe"
                    );

                    if (File.Exists(executablePath))
                    {
                        installs.Add(InitializeInstallationOption(programDirectory, false));
                    }
                }
            }
            
            // On a 32-bit process both special folders can resolve to the same directory; the
            // inequality check keeps installations from being listed twice.
            if (Directory.Exists(wow6432Dir) && wow6432Dir != progFilesDir)
            {
                foreach (string programDirectory in Directory.GetDirectories(wow6432Dir))
                {

                    string executablePath = Path.Combine(
                        Path.GetFullPath(programDirectory),
                        @"Flare.app\madbuild.exe"
                    );

                    if (File.Exists(executablePath))
                    {
                        installs.Add(InitializeInstallationOption(programDirectory, true));
                    }
                }
            }
            return installs;
        }

        /// <summary>
        /// Given a root path and a filter string, returns all files contained beneath the given
        /// directory meeting the filter, where only if <c>searchBelowFoundFiles</c> is <c>true</c>, then
        /// search will recursively check for other qualifying file names below files matching the filter.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="filter"></param>
        /// <param name="searchBelowFoundFiles"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetContainedFilesByFilter(string root, string filter, bool searchBelowFoundFiles)
        {
            if (!Directory.Exists(root)) {  yield break; }

            bool foundFile = false;
            foreach(string file in Directory.GetFiles(root, filter))
            {
                foundFile = true;
                yield return file;
            }

            // When files match here and deeper searching is off, subfolders are skipped, so only
            // the shallowest matching folders on each branch are returned.
            if (!searchBelowFoundFiles & foundFile) { yield break; }

            // run recursive search
            foreach (string directory in Directory.GetDirectories(root))
            {
                foreach(string file in GetContainedFilesByFilter(directory, filter, searchBelowFoundFiles))
                {
                    yield return file;
                }
            }
        }

        /// <summary>
        /// Obtains the first file within the given path meeting the filter criteria provided by <c>filter</c><br />
        /// If the argument provided via <c>path</c> is a directory then this method immediately searches path for
        /// the intended file. Otherwise, if the argument is a file then this method begins searching in the directory
        /// with which the file is stored.<br />
        /// If no file is found using <c>filter</c> in the directory specified through <c>path</c>, then this method 
        /// continues to iterate through element directories of until a qualifing file is found.<br />
        /// If no file is found anywhere in the file tree provided through <c>path</c> then this function will return
        /// <c>null</c> at some point.
        /// </summary>
        /// <param name="path">the directory or file from which this method begins to search from</param>
        /// <param name="filter">the file filter within File.GetFiles that this method uses to search for files</param>
        /// <returns>the stored file qualifying the files selecion within File.GetFiles; null if not found</returns>
        public static string GetFirstFileInParentDirectoryByFilter(string path, string filter)
        {
            // A path that is neither a file nor a directory returns null straight away.
            if (!Directory.Exists(path) && !System.IO.File.Exists(path)) { return null; }

            if (!Directory.Exists(path)) { path = Directory.GetParent(path).FullName; }

            string[] files = Directory.GetFiles(path, filter);
            if (files.Length != 0)
            {
                return files[0];
            }

            // The search climbs one directory per call, and ends with null at a drive root, whose
            // parent is null.
            DirectoryInfo parent = Directory.GetParent(path);
            return parent == null ? null : GetFirstFileInParentDirectoryByFilter(parent.FullName, filter);
        }

        /// <summary>
        /// Validates the given path to the specified file extension:<br />
        /// returns <c>true</c> if and only if the given path leads to a valid file input.
        /// In the situation where the extension is <c>null</c>, then this method will return
        /// <c>true</c> if the argument points to any valid file
        /// </summary>
        /// <param name="path">The file path to evaluate</param>
        /// <param name="extension">the only valid outputed extension for validations</param>
        /// <returns></returns>
        public static bool IsValidPath(string path, string extension)
        {
            if (path == null) { return false; }

            if (string.IsNullOrWhiteSpace(path)) { return false; }

            string checkFile = path;
            // When an extension is given, only the parent folder has to exist; the file itself
            // does not, so this also validates save targets.
            if (extension != null) { checkFile = Directory.GetParent(path).FullName; }

            if (!Directory.Exists(checkFile)) { return false; }

            if (extension != null)
            {
                string pathExtension = Path.GetExtension(path);
                // The comparison is case-sensitive and includes the dot, so .xlsx must be passed,
                // and .XLSX does not match it.
                if (extension.Equals(pathExtension))
                {
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns <c>true</c> and only if the path with which this method was called
        /// constitutes a valid directory path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsValidDirectoryPath(string path)
        {
            return IsValidPath(path, null);
        }

        /// <summary>
        /// Takes the given path and clears the underlying read-only flag if it exists.
        /// Nonexistent files are ignored.
        /// </summary>
        /// <param name="path"></param>
        public static void ClearReadOnlyFlag(string path)
        {
            if (!File.Exists(path)) { return; }

            FileInfo fileInfo = new FileInfo(path);
            fileInfo.IsReadOnly = false;
        }

        /// <summary>
        /// Converts the given file (not regex) path to a regular expression that can
        /// be compared to other file paths.<br />
        /// Escapes characters in the argument that need to be escaped
        /// </summary>
        /// <param name="path">The file path to convert</param>
        /// <returns></returns>
        public static Regex ConvertPathToRegex(string path)
        {
            // escape every character with a meaning in a regular expression: dots, backslashes,
            // parentheses, plus signs, brackets and the rest
            path = Regex.Escape(path);

            // convert asterisk to regular wildcard format
            path = path.Replace(@"\*", ".+");

            return new Regex(path);
        }

        /// <summary>
        /// Returns <c>true</c> if and only if the given path matches at least one pattern within
        /// <c>excludedPatterns</c>
        /// </summary>
        /// <param name="path"> The path to analyze</param>
        /// <param name="excludedPatterns">A set of file patterns pre-converted to regular expressions</param>
        /// <returns></returns>
        public static bool MatchesPatternIn(string path, IEnumerable<Regex> excludedPatterns)
        {
            // tag directory paths with a trailing dot
            // this allows any directory ending with a trailing asterisk to be treated
            // as matching the directory
            // e.g. path/to/*.tbl will also match path/to
            if (IsValidDirectoryPath(path) && !path.EndsWith("\\"))
            {
                // Appending \. lets a pattern like dir\*.tbl, which becomes dir\\.+[.]tbl, match
                // the folder dir itself.
                path += @"\.";
            }

            foreach (Regex pattern in excludedPatterns)
            {
                if (pattern.IsMatch(path)) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Returns a hash set of all regular expression matches from <c>input</c> matching the <c>regex</c>
        /// </summary>
        /// <param name="input"></param>
        /// <param name="regex"></param>
        /// <returns></returns>
        public static HashSet<string> GetAllMatches(string input, Regex regex)
        {
            // Newlines are removed before matching so that a match can run across line breaks in
            // the input.
            input = input.Trim().Replace("\n", "");
            HashSet<string> set = new HashSet<string>();

            foreach (Match match in regex.Matches(input))
            {
                set.Add(match.Value);
            }

            return set;
        }

        /// <summary>
        /// Accepts a path input folder and sanitizes the input for use by this application.
        /// Inputs of type <c>null</c> and empty type paths will be returned unmodified
        /// </summary>
        /// <param name="path">the path to sanitize</param>
        public static string AppropriatePath(string path)
        {
            if (path == null || path.Length == 0) { return path; }

            Match match = PATH_REGEX.Match(path);
            if (!match.Success) { return path; }

            // For example, .\Projects\Group\\ becomes Projects\Group. The path group excludes
            // dots, so any path that contains a dot fails to match and is returned unchanged.
            return match.Groups["path"].Value;
        }
        static Regex PATH_REGEX = new Regex(@"^([.]\\|\\)?(?<path>[^.]*?)\\*$");




        /// <summary>
        /// Checks if the user has correct access to the path provided.
        /// </summary>
        /// <param name="path">path to check for read / write access</param>
        /// <returns>True iff user has correct access</returns>
        public static bool UserHasAccessToPath(string path)
        {

            // parent directory for files check
            if (File.Exists(path) && !Directory.Exists(path))
            {
                path = Directory.GetParent(path).FullName;
            }

            // no access if path does not exist
            else if (!Directory.Exists(path))
            {
                return false;
            }

            try
            {
                // create a temporary file in the directory to see if it can be written to
                using (FileStream fs = File.Create(Path.Combine(
                    path,
                    Path.GetRandomFileName()),
                    1,
                    FileOptions.DeleteOnClose))
                { }

                return true;
            }

            catch
            {
                return false;
            }

        }


        /// <summary>
        /// Copies a file from its source path to its destination path.
        /// This method will create all directories within the file path.
        /// </summary>
        /// <param name="sourceFilePath">The path to the source file</param>
        /// <param name="destinationFilePath">The path to the destination file</param>
        /// <returns></returns>
        public static bool CopyFileToNewLocation(string sourceFilePath, string destinationFilePath)
        {
            DirectoryInfo directoryInfo = Directory.GetParent(destinationFilePath);
            if (!directoryInfo.Exists) { directoryInfo.Create(); }

            if (File.Exists(destinationFilePath))
            {
                // Clearing attributes first lets the overwriting copy succeed when the target is
                // read-only.
                File.SetAttributes(destinationFilePath, FileAttributes.Normal);
            }

            try {
                File.Copy(sourceFilePath, destinationFilePath, true);
                Log.LogEvent("Copied file " + sourceFilePath + " to " + destinationFilePath + ".");
                return true;
            }

            catch(Exception e){
                Log.LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the specified variable set file to the specified location along with all variable set entries.
        /// </summary>
        /// <param name="sourceFilePath">The original source file path of the variable set</param>
        /// <param name="destinationFilePath"></param>
        /// <returns></returns>
        public static bool CopyVariableSetFile(string sourceFilePath, string destinationFilePath)
        {
            try
            {
                // When the destination does not exist, the whole file is copied; otherwise the
                // variable sets are merged.
                if(!File.Exists(destinationFilePath))
                {
                    return CopyFileToNewLocation(sourceFilePath, destinationFilePath);
                }

                File.SetAttributes(destinationFilePath, FileAttributes.Normal);

                XmlDocument sourceDocument = new XmlDocument();
                XmlDocument destinationDocument = new XmlDocument();



                sourceDocument.Load(sourceFilePath);
                destinationDocument.Load(destinationFilePath);

                // create collection of existing entries
                HashSet<string> currentEntryNames = new HashSet<string>();

                XmlElement destinationRoot = destinationDocument.DocumentElement;

                foreach(XmlElement e in destinationRoot.GetElementsByTagName("Variable"))
                {
                    if (e.HasAttribute("Name"))
                    {
                        currentEntryNames.Add(e.GetAttribute("Name"));
                    }
                }
            
                foreach(XmlElement sourceVariable in sourceDocument.DocumentElement.GetElementsByTagName("Variable"))
                {
                    // Only variables whose Name is not already in the destination are appended;
                    // existing destination values are never overwritten.
                    if (sourceVariable.HasAttribute("Name") && !currentEntryNames.Contains(sourceVariable.GetAttribute("Name")))
                    {
                        XmlNode importedNode = destinationDocument.ImportNode(sourceVariable, true);
                        destinationRoot.AppendChild(importedNode);
                    }
                }

                destinationDocument.Save(destinationFilePath);

                Log.LogEvent("Copied file " + sourceFilePath + " to " + destinationFilePath + ".");
                return true;
            }

            catch(Exception e)
            {
                Log.LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Given the full path of a Flare installation folder and the architecture type (bit32)
        /// determines a <c>(year, installationPath)</c> pair that may be paired to an instalation option
        /// for display within a user-interactive context (GUI or CLI)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bit32"></param>
        /// <returns></returns>
        private static (string, string) InitializeInstallationOption(string path, bool bit32)
        {
            string folderName = Path.GetFileName(path);


            // Replacements are plain substring swaps applied in order, so the folder name Flare 14
            // is shown as Flare 2018.
            folderName = folderName.Replace("14", "2018");
            folderName = folderName.Replace("15", "2019");
            folderName = folderName.Replace("16", "2020");
            folderName = folderName.Replace("17", "2021");


            if (bit32) { folderName += " (x86)"; }
            path = Path.Combine(path, @"Flare.app");

            return (folderName, path);
        }
    }
}
