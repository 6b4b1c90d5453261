/*
 * Checks rules held by the model rather than a whole run. One test covers a tag that appears in
 * both the exclude and the include list of a condition expression, and how the expression is
 * written back. Another covers how an evaluated variable definition picks the option for a target.
 * A third covers how sheet columns turn stored values into the names shown in the workbook and
 * back.
 */
using System.Xml;
using Flare_Target_Spreadsheets.Model.Sheets;
using Flare_Target_Spreadsheets.Model.Variables;
using Xunit;
using static Flare_Target_Spreadsheets.Tests.Workspace;

namespace Flare_Target_Spreadsheets.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ATagInBothListsIsExcludedAndAnEmptyListIsWrittenEmpty()
        {
            using (var workspace = new Workspace())
            {
                // The edit leaves Default.Print in both lists, and it reads as Exclude, so exclude
                // wins. Setting Online back to Not Set and updating drops it; the include list,
                // left empty, is still written as include[], and the expression keeps its trailing
                // space.
                workspace.EditFile(EN_HTML5, "exclude[&quot;Default.Print&quot;] include[]",
                    "exclude[&quot;Default.Print&quot; or &quot;Default.Online&quot;] include[&quot;Default.Print&quot;]");
                workspace.Generate();

                Assert.Equal("Exclude", workspace.Row("Conditional Text", EN_HTML5, "Default.Print")["Status"]);
                Assert.Equal("Exclude", workspace.Row("Conditional Text", EN_HTML5, "Default.Online")["Status"]);
                Assert.Equal("Not Set", workspace.Row("Conditional Text", EN_HTML5, "Default.Internal")["Status"]);

                workspace.SetCell("Conditional Text", EN_HTML5, "Default.Online", "Status", "Not Set");
                workspace.Run("/update");

                var target = new XmlDocument();
                target.Load(workspace.TargetFile(EN_HTML5));
                Assert.Equal("exclude[\"Default.Print\"] include[] ", target.DocumentElement.GetAttribute("ConditionTagExpression"));
            }
        }

        [Fact]
        public void AnEvaluatedDefinitionGivesTheOptionOfTheTargetValueOrADefault()
        {
            // Options are looked up by target key. Of the two web options, the first added is
            // returned. A target with no option gets the pair Default Value and the variable name
            // in brackets.
            var definition = new EvaluatedDefinition("Version");
            definition.AddOption("print", "Version for print", "2.0");
            definition.AddOption("web", "Version for the web", "2.0 online");
            definition.AddOption("web", "A second web option", "3.0");

            Assert.Equal(("Version for the web", "2.0 online"), definition.GetFitForTargetValue("web"));
            Assert.Equal(("Default Value", "[Version]"), definition.GetFitForTargetValue("tablet"));
        }

        [Fact]
        public void OptionColumnsShowTheirNamesAndReadThemBack()
        {
            // The third argument gives the column's type. A boolean shows true and false as Yes
            // and No, and offers those two plus an empty entry as filter strings.
            var boolean = new SheetColumn("Tagged", "Generate tagged PDF", "boolean");
            Assert.Equal(("Yes", "No"), (boolean.GetDisplayAlias("true"), boolean.GetDisplayAlias("false")));
            Assert.Equal("false", boolean.GetNameFromAlias("No"));
            Assert.Equal(new[] { "Yes", "No", "" }, boolean.FilterStrings);
            Assert.False(boolean.IsLocked);

            // A comma list of name/alias pairs shows the alias and reads it back to the name; an
            // entry without a slash, such as Custom, is its own name.
            var options = new SheetColumn("PageMode", "Navigation", "UseNone/Page Only,Custom");
            Assert.Equal("Page Only", options.GetDisplayAlias("UseNone"));
            Assert.Equal("UseNone", options.GetNameFromAlias("Page Only"));
            Assert.Equal("Custom", options.GetNameFromAlias("Custom"));
            // Text that is no option's name passes through both ways.
            Assert.Equal("typed text", options.GetNameFromAlias("typed text"));
            Assert.Equal("Other", options.GetDisplayAlias("Other"));

            var text = new SheetColumn("Title", "Title", "string");
            Assert.Null(text.FilterStrings);
            Assert.False(text.IsLocked);
            // A plain string column has no filter strings and stays unlocked, while a column built
            // without a type is locked.
            Assert.True(new SheetColumn("target", "Target File").IsLocked);
        }
    }
}
