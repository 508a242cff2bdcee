/*
 * Nests rule groups into a tree whose text form joins sub-groups and rules with the group's
 * operator, which is "and" unless set otherwise. ToString recurses into each sub-group before
 * listing this group's own rules, and the child text is inserted without brackets.
 */
using MediaInfoNET;
using System.Collections.Generic;
using System.Linq;

namespace ValidateInfo
{
    public class MIRuleGroup
    {
        string _applyFormatName = "";
        public string applyFormatName
        {
            get { return _applyFormatName; }
            set { _applyFormatName = value; }
        }
        string _groupOp = "and";
        public string groupOp
        {
            get { return _groupOp; }
            set { _groupOp = value; }
        }


        /// <summary>
        /// Neither requiredGroups nor applyFormatName takes part in ToString.
        /// </summary>
        List<MIRuleGroup> _requiredGroups = new List<MIRuleGroup>();
        public List<MIRuleGroup> requiredGroups
        {
            get { return _requiredGroups; }
            set { _requiredGroups = value; }
        }

        List<MIRule> _rules = new List<MIRule>();
        public List<MIRule> rules
        {
            get { return _rules; }
            set { _rules = value; }
        }


        List<MIRuleGroup> _groups = new List<MIRuleGroup>();
        public List<MIRuleGroup> groups
        {
            get { return _groups; }
            set { _groups = value; }
        }

        public override string ToString()
        {
            List<string> s = new List<string>();
            // Sub-groups come first, in list order, then rules, so a group holding group G and
            // rule R prints "G-text and R-text".
            foreach (var subg in groups)
            {
                s.Add(subg.ToString());
            }
            foreach (var rule in rules)
            {
                s.Add(rule.ToString());
            }

            // The operator is inserted with a space on each side, so two items give "x and y". An
            // empty group gives "".
            return string.Join(" " + _groupOp + " ", s.ToArray());
        }
    }
}
