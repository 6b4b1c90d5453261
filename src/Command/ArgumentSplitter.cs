using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System;

namespace Flare_Target_Spreadsheets.Command
{
    /// <summary>
    /// This class provides the object model for reading arguments from the command line
    /// into the program. This class serves as a container for argument options wherein each
    /// argument is maintained as a flag or as a command with its argument. <br />
    /// Elements are added to the arguments set via the constructor.
    /// Note the syntax for file inputs into arguments changes based on if the argument
    /// is the first or other arguments within a command statement.
    /// <br /> Consult <c>CommandControlInterface</c> for concrete syntax definitions for arguments.
    /// </summary>
    public class ArgumentSplitter
    {
        /// <summary>
        /// A command line flag is a text string preceded by a forward slash.
        /// </summary>
        static string FLAG_REGEX_S = @"(?<=^\/| \/)[^ \/]+";
        /// <summary>
        /// A flag is a slash at the start or after a space, followed by text up to the next space
        /// or slash. For example, /silent gives silent.
        /// </summary>
        static Regex FLAG_REGEX = new Regex(FLAG_REGEX_S);

        /// <summary>
        /// A command is a name followed by its argument in parentheses.
        /// </summary>
        static string COMMAND_REGEX_S = @"(?<= |^)(?<name>[^ ()\/]+)\((?<arg>[^()]*)\)";
        /// <summary>
        /// A command is name(arg), where the argument contains no parentheses. For example,
        /// sheet(C:\out) gives the name sheet and the argument C:\out.
        /// </summary>
        static Regex COMMAND_REGEX = new Regex(COMMAND_REGEX_S);

        /// <summary>
        /// All located command flags within the argument set of the command line arguments.
        /// </summary>
        private List<string> _flags = new List<string>();

        /// <summary>
        /// A value pair items in this set consist of a command and its corresponding argument.
        /// </summary>
        private List<(string, string)> _commands = new List<(string, string)>();


        /// <summary>
        /// Accepts an array of string values parsed directly from the command line
        /// and parses these arguments as deliminated by the regular expressions defined within this class.
        /// </summary>
        /// <param name="args"></param>
        public ArgumentSplitter(string[] args)
        {
            // Arguments are joined with spaces before matching, so quoted arguments that contain
            // spaces lose their boundaries.
            string argsString = string.Join(" ", args);
            
            foreach (Match match in FLAG_REGEX.Matches(argsString))
            {
                AddFlag(match.Value);
            }

            foreach (Match match in COMMAND_REGEX.Matches(argsString))
            {
                string name = match.Groups["name"].Value;
                string arg = match.Groups["arg"].Value;

                AddCommand(name, arg);
            }
        }

        /// <summary>
        /// Returns <c>true</c> iff the command line argument contained the specific flag.
        /// </summary>
        /// <param name="flagName"></param>
        /// <returns></returns>
        public bool HasFlag(string flagName)
        {
            // Flags are stored in lower case, so lookups ignore case; command arguments keep their
            // case.
            return _flags.Contains(flagName.ToLower());
        }

        /// <summary>
        /// Returns <c>true</c> iff the command line argument contained specific commands.
        /// </summary>
        /// <param name="commandName"></param>
        /// <returns></returns>
        public bool HasCommand(string commandName)
        {
            return GetCommandArgument(commandName) != null;
        }

        /// <summary>
        /// Returns the argument of the specified command if the command line argument
        /// contained that command.
        /// 
        /// Returns <c>null</c> otherwise.
        /// </summary>
        /// <returns></returns>
        public string GetCommandArgument(string commandName)
        {
            foreach ((string, string) c in _commands)
            {
                // When a command repeats, the first occurrence wins. An empty argument, as in x(),
                // returns an empty string, so HasCommand is still true.
                if (c.Item1.Equals(commandName.ToLower())) { return c.Item2; }
            }

            return null;
        }

        /// <summary>
        ///  Force the arguments class to accept a flag as in existance.
        ///  This allows for the program to define secondary execution methods.
        /// </summary>
        /// <param name="flagName"></param>
        private void AddFlag(string flagName)
        {
            _flags.Add(flagName.ToLower());
        }

        /// <summary>
        /// Force the arguments class to accept a command as in existance.
        /// This allows for the program to define secondary execution methods.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="arg"></param>
        private void AddCommand(string name, string arg)
        {
            _commands.Add((name.ToLower(), arg));
        }
    }
}
