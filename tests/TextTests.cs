/*
 * Builds the validation types directly, without running the program, and checks the text they give
 * when rules, groups, stream kinds and failures are turned into strings.
 */
using Newtonsoft.Json.Linq;
using ValidateInfo;
using Xunit;

namespace Tests
{
    public class TextTests
    {
        [Fact]
        public void RulesGroupsKindsAndFailuresDescribeThemselves()
        {
            var width = new MIRule { field = "Video.Width", Value = "1920" };
            Assert.Equal("Video.Width = 1920", width.ToString());
            var group = new MIRuleGroup();
            group.rules.Add(width);
            group.rules.Add(new MIRule { field = "Audio.Channel(s)", Operator = "ge", Value = "2" });
            // A group with no groupOp set joins its rules with "and", and a rule with no Operator
            // prints as "=".
            Assert.Equal("Video.Width = 1920 and Audio.Channel(s) >= 2", group.ToString());

            Assert.Equal("end with", MIUtil.convertOperator("ew"));
            Assert.Equal("not end with", MIUtil.convertOperator("en"));
            Assert.Equal("end with mxf", new MIRule { field = "General.Format", Operator = "ew", Value = "mxf" }.DataS);
            // List values print comma-separated inside parentheses with no spaces.
            Assert.Equal("between (1,10)", new MIRule { field = "Video.Width", Operator = "bw", Value = JArray.Parse("[\"1\",\"10\"]") }.DataS);

            // StandardS renders the second argument as the expected value, with the default
            // operator shown as "=", or "in" for a list.
            Assert.Equal("= 25", new InvalidInfo("Video.Width", "25", null, "30").StandardS);
            Assert.Equal("in (a,b)", new InvalidInfo("Video.Format", JArray.Parse("[\"a\",\"b\"]"), null, "c").StandardS);

            var kind = new MIKind("Video");
            kind.AddParam("Width");
            Assert.Equal("Video:{\"Width\":\"%Width%\"}", kind.ToString());
            var inform = new MIInfom();
            inform.Add(kind);
            inform.Add(new MIKind("Audio"));
            // The Audio kind has no parameters and is left out. The Video kind gives "Video;,"
            // then its JSON with every quote doubled, followed by a newline.
            Assert.Equal("Video;,{\"\"Section\"\":\"\"Video\"\",\"\"Parameters\"\":{\"\"Width\"\":\"\"%Width%\"\"}}\n", inform.ToMediaInfom());
        }
    }
}
