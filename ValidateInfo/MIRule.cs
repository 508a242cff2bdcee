/*
 * Holds one condition read from JSON, with an operator under "op", a value under "data", and a
 * field name that may carry its section as a "section.field" prefix. DataS passes the operator
 * through MIUtil.convertOperator and appends the value. ToString puts the section and field in
 * front of that text.
 */
using MediaInfoNET;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace ValidateInfo
{
    public class MIRule
    {
        /// <summary>
        /// Defaults to "eq" when the JSON gives no "op".
        /// </summary>
        string _op = "eq";
        [JsonProperty("op")]
        public string Operator
        {
            get { return _op; }
            set { _op = value; }
        }

        string _field = null;
        public string field
        {
            get { return _field; }
            set
            {
                // Only a name with exactly one dot is split, so "Video.Format" sets Section to
                // "Video" and field to "Format", while "a.b.c" is kept whole as the field.
                // Assigning a dotted name overwrites any Section set earlier.
                if (value.Contains('.') && value.Split('.').Count()==2)
                {
                    _section = value.Split('.')[0];
                    _field = value.Split('.')[1];
                }
                else
                {
                    _field = value;
                }

            }
        }
        [JsonProperty("data")]
        public dynamic Value { get; set; }

        string _section = null;
        public string Section
        {
            get { return _section; }
            set { _section = value; }
        }
        public override string ToString()
        {
            // DataS already starts with the operator.
            return $"{Section}.{field} {DataS}";
        }
        public string DataS
        {
            get
            {
                // A string, a number or a missing value follows the operator. A JSON array is
                // joined with commas, so ["a","b"] becomes "(a,b)".
                if (Value == null || Value.GetType().ToString() == "System.String")
                {
                    return string.Format("{0} {1}", MIUtil.convertOperator(Operator), Value);
                }
                else
                {
                    if (Value.GetType().ToString() == "Newtonsoft.Json.Linq.JArray")
                    {
                        var jArray = (JArray)Value;
                        var stringArray = jArray.ToObject<string[]>();
                        return string.Format("{0} ({1})", MIUtil.convertOperator(Operator), string.Join(",", stringArray));
                    }
                    else
                    {
                        // Any other type, such as a number, is written in its own string form.
                        return string.Format("{0} {1}", MIUtil.convertOperator(Operator), Value);
                    }
                }
            }
        }
    }
}
