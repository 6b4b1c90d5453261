using System.Drawing;

namespace Flare_Target_Spreadsheets.Util
{
    /// <summary>
    /// Fixed values of the program: the colours of the workbook and where a Flare project keeps
    /// its files.
    /// </summary>
    public static class ProgramVariables
    {
        /// <summary>
        /// The fill of columns the user cannot edit.
        /// </summary>
        public static readonly Color LOCKED_COLOR = Color.FromArgb(242, 242, 242);

        /// <summary>
        /// The fill of the anchor language's rows.
        /// </summary>
        public static readonly Color SOURCE_COLOR = Color.FromArgb(221, 235, 247);

        /// <summary>
        /// Build logs end in .mclog; Target.GetBuildLogFile needs it as long as ".fltar".
        /// </summary>
        public static readonly string BUILD_LOG_EXTENSION = ".mclog";

        public static readonly string PROJECT_FILE_PATTERN = "*.flprj";

        // Folders below a project folder.
        public static readonly string PATH_CONDITIONTAGFOLDER = "Project\\ConditionTagSets";
        public static readonly string CONDITION_TAG_SET_PATTERN = "*.flcts";
        public static readonly string PATH_VARIABLEFOLDER = "Project\\VariableSets";
        public static readonly string VARIABLE_SET_PATTERN = "*.flvar";
        public static readonly string PATH_TARGETFOLDER = "Project\\Targets";
        public static readonly string TARGET_PATTERN = "*.fltar";
    }
}
