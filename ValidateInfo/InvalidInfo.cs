/*
 * Holds one failed validation check: the rule group, field name, expected standard, operator and
 * message. StandardS turns the standard and operator into display text, and JsonIgnore keeps that
 * text out of serialized JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace ValidateInfo
{
    public class InvalidInfo
    {
        public MIRuleGroup ruleGroup { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Holds a string, a number or a JArray of allowed values, and StandardS formats a list
        /// differently.
        /// </summary>
        public dynamic standard { get; set; }
        public string info { get; set; }
        public string op { get; set; }

        /// <summary>
        /// The constructor leaves ruleGroup unset, so it stays null until it is assigned.
        /// </summary>
        public InvalidInfo(string aname, dynamic astandard, string aop, string ainfo) {
            name = aname;
            standard = astandard;
            info = ainfo;
            op = aop;
        }

        [JsonIgnore]
        public string StandardS {
            get {
                try
                {
                    // Chooses the format by comparing the runtime type's full name as a string.
                    if (standard.GetType().ToString() == "System.String")
                    {
                        // With no operator, a single value defaults to "eq", so "25" shows as "= 25".
                        return string.Format("{0} {1}", MIUtil.convertOperator(this.op ?? "eq"), standard != null ?standard: "");
                    }
                    else if (standard.GetType().ToString() == "Newtonsoft.Json.Linq.JArray")
                    {
                        JArray jarray = standard as JArray;
                        // Converts each array element to a string, so ["a","b"] with no operator
                        // becomes the "in" operator followed by "(a,b)".
                        string[] ss = jarray.ToObject<string[]>();
                        return string.Format("{0} ({1})", MIUtil.convertOperator(this.op ?? "in"),string.Join(",",ss));
                    }
                    else
                    {
                        // Numbers and any other non-array values also default to "eq".
                        return string.Format("{0} {1}", MIUtil.convertOperator(this.op ?? "eq"), standard);
                    }
                }
                catch(Exception e) {
                    // If any formatting step throws, the raw standard value is returned unchanged.
                    return standard;
                }
            }
        }
    }
}
