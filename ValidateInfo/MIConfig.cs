/*
 * Builds a configuration that pairs an inform block with a filter rule group. MIKind sections map
 * parameter names to percent-wrapped templates, and MIInfom collects them through Add.
 * ToMediaInfom then flattens the collected sections into newline-separated text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValidateInfo
{
    public class MIConfig
    {
        public MIInfom Inform { get; set; }
        public MIRuleGroup Filter { get; set; }

    }

    public class MIInfom
    {
        public List<MIKind> StreamKinds
        {
            get { return _kinds; }     
            set { _kinds = value; }
        }

        /// <summary>
        /// Starts as an empty list so Add works at once; assigning null through StreamKinds makes
        /// Add and ToMediaInfom throw.
        /// </summary>
        List<MIKind> _kinds = new List<MIKind>();

        public string ToMediaInfom()
        {
            string strVal = "";

            for (int i = 0; i < StreamKinds.Count; i++)
            {
                // Sections with no parameters are skipped. Each other section becomes its name,
                // then ";,", then the kind's JSON with every quote doubled, e.g. {"A":"%A%"}
                // becomes {""A"":""%A%""}.
                if(StreamKinds[i].Parameters.Count>0)
                    strVal += string.Format("{0};,{1}", StreamKinds[i].Section, JsonConvert.SerializeObject(StreamKinds[i]).Replace("\"", "\"\"")) + "\n";
            }

            return strVal;
        }


        public void Add(MIKind kind)
        {
            StreamKinds.Add(kind);
        }
    }

    public class MIKind
    {
        public string Section { get; set; }
        public Dictionary<string, string> Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }
        Dictionary<string, string> _parameters = new Dictionary<string, string>();


        public MIKind(string asection)
        {
            Section = asection;
        }

        public void AddParam(string param)
        {
            // Each parameter maps to its own name wrapped in percent signs, e.g. "Duration"
            // becomes "%Duration%". Adding the same name twice overwrites it, so no duplicate
            // keys.
            Parameters[param] = string.Format("%{0}%", param);
        }

        public override string ToString()
        {
            // Serializes only the parameter dictionary, not the whole kind, e.g.
            // Audio:{"Format":"%Format%"}.
            return Section + ":" + JsonConvert.SerializeObject(Parameters);
        }

    }
}
