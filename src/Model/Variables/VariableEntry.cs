using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Model.Targets;
using Flare_Target_Spreadsheets.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Flare_Target_Spreadsheets.Model.Variables
{
    /// <summary>
    /// Holds the options of one variable keyed by definition name, with each option's comment and
    /// default value.
    /// </summary>
    public class EvaluatedDefinition
    {
        /// <summary>
        /// The name of the evaluated definition.
        /// </summary>
        public string Name { get; private set; }
        private Dictionary<string, (string comment, string defaultValue)> _definitions;
        /// <summary>
        /// Creates a new evaluated definition;
        /// </summary>
        public EvaluatedDefinition(string name)
        {
            Name = name;
            _definitions = new Dictionary<string, (string, string)>();
        }
        /// <summary>
        /// Adds an option to this evaluated definition.
        /// </summary>
        /// <param name="definition">The definition that an active variableset will use to evaluate itself.</param>
        public void AddOption(string definition, string comment, string defaultValue)
        {
            // If we encounter an error.... 
            if (_definitions.ContainsKey(definition)) { Log.LogNote("A variableset contains more than one EvaluatedDefinition named " + definition + "."); return; }
            // Add the definition;
            _definitions.Add(definition, (comment, defaultValue));
        }
        /// <summary>
        /// Checks whether a fit for the given target exists, and if that is the case, 
        /// returns a suitable tuple with comment and default value accessed from this definition.
        /// </summary>
        public (string selectedComment, string defaultValue) GetFitForTargetValue(string targetValue)
        {
            // With no matching option, the comment is "Default Value" and the value is the
            // variable name in brackets, e.g. "[Version]" for a definition named Version.
            if (_definitions.TryGetValue(targetValue, out (string, string) value))
            {
                // Get comment, default
                return value;
            }
            else { return ("Default Value", $"[{Name}]"); }
        }
    }
    /// <summary>
    /// Represents a single variable.
    /// </summary>
    public class VariableEntry : SheetRow
    {
        /// <summary>
        /// An Evaluated Definition attached to this variable. Will be used to determine how
        /// the data in this variable is set up during modifications and spreadsheet generation.
        /// </summary>
        public EvaluatedDefinition ED;
        /// <summary>
        /// Shared by every VariableEntry; BuildAllColumns replaces the list, so all rows use one
        /// column layout.
        /// </summary>
        private static List<SheetColumn> ALL_COLUMNS;
        /// <summary>
        /// One name-to-index map shared by every entry, matching ALL_COLUMNS.
        /// </summary>
        private static StorageMap<string, int> COLUMN_INDEX_BY_NAME = new StorageMap<string, int>(false);
        public VariableEntry() : base() { }
        /// <summary>
        /// Creates an entry for a variable.
        /// </summary>
        /// <param name="target">The target this variable will be used in.</param>
        /// <param name="variable">The name of the variable.</param>
        /// <param name="defaultValue">The value that will be inserted by default when no target value is present.</param>
        /// <param name="targetValue">The value that should be inserted for this specific target.</param>
        /// <param name="comment">Any comments that should be passed to the worksheet.</param>
        public VariableEntry(Target target, string variable, string defaultValue, string targetValue, string comment)
        {
            Set("outputfile", target.OutputFile);
            Set("targetlanguage", target.TargetLanguage);
            Set("variable", variable);
            Set("default", defaultValue);
            Set("value", targetValue);
            Set("comment", comment);
            Set("origin", target.OriginName);
            Set("target", target.FilePath);
        }

        /// <summary>
        /// Leaves default and comment unset, unlike the constructor above.
        /// </summary>
        public VariableEntry(Target target, string variable, string targetValue)
        {
            Set("outputfile", target.OutputFile);
            Set("targetlanguage", target.TargetLanguage);
            Set("variable", variable);
            Set("value", targetValue);
            Set("origin", target.OriginName);
            Set("target", target.FilePath);
        }
        /// <summary>
        /// Creates an entry from contents in the form of an object array.
        /// </summary>
        /// <param name="vals">The object array containing values to be inserted.</param>
        /// <param name="rowI">The row index within the array.</param>
        public VariableEntry(object[,] vals, int rowI) : base(vals, rowI) { }
        /// <summary>
        /// Inserts information about the target that is about to process this
        /// variable entry, such as what variableset it originated from, what
        /// language it is set in, and if and how it should be moved around
        /// </summary>
        public override void InsertTargetInfoFrom(Target target)
        {
            Set("origin", target.OriginName);
            Set("targetlanguage", target.TargetLanguage);
            Set("type", target.Type);
            Set("target", target.FilePath);
            Set("outputfile", target.OutputFile);
        }
        /// <summary>
        /// Returns a string representative of this target entry.
        /// </summary>
        public override string ToString() => $"VARIABLE-ENTRY[{Get("target")} - {Get("variable")}: {Get("value")}]";
        protected override List<SheetColumn> EnquireAllColumns() => ALL_COLUMNS;
        protected override StorageMap<string, int> GetCellIndicesMap() => COLUMN_INDEX_BY_NAME;
        protected override void BuildAllColumns()
        {
            ALL_COLUMNS = new List<SheetColumn>();

            // The add order sets the column positions, so "value" is column 0 and "type" is the
            // last column. Moving a line moves that column in every sheet.
            AddColumn(new SheetColumn("value", "Target Value", "string"));
            AddColumn(new SheetColumn("default", "Default Value"));
            AddColumn(new SheetColumn("variable", "Variable"));
            AddColumn(new SheetColumn("comment", "Comment"));
            // Only the Change and TW Notes columns get these colour settings.
            AddColumn(new SheetColumn("change", "Change", "string", 200, 255, 176));
            AddColumn(new SheetColumn("notes", "TW Notes", "string", 200, 255, 176));
            AddColumn(new SheetColumn("targetlanguage", "Target Language"));
            AddColumn(new SheetColumn("target", "Target File"));
            AddColumn(new SheetColumn("origin", "Base Folder"));
            AddColumn(new SheetColumn("outputfile", "Output File"));
            AddColumn(new SheetColumn("type", "Type"));
        }
    }
    /// <summary>
    /// A collection representing a loaded variableset.
    /// </summary>
    public class VariableSet
    {
        /// <summary>
        /// The path to the variableset file.
        /// </summary>
        public string FilePath { get; private set; }
        private bool _isLoaded;
        private IList<Variable> _variables = new List<Variable>();

        /// <summary>
        /// Create a new variableset from a file.
        /// </summary>
        /// <param name="filePath">The path to the varset file.</param>
        public VariableSet(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Retrieves variables from a variableset for a specific target.
        /// </summary>
        public IEnumerable<VariableEntry> GetVariablesForTarget(Target target)
        {
            // Loading runs once. The flag is set inside Load before parsing, so after a failed
            // load the set is not tried again. It yields only the variables read before the error.
            if (!_isLoaded)
            {
                try
                {
                    Load();
                }
                catch (System.Exception e)
                {
                    Log.LogError($"An exception occured when loading \"{this}\": {e.Message}");
                }
            }
            foreach (var variable in _variables)
            {
                // The target value is left null here; the comment and default come from the first
                // declaration of the variable.
                yield return new VariableEntry(target, variable.Name, variable.DefaultSetting, null, variable.Comment)
                {
                    ED = variable.ED
                };
            }
        }

        public override string ToString() => $"[VARIABLESET {FilePath}]";

        /// <summary>
        /// Loads the variables from the variableset into memory.
        /// </summary>
        private void Load()
        {
            if (_isLoaded) { return; }
            // Set before parsing so repeated or re-entrant calls never parse the file twice.
            _isLoaded = true;

            var doc = new XmlDocument();
            doc.Load(FilePath);
            var vsName = System.IO.Path.GetFileNameWithoutExtension(FilePath);
            // Throws if the root CatapultVariableSet element is missing, and each child element
            // needs a Name attribute. The caller catches and logs these errors. Comments are
            // skipped.
            foreach (XmlNode variable in doc.SelectSingleNode("CatapultVariableSet").ChildNodes)
            {
                if (variable.NodeType == XmlNodeType.Comment) continue;
                var varName = variable.Attributes["Name"].Value;
                // The key is the set's file name plus the variable name, e.g. "General/Version"
                // for variable Version in General.flvar.
                var fullVariableName = vsName + "/" + varName;
                var defaultSetting = variable.InnerText;
                var comment = variable.Attributes["Comment"] != null ? variable.Attributes["Comment"].Value : null;

                var varEvaluatedDefinitionName = variable.Attributes["EvaluatedDefinition"] != null ? variable.Attributes["EvaluatedDefinition"].Value : null;

                EvaluatedDefinition ed = null;
                // If a variable is associated with an evaluated definition; save that evaluated definition.
                if (varEvaluatedDefinitionName != null)
                {
                    // Later declarations with the same name and an evaluated definition become
                    // options of the first declaration, and no second Variable is added. A later
                    // declaration without one is added as a separate Variable.
                    var previousVar = _variables.FirstOrDefault(v => { return v.Name == fullVariableName; });

                    // If a variable has already been declared within this variableset...
                    if (previousVar != null)
                    {
                        ed = previousVar.ED;
                        if (ed == null)
                        {
                            ed = new EvaluatedDefinition(varName);
                        }
                        ed.AddOption(varEvaluatedDefinitionName, comment, defaultSetting);
                        previousVar.ED = ed;
                        continue;
                    }

                    // The first declaration keeps its own comment and default, and also records
                    // them as an option.
                    ed = new EvaluatedDefinition(varName);
                    ed.AddOption(varEvaluatedDefinitionName, comment, defaultSetting);
                }

                var v = new Variable(fullVariableName, comment, defaultSetting);
                v.ED = ed;
                _variables.Add(v);
            }
        }
    }
    class Variable
    {
        public string Name;
        public string Comment;
        public string DefaultSetting;
        public EvaluatedDefinition ED;
        public Variable(string name, string comment, string defaultSetting)
        {
            Name = name;
            Comment = comment;
            DefaultSetting = defaultSetting;
        }
    }
}
