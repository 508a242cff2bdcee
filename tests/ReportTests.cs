/*
 * Runs the built program on fixture media and checks the flattened JSON report it prints:
 * per-stream keys, the General summary counts, fields derived from the streams such as file type
 * and timecode, and how bad arguments or filters are reported. Every check goes through Run.Report
 * or Run.Program, which start a fresh process, so the tests share no state.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        [Fact]
        public void ReportFlattensTheStreamsAndAddsTheGeneralSummary()
        {
            JToken info = Run.Report("video.mxf", "null")["MediaInfo"];
            Assert.Equal("MXF", (string)info["General.Format"]);
            Assert.Equal("64", (string)info["Video.Width"]);
            // Video keys carry no index here while audio and other keys do: the only audio stream
            // is still Audio.0, and Other.2 is the third of the three other streams counted below.
            Assert.Equal("48000", (string)info["Audio.0.SamplingRate"]);
            Assert.Equal("SMPTE TC", (string)info["Other.2.Format"]);
            Assert.Equal("1", (string)info["General.VideoStreamsCount"]);
            Assert.Equal("1", (string)info["General.AudioStreamsCount"]);
            Assert.Equal("1", (string)info["General.TotalAudioChannels"]);
            Assert.Equal("3", (string)info["General.OtherStreamsCount"]);
            // The first-frame timecode comes back under a General key, although the Inform
            // template asks for TimeCode_FirstFrame only in the Video and Other sections.
            Assert.Equal("10:00:00:00", (string)info["General.MXFTimeCode_FirstFrame"]);
            Assert.Equal("400", (string)info["General.Duration"]);

            // The GOP text "M=3, N=12" is also split into two keys: Size takes M (3) and Length
            // takes N (12).
            JToken gop = Run.Report("gop.mpg", "null")["MediaInfo"];
            Assert.Equal("M=3, N=12", (string)gop["Video.Format_Settings_GOP"]);
            Assert.Equal("3", (string)gop["Video.Format_Settings_GOP_Size"]);
            Assert.Equal("12", (string)gop["Video.Format_Settings_GOP_Length"]);
        }

        [Fact]
        public void FileKindAndDerivedFieldsComeFromTheStreams()
        {
            JToken mxf = Run.Report("video.mxf", "null")["MediaInfo"];
            Assert.Equal("video", (string)mxf["General.FileType"]);
            Assert.Equal("OP-1a", (string)mxf["General.applyRuleFormat"]);
            Assert.Equal("10:00:00:00", (string)mxf["General.Timecode"]);

            JToken mpg = Run.Report("gop.mpg", "null")["MediaInfo"];
            // The MPEG file still gets a zero timecode, while the audio-only WAV below gets no
            // Timecode key at all.
            Assert.Equal("00:00:00:00", (string)mpg["General.Timecode"]);

            JToken wav = Run.Report("stereo.wav", "null")["MediaInfo"];
            Assert.Equal("audio", (string)wav["General.FileType"]);
            Assert.Equal("2", (string)wav["General.TotalAudioChannels"]);
            Assert.Null(wav["General.Timecode"]);

            // With an Inform that asks only for General.Format, the expected result is that the
            // file kind cannot be told, so FileType is "unknown" and no applyRuleFormat key is
            // added.
            string generalOnly = """{"StreamKinds":[{"Section":"General","Parameters":{"Format":"%Format%"}}]}""";
            JToken unknown = Run.Report("stereo.wav", "null", generalOnly)["MediaInfo"];
            Assert.Equal("unknown", (string)unknown["General.FileType"]);
            Assert.Null(unknown["General.applyRuleFormat"]);
        }

        [Fact]
        public void ErrorsAndMissingPartsAreReported()
        {
            // With only the file path and no JSON argument, the program prints this fixed error
            // line; text that does not parse as JSON gives some other [ERROR] line.
            Assert.Equal("[ERROR]Arguments is invalid", Run.Program(Run.Data("video.mxf"))[0]);
            Assert.StartsWith("[ERROR]", Run.Program(Run.Data("video.mxf"), "not json")[0]);

            // A null Filter still prints [SUCCESS] and the report, but validation fails with a
            // Required entry named Filter.
            JObject noFilter = Run.Report("video.mxf", "null");
            Assert.False((bool)noFilter["ValidateResult"]);
            Assert.Equal("Filter", (string)noFilter["InvalidInfos"][0]["name"]);
            Assert.Equal("Required", (string)noFilter["InvalidInfos"][0]["standard"]);

            // A field without a "Section." prefix fails the whole filter with "Rule is invalid!"
            // rather than with a normal comparison failure.
            JObject noSection = Run.Report("video.mxf", """{"rules":[{"field":"Width","data":"64"}]}""");
            Assert.False((bool)noSection["ValidateResult"]);
            Assert.Equal("Rule is invalid!", (string)noSection["InvalidInfos"][0]["info"]);
        }
    }
}
