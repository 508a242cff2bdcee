/*
 * Checks how the program evaluates the JSON Filter against the reports for video.mxf and
 * stereo.wav. The tests cover how rules and nested groups combine under groupOp, how
 * requiredGroups gate a branch and set the applied format name, what each comparison operator
 * does, and how failures are listed in InvalidInfos. Failures turns that list into "field op"
 * strings, so the order and content of the failures can be compared in one assertion.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Rules written without an "op" show up here as "eq", so the report carries the default
        /// operator filled in.
        /// </summary>
        static string[] Failures(JObject report)
        {
            return report["InvalidInfos"].Select(i => (string)i["name"] + " " + (string)i["op"]).ToArray();
        }

        [Fact]
        public void GroupsJoinTheirRulesAndNestedGroups()
        {
            // The default groupOp acts as "and": the top-level rule fails (width is 64, not 32)
            // and so does the nested group's rule, and the nested group's failure is listed first.
            JObject and = Run.Report("video.mxf", """
                {"rules":[{"field":"Video.Width","data":"32"}],"groups":[{"rules":[{"field":"Audio.SamplingRate","data":"8000"}]}]}
                """);
            Assert.False((bool)and["ValidateResult"]);
            Assert.Equal(new[] { "Audio.SamplingRate eq", "Video.Width eq" }, Failures(and));

            // Under "or", one passing branch (the second nested group, 64) is enough, and
            // InvalidInfos is then empty even though the other two rules failed.
            JObject orPasses = Run.Report("video.mxf", """
                {"groupOp":"or","rules":[{"field":"Video.Width","data":"32"}],"groups":[{"rules":[{"field":"Video.Width","data":"33"}]},{"rules":[{"field":"Video.Width","data":"64"}]}]}
                """);
            Assert.True((bool)orPasses["ValidateResult"]);
            Assert.Empty(orPasses["InvalidInfos"]);

            // When every branch of an "or" fails, all failures are kept, this time with the
            // group's own rule first and the nested group after it, the reverse of the "and" order
            // above.
            JObject orFails = Run.Report("video.mxf", """
                {"groupOp":"or","rules":[{"field":"Video.Width","data":"32"}],"groups":[{"rules":[{"field":"Audio.SamplingRate","data":"8000"}]}]}
                """);
            Assert.False((bool)orFails["ValidateResult"]);
            Assert.Equal(new[] { "Video.Width eq", "Audio.SamplingRate eq" }, Failures(orFails));
        }

        [Fact]
        public void RequiredGroupsGuardTheirBranchAndNameTheFormat()
        {
            // Each branch's requiredGroups act as a guard. The first guard (width 32) fails, so
            // its width-1 rule is not reported and its "Skipped" name is not used. The second
            // guard (width 64) passes, so its sampling-rate rule is checked and fails.
            JObject guarded = Run.Report("video.mxf", """
                {"groupOp":"or","groups":[
                 {"requiredGroups":[{"rules":[{"field":"Video.Width","data":"32"}]}],"applyFormatName":"Skipped","rules":[{"field":"Video.Width","data":"1"}]},
                 {"requiredGroups":[{"rules":[{"field":"Video.Width","data":"64"}]}],"applyFormatName":"@General.Format","rules":[{"field":"Audio.SamplingRate","data":"8000"}]}]}
                """);
            Assert.False((bool)guarded["ValidateResult"]);
            Assert.Equal(new[] { "Audio.SamplingRate eq" }, Failures(guarded));
            // The failure carries the guard group it ran under; DataS renders that guard's rule as
            // "= 64".
            Assert.Equal("= 64", (string)guarded["InvalidInfos"][0]["ruleGroup"]["rules"][0]["DataS"]);
            // An applyFormatName starting with @ is looked up as a report key, so General.Format
            // (MXF) becomes the applied format, even though that branch's rule failed.
            Assert.Equal("MXF", (string)guarded["MediaInfo"]["General.applyRuleFormat"]);

            // A plain applyFormatName is copied unchanged when its branch passes.
            JObject named = Run.Report("video.mxf", """
                {"groupOp":"or","groups":[{"applyFormatName":"XDCAM","rules":[{"field":"Video.Width","data":"64"}]}]}
                """);
            Assert.True((bool)named["ValidateResult"]);
            Assert.Equal("XDCAM", (string)named["MediaInfo"]["General.applyRuleFormat"]);
        }

        [Fact]
        public void OperatorsCompareTextNumbersAndLists()
        {
            // Every rule below should pass for width 64. Numeric text compares as a number ("64.0"
            // equals 64), and text compares without regard to case ("mxf" matches MXF, "VIDEO" as
            // an ending). Data may be a JSON number or a string. nu and nn work with empty or
            // absent data. bw and bn accept their bounds in either order, so [100,10] contains 64.
            JObject pass = Run.Report("video.mxf", """
                {"rules":[
                 {"field":"Video.Width","op":"eq","data":"64.0"},{"field":"General.Format","op":"eq","data":"mxf"},
                 {"field":"Video.Width","op":"ne","data":65},{"field":"Video.Format","op":"ne","data":"AVC"},
                 {"field":"Video.Width","op":"lt","data":100},{"field":"Video.Width","op":"gt","data":"10"},
                 {"field":"Video.Width","op":"le","data":64},{"field":"Video.Width","op":"ge","data":64.0},
                 {"field":"Video.Missing","op":"nu","data":""},{"field":"Video.Width","op":"nn","data":""},
                 {"field":"Video.Missing","op":"nu"},{"field":"Video.Width","op":"nn"},
                 {"field":"Video.Format","op":"ew","data":"VIDEO"},{"field":"Video.Format","op":"en","data":"avc"},
                 {"field":"Video.Format","op":"cn","data":"peg"},{"field":"Video.Format","op":"nc","data":"avc"},
                 {"field":"Video.Width","op":"in","data":["32","64"]},{"field":"Video.Width","op":"ni","data":["32"]},
                 {"field":"Video.Width","op":"bw","data":["100","10"]},{"field":"Video.Width","op":"bn","data":["1","10"]}]}
                """);
            Assert.Empty(pass["InvalidInfos"]);
            Assert.True((bool)pass["ValidateResult"]);

            // These are the mirror cases, and all of them fail, reported in rule order. gt on a
            // text field against a number fails, ni on a missing field fails rather than passing,
            // and bw or bn with [1,10] and [100,10] give the reverse of the results above.
            JObject fail = Run.Report("video.mxf", """
                {"rules":[
                 {"field":"Video.Width","op":"eq","data":65},{"field":"Video.Width","op":"ne","data":"64.0"},
                 {"field":"Video.Width","op":"lt","data":64},{"field":"Video.Format","op":"gt","data":1},
                 {"field":"Video.Width","op":"le","data":63},{"field":"Video.Width","op":"ge","data":"65"},
                 {"field":"Video.Width","op":"nu","data":""},{"field":"Video.Missing","op":"nn","data":""},
                 {"field":"Video.Format","op":"ew","data":"mpeg"},{"field":"Video.Format","op":"en","data":"video"},
                 {"field":"Video.Format","op":"cn","data":"avc"},{"field":"Video.Format","op":"nc","data":"MPEG"},
                 {"field":"Video.Width","op":"in","data":["32"]},{"field":"Video.Width","op":"ni","data":["64"]},
                 {"field":"Video.Missing","op":"ni","data":["1"]},
                 {"field":"Video.Width","op":"bw","data":["1","10"]},{"field":"Video.Width","op":"bn","data":["100","10"]}]}
                """);
            Assert.Equal(new[] {
                "Video.Width eq", "Video.Width ne", "Video.Width lt", "Video.Format gt", "Video.Width le", "Video.Width ge",
                "Video.Width nu", "Video.Missing nn", "Video.Format ew", "Video.Format en", "Video.Format cn", "Video.Format nc",
                "Video.Width in", "Video.Width ni", "Video.Missing ni", "Video.Width bw", "Video.Width bn" }, Failures(fail));
        }

        [Fact]
        public void NumberRuleValuesAppearInTheOutput()
        {
            // The guard passes (the stereo file has at least two channels), so only the branch's
            // sampling-rate rule is checked, and it fails.
            JObject report = Run.Report("stereo.wav", """
                {"groupOp":"or","groups":[{"requiredGroups":[{"rules":[{"field":"Audio.Channel(s)","op":"ge","data":2},{"field":"Audio.Channel(s)","op":"nn"}]}],"rules":[{"field":"Audio.SamplingRate","op":"eq","data":"48000"}]}]}
                """);
            Assert.False((bool)report["ValidateResult"]);
            Assert.Equal(new[] { "Audio.SamplingRate eq" }, Failures(report));
            // info carries the value actually found for the failed field, 8000 rather than the
            // expected 48000.
            Assert.Equal("8000", (string)report["InvalidInfos"][0]["info"]);
            // A number given as data renders in DataS like text (">= 2"), and an nn rule with no
            // data renders as "not null " with a trailing space.
            Assert.Equal(">= 2", (string)report["InvalidInfos"][0]["ruleGroup"]["rules"][0]["DataS"]);
            Assert.Equal("not null ", (string)report["InvalidInfos"][0]["ruleGroup"]["rules"][1]["DataS"]);
        }
    }
}
