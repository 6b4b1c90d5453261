namespace Flare_Target_Spreadsheets.Model
{
    /// <summary>
    /// A change to one cell of a sheet row: in the rows of a category, the row whose InfoColumn
    /// holds InfoFilter gets NewSetting in its ChangeColumn, provided that it still holds
    /// ExpectedSetting. Single-row categories have no InfoColumn.
    /// </summary>
    public class EntryChange
    {
        /// <summary>
        /// How a change is marked; the name is written into the Change column.
        /// </summary>
        public enum Type { Changed, Forced, None }

        public string Category { get; private set; }
        public string InfoColumn { get; private set; }
        public string InfoFilter { get; private set; }
        public string ChangeColumn { get; private set; }
        public string ExpectedSetting { get; set; }
        public string NewSetting { get; private set; }

        public EntryChange(string category, string infoColumn, string infoFilter, string changeColumn, string expectedSetting, string newSetting)
        {
            Category = category;
            InfoColumn = infoColumn;
            InfoFilter = infoFilter;
            ChangeColumn = changeColumn;
            ExpectedSetting = expectedSetting;
            NewSetting = newSetting;
        }
    }
}
