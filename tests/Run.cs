/*
 * Runs the built console app as a child dotnet process and hands its output to the tests. Program
 * passes raw arguments and splits stdout into lines. Report wraps an Inform template and a Filter
 * into the single JSON argument, requires the first line to be [SUCCESS] and parses the second
 * line as the report.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the built program as its users do, on a media file from data/.
    /// </summary>
    static class Run
    {
        /// <summary>
        /// Default Inform: for each section, a map from output name to a MediaInfo %field%
        /// template; tests that need a different set pass their own.
        /// </summary>
        public const string Inform = """
            {"StreamKinds":[
             {"Section":"General","Parameters":{"Format":"%Format%","Format_Profile":"%Format_Profile%","Duration":"%Duration%"}},
             {"Section":"Video","Parameters":{"Format":"%Format%","Width":"%Width%","Duration":"%Duration%","Format_Settings_GOP":"%Format_Settings_GOP%","TimeCode_FirstFrame":"%TimeCode_FirstFrame%"}},
             {"Section":"Audio","Parameters":{"Format":"%Format%","Channel(s)":"%Channel(s)%","SamplingRate":"%SamplingRate%","Duration":"%Duration%"}},
             {"Section":"Other","Parameters":{"Type":"%Type%","Format":"%Format%","TimeCode_FirstFrame":"%TimeCode_FirstFrame%"}}]}
            """;

        public static string Data(string file)
        {
            return Path.Combine(AppContext.BaseDirectory, "data", file);
        }

        public static string[] Program(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true };
            // The app's DLL is expected in the test assembly's output folder.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ConsoleApp2.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                // Stdout is read to the end before WaitForExit, so a full pipe buffer cannot leave
                // both processes waiting on each other.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Splitting on the platform newline leaves an empty last element after a trailing
                // newline; callers use only the leading lines.
                return output.Split(Environment.NewLine);
            }
        }

        /// <summary>
        /// Runs the program with the given filter and checks the status line; returns its JSON.
        /// </summary>
        public static JObject Report(string file, string filter, string inform = Inform)
        {
            // Inform and filter are spliced in as raw JSON text, so a filter of "null" or text
            // that is not valid JSON reaches the program unchanged.
            string[] lines = Program(Data(file), "{\"Inform\":" + inform + ",\"Filter\":" + filter + "}");
            Assert.Equal("[SUCCESS]", lines[0]);
            return JObject.Parse(lines[1]);
        }
    }
}
