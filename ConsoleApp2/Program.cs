/*
 * Reads a media file path and a JSON config from the command line, builds a ValidateInfo.MIUtil
 * from the config's Inform and Filter, then collects the file's info dictionary and a validation
 * flag from it. Main adds derived keys for file type, applied rule format and timecode, and prints
 * "[SUCCESS]" followed by one JSON object. Any exception is caught and printed with an "[ERROR]"
 * prefix and its stack trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsoleApp2
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Fewer than two arguments throws, so the catch below prints the "[ERROR]" line.
                if (args.Length < 2)
                {
                    throw new Exception("Arguments is invalid");
                }
                string filepath = args[0];
                string config_json_string = args[1];
                ValidateInfo.MIConfig mi_config = Newtonsoft.Json.JsonConvert.DeserializeObject<ValidateInfo.MIConfig>(config_json_string);
                ValidateInfo.MIUtil mi_util = new ValidateInfo.MIUtil(mi_config.Inform, mi_config.Filter);
                mi_util.Infor(filepath);
                Dictionary<string, string> mi_info = mi_util.MediaInfo();
                bool validated = mi_util.Validate();

                // Video takes precedence over audio. A missing key or the string "0" counts as no
                // streams, so a file with 1 video and 2 audio streams becomes "video".
                if (mi_info.ContainsKey("General.VideoStreamsCount") && mi_info["General.VideoStreamsCount"] != "0")
                {
                    mi_info["General.FileType"] = "video";
                }
                else if (mi_info.ContainsKey("General.AudioStreamsCount") && mi_info["General.AudioStreamsCount"] != "0")
                {
                    mi_info["General.FileType"] = "audio";
                }
                else
                {
                    mi_info["General.FileType"] = "unknown";
                }

                // A non-empty ApplyFormatName wins over Format_Profile. If neither is available,
                // "General.applyRuleFormat" is left unset.
                if (mi_util.ApplyFormatName != "")
                {
                    mi_info["General.applyRuleFormat"] = mi_util.ApplyFormatName;
                }
                else if (mi_info.ContainsKey("General.Format_Profile"))
                {
                    mi_info["General.applyRuleFormat"] = mi_info["General.Format_Profile"];
                }

                // The MXF first-frame timecode is preferred over the video one, and null or empty
                // values are skipped.
                if(mi_info.ContainsKey("General.MXFTimeCode_FirstFrame") && mi_info["General.MXFTimeCode_FirstFrame"] != null && mi_info["General.MXFTimeCode_FirstFrame"] != "")
                {
                    mi_info["General.Timecode"] = mi_info["General.MXFTimeCode_FirstFrame"];
                }
                else if(mi_info.ContainsKey("Video.TimeCode_FirstFrame") && mi_info["Video.TimeCode_FirstFrame"] != null && mi_info["Video.TimeCode_FirstFrame"] != "")
                {
                    mi_info["General.Timecode"] = mi_info["Video.TimeCode_FirstFrame"];
                }
                var output = new { MediaInfo = mi_info, ValidateResult = validated, InvalidInfos = mi_util.Invalids };
                Console.WriteLine("[SUCCESS]");
                Console.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(output));
            }
            catch (Exception er)
            {
                Console.WriteLine("[ERROR]" + er.Message);
                Console.WriteLine(er.StackTrace);
            }
            // Waits for a key when run with no arguments or with "--test", so the output stays
            // visible.
            if (args.Length == 0 || args.Contains("--test"))
            {
                Console.ReadKey();
            }
        }
    }
}
