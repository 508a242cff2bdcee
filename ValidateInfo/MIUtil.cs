/*
 * Reads a media file's stream properties through MediaInfo using a caller-supplied output
 * template, then checks them against a tree of rule groups. Infor must run first. It parses the
 * template output as JSON stream sections, adds derived values such as stream counts, total audio
 * channels and a chosen duration to the General section, and stores the result along with the
 * informed flag. Validate then walks the rule tree recursively through checkRuleGroup, checkRules,
 * checkRule and compareInfo, and collects one InvalidInfo per failed rule into Invalids. MediaInfo
 * flattens the stored sections into dotted keys, which getApplyFormatName uses to resolve
 * "@"-prefixed names while or-groups are evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MediaInfoNET;
using Newtonsoft.Json;

namespace ValidateInfo
{
    public class MIUtil
    {
        /// <summary>
        /// Supplies the Inform template through ToMediaInfom; when it has no stream kinds, Infor
        /// reads nothing and clears _streamKinds.
        /// </summary>
        MIInfom _inform;
        /// <summary>
        /// Root of the rule tree that Validate evaluates; if it is null, Validate reports a single
        /// "Filter" entry instead of checking anything.
        /// </summary>
        MIRuleGroup _filter;
        /// <summary>
        /// Result of the last Validate call: empty after a pass, the failed rules after a failed
        /// check, or one entry naming the missing precondition.
        /// </summary>
        List<InvalidInfo> _invalids = new List<InvalidInfo>();
        /// <summary>
        /// Starts as an empty list, is replaced by the parsed and augmented sections in Infor, and
        /// is set to null when the template is empty.
        /// </summary>
        List<MIKind> _streamKinds = new List<MIKind>();

        /// <summary>
        /// Set only after Infor has parsed a file; Validate refuses to check rules until this is
        /// true.
        /// </summary>
        Boolean informed = false;
        /// <summary>
        /// Written during or-group evaluation each time a subgroup with applyFormatName is tried,
        /// so after Validate it holds the value from the last such subgroup reached, not
        /// necessarily the one that passed.
        /// </summary>
        String _applyFormatName = "";
        

        /// <summary>
        /// The filter is optional so the instance can be used just to read media info; Validate
        /// without one always returns false.
        /// </summary>
        public MIUtil(MIInfom inform, MIRuleGroup filter = null)
        {
            this._filter = filter;
            this._inform = inform;
        }

        /// <summary>
        /// Returns the augmented sections serialized as JSON, returns null when the template has no
        /// stream kinds, and throws when MediaInfo cannot open the file.
        /// </summary>
        public String Infor(string filePath)
        {
            // Without stream kinds there is no template to pass to MediaInfo, so nothing is read.
            if(_inform!=null && _inform.StreamKinds!=null && _inform.StreamKinds.Count > 0)
            {
                string template = _inform.ToMediaInfom();
                MediaInfo MI = new MediaInfo();
                // MediaInfo's Open returns the number of files opened, so 0 means the file could
                // not be read.
                if (MI.Open(filePath) == 0)
                {
                    throw new Exception("File is invalid");
                }
                // Setting the Inform option makes Inform() produce text shaped by the template
                // instead of the default report.
                MI.Option_("Inform", template);
                string Result = MI.Inform();
                // The template output is treated as a comma-separated run of JSON objects;
                // trimming stray commas from both ends and wrapping in brackets turns it into a
                // JSON array, e.g. {a},{b}, becomes [{a},{b}].
                Result = "[" + Result.Trim(',') + "]";
                MI.Close();
                // Replaces any sections from an earlier call, so the derived General values below
                // reflect only this file.
                _streamKinds = JsonConvert.DeserializeObject<List<MIKind>>(Result);
                // Totals gathered over all streams in one pass and written into the General
                // section afterwards, where rules can test them like any other field.
                int AudioStreamsChannelCount = 0;
                int AudioStreamsCount = 0;
                int VideoStreamsCount = 0;
                int OtherStreamsCount = 0;
                // Stays empty unless an Other stream is an MXF TC time code with a non-empty
                // first-frame value; with several such streams the last one wins.
                String MXFTimeCode_FirstFrame = "";
                // Only the last parseable Duration of each kind is kept; with two video streams of
                // 4000 and 5000, videoDuration ends as 5000.
                long audioDuration = 0;
                long videoDuration = 0;
                for (int i=0;i< _streamKinds.Count;i++)
                {
                    if (_streamKinds[i].Section.ToLower() == "audio")
                    {
                        AudioStreamsCount++;
                        // A blank or non-numeric channel value adds 0, so the stream still counts
                        // toward AudioStreamsCount but not toward TotalAudioChannels.
                        if (_streamKinds[i].Parameters.ContainsKey("Channel(s)"))
                        {
                            String AudioStreamChannels = _streamKinds[i].Parameters["Channel(s)"];
                            int _audioStreamChannels = 0;
                            if (AudioStreamChannels != "")
                            {
                                int.TryParse(AudioStreamChannels,out _audioStreamChannels);
                            }
                            AudioStreamsChannelCount += _audioStreamChannels;
                        }
                        if (_streamKinds[i].Parameters.ContainsKey("Duration"))
                        {
                            long _audioDuration;
                            if (long.TryParse(_streamKinds[i].Parameters["Duration"], out _audioDuration))
                            {
                                audioDuration = _audioDuration;
                            }
                        }
                    }
                    else if (_streamKinds[i].Section.ToLower() == "video")
                    {
                        VideoStreamsCount++;
                        // Splits a GOP description such as "M=3, N=15" into two new parameters
                        // that rules can compare numerically.
                        if (_streamKinds[i].Parameters.ContainsKey("Format_Settings_GOP"))
                        {
                            String Format_Settings_GOP = _streamKinds[i].Parameters["Format_Settings_GOP"];

                            // Group layout: 1 is the whole M part, 2 the letter M, 3 its digits, 4
                            // the whole N part, 5 the letter N, 6 its digits. Both parts are
                            // optional, so a string with neither still matches with empty groups.
                            Regex rg = new Regex(@"([^N|^n]*(M|m)[\s]*=[\s]*([0-9]+)[^N|^n]*){0,1}([^N|^n]*(N|n)[\s]*=[\s]*([0-9]+)){0,1}", RegexOptions.IgnoreCase);
                            Match mc = rg.Match(Format_Settings_GOP);
                            if (mc.Success)
                            {
                                // Rather than index groups 3 and 6 directly, this finds the group
                                // whose text is exactly "M" or "N" and takes the next group; for
                                // "M=3, N=15" this sets Format_Settings_GOP_Size to "3" and
                                // Format_Settings_GOP_Length to "15".
                                for (int j = 0; j < mc.Groups.Count; j++)
                                {
                                    Group gp = mc.Groups[j];
                                    // The check against the group count keeps j + 1 in range; only
                                    // an uppercase letter in the captured letter group triggers
                                    // the copy.
                                    if (gp.ToString() == "M" && mc.Groups.Count > (j + 1))
                                    {
                                        _streamKinds[i].Parameters["Format_Settings_GOP_Size"] = mc.Groups[j + 1].ToString();
                                    }
                                    else if (gp.ToString() == "N" && mc.Groups.Count > (j + 1))
                                    {
                                        _streamKinds[i].Parameters["Format_Settings_GOP_Length"] = mc.Groups[j + 1].ToString();
                                    }
                                }
                            }
                        }
                        if(_streamKinds[i].Parameters.ContainsKey("Duration"))
                        {
                            long _videoDuration;
                            if (long.TryParse(_streamKinds[i].Parameters["Duration"], out _videoDuration))
                            {
                                videoDuration = _videoDuration;
                            }
                        }
                    }
                    else if (_streamKinds[i].Section.ToLower() == "other")
                    {
                        OtherStreamsCount++;
                        // Type and Format are compared case-insensitively, so "Time code" and "MXF
                        // TC" also match.
                        if (_streamKinds[i].Parameters.ContainsKey("Type") && _streamKinds[i].Parameters["Type"].ToLower() == "time code")
                        {
                            if(_streamKinds[i].Parameters.ContainsKey("Format") && _streamKinds[i].Parameters["Format"].ToLower() == "mxf tc")
                            {
                                if(_streamKinds[i].Parameters.ContainsKey("TimeCode_FirstFrame") && _streamKinds[i].Parameters["TimeCode_FirstFrame"] != "")
                                {
                                    MXFTimeCode_FirstFrame = _streamKinds[i].Parameters["TimeCode_FirstFrame"];
                                }
                            }
                        }
                    }
                }
                // Only the first General section receives the derived values; if the file yielded
                // none, an empty one is added so the totals always have a home.
                int genIndex = -1;
                for (int i = 0; i < _streamKinds.Count; i++)
                {
                    if (_streamKinds[i].Section.ToLower() == "general")
                    {
                        genIndex = i; break;
                    }
                }
                if(genIndex == -1)
                {
                    _streamKinds.Add(new MIKind("General"));
                    genIndex = _streamKinds.Count-1;
                }
                if (genIndex!=-1)
                {
                    _streamKinds[genIndex].Parameters["AudioStreamsCount"] = AudioStreamsCount.ToString();
                    _streamKinds[genIndex].Parameters["TotalAudioChannels"] = AudioStreamsChannelCount.ToString();
                    _streamKinds[genIndex].Parameters["VideoStreamsCount"] = VideoStreamsCount.ToString();
                    _streamKinds[genIndex].Parameters["OtherStreamsCount"] = OtherStreamsCount.ToString();
                    _streamKinds[genIndex].Parameters["MXFTimeCode_FirstFrame"] = MXFTimeCode_FirstFrame;
                    // Duration precedence: video, then audio, then the General section's own
                    // Duration, then "0". With no video and an audio duration of 5000,
                    // General.Duration becomes "5000" and overwrites whatever MediaInfo reported
                    // there.
                    _streamKinds[genIndex].Parameters["Duration"] = (videoDuration > 0) ? videoDuration.ToString() : (audioDuration>0) ? audioDuration.ToString() :(_streamKinds[genIndex].Parameters.ContainsKey("Duration")) ? _streamKinds[genIndex].Parameters["Duration"] : "0";
                }
                // Marks the parsed data as ready, which Validate requires before it runs any rule.
                informed = true;
                // Serializes the augmented list, so the returned JSON includes the derived General
                // fields and the GOP parameters.
                Result = JsonConvert.SerializeObject(_streamKinds);
                return Result;
            }
            else
            {
                // Clearing the list makes a later Validate report "Media info" as missing instead
                // of checking stale data.
                _streamKinds = null;
            }

            return null;
        }

        /// <summary>
        /// Returns true only when every rule passes; in every other case, including unmet
        /// preconditions, it returns false and fills Invalids.
        /// </summary>
        public Boolean Validate(){
            // All three preconditions must hold. Before Infor, _streamKinds is an empty list but
            // informed is false, so the "Media informed" entry is the one reported.
            if (_filter != null && _streamKinds!=null && informed)
            {
                _invalids = checkRuleGroup(_filter, _streamKinds);
                // A passing check leaves _invalids as an empty list, so Invalids is never stale
                // after a successful validation.
                if (_invalids == null || _invalids.Count == 0)
                {
                    return true;
                }
            }
            else
            {
                _invalids = new List<InvalidInfo>();
                // Reports only the first unmet precondition in the order filter, media info,
                // informed flag, so exactly one entry is recorded.
                if (_filter == null)
                {
                    InvalidInfo err = new InvalidInfo("Filter", "Required", "", "Empty");
                    _invalids.Add(err);
                }
                else if (_streamKinds == null)
                {
                    InvalidInfo err = new InvalidInfo("Media info", "Required", "", "Empty");
                    _invalids.Add(err);
                }
                else if(!informed)
                {
                    InvalidInfo err = new InvalidInfo("Media informed", "true", "", "false");
                    _invalids.Add(err);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an empty list when the group is satisfied and the collected failures otherwise.
        /// A null group, or a groupOp other than "and" or "or", also yields an empty list and so
        /// counts as passing.
        /// </summary>
        protected List<InvalidInfo> checkRuleGroup(MIRuleGroup group, List<MIKind> StreamKinds)
        {
            List<InvalidInfo> invalids = new List<InvalidInfo>();
            if (group != null)
            {
                // A missing or empty groupOp defaults to "and"; comparison is case-insensitive, so
                // "OR" behaves like "or".
                string gop = (group.groupOp != null && group.groupOp != "") ? group.groupOp.ToLower() : "and";
                // An and-group collects the failures of every subgroup and every rule, so all
                // problems are reported at once rather than stopping at the first.
                if (gop == "and")
                {
                    if (group.groups != null)
                    {
                        foreach (MIRuleGroup sg in group.groups)
                        {
                            List<InvalidInfo> _gInvalids = checkRuleGroup(sg, StreamKinds);
                            if (_gInvalids != null && _gInvalids.Count > 0)
                            {
                                invalids.AddRange(_gInvalids);
                            }
                        }
                    }

                    if (group.rules != null && group.rules.Count > 0)
                    {
                        List<InvalidInfo> _rInvalids = checkRules(group.rules, StreamKinds);
                        if (_rInvalids != null && _rInvalids.Count > 0)
                        {
                            invalids.AddRange(_rInvalids);
                        }
                    }
                }
                else if (gop == "or")
                {
                    // An or-group passes at once when it has rules and all of them pass; the
                    // subgroups are then not examined.
                    if (group.rules != null && group.rules.Count > 0)
                    {
                        List<InvalidInfo> _rInvalids = checkRules(group.rules, StreamKinds);
                        if (_rInvalids != null && _rInvalids.Count > 0)
                        {
                            invalids.AddRange(_rInvalids);
                        }
                        else
                        {
                            return new List<InvalidInfo>();
                        }
                    }

                    // Each subgroup is a further alternative. The first one that passes makes the
                    // whole group pass, and the failures of the others are only returned when none
                    // passes.
                    if (group.groups != null)
                    {
                        foreach(MIRuleGroup sg in group.groups)
                        {
                            //Check required group
                            List<InvalidInfo> _rgInvalids = null;
                            // Only the first entry of requiredGroups acts as a gate, and
                            // requiredGroups must be non-null for each subgroup here. If the gate
                            // fails, the subgroup is skipped without adding any failures.
                            if (sg.requiredGroups.Count > 0)
                            {
                                _rgInvalids = checkRuleGroup(sg.requiredGroups[0], StreamKinds);
                            }
                            // A skipped subgroup contributes nothing, so an or-group without rules
                            // whose subgroups are all gated out returns an empty list and passes.
                            if(_rgInvalids==null || _rgInvalids.Count==0)
                            {
                                // The format name is resolved before the subgroup is checked, so
                                // ApplyFormatName reflects the alternative being tried even if it
                                // then fails.
                                if (sg.applyFormatName != null && sg.applyFormatName != "")
                                {
                                    _applyFormatName = getApplyFormatName(sg.applyFormatName);
                                }
                                List<InvalidInfo> _gInvalids = checkRuleGroup(sg, StreamKinds);
                                if (_gInvalids != null && _gInvalids.Count > 0)
                                {
                                    // Failures are tagged with the gate group so callers can tell
                                    // which alternative they belong to.
                                    if (sg.requiredGroups.Count > 0)
                                    {
                                        for(int i=0;i< _gInvalids.Count;i++)
                                        {
                                            _gInvalids[i].ruleGroup = sg.requiredGroups[0];
                                        }
                                    }
                                    invalids.AddRange(_gInvalids);
                                }
                                else
                                {
                                    return new List<InvalidInfo>();
                                }
                            }
                            
                        }
                    }
                }
            }
            return invalids;
        }

        /// <summary>
        /// Evaluates every rule in the list independently and keeps one InvalidInfo per failing
        /// rule; a null or empty list produces no failures.
        /// </summary>
        protected List<InvalidInfo> checkRules(List<MIRule> rules, List<MIKind> StreamKinds)
        {
            List<InvalidInfo> invalids = new List<InvalidInfo>();
            if (rules == null || rules.Count == 0)
            {
                return invalids;
            }
            else
            {
                foreach (MIRule r in rules)
                {
                    InvalidInfo err = checkRule(r, StreamKinds);
                    if (err != null)
                    {
                        invalids.Add(err);
                    }
                }
            }
            return invalids;
        }

        /// <summary>
        /// Returns null when the rule holds and a descriptive InvalidInfo when it fails or is
        /// malformed.
        /// </summary>
        protected InvalidInfo checkRule(MIRule rule, List<MIKind> StreamKinds)
        {
            // A rule without a section cannot be matched to any stream, so it is reported as
            // invalid instead of being evaluated.
            if(rule.Section==null || rule.Section == "")
            {
                return new InvalidInfo(rule.field, "section is not null", "", "Rule is invalid!");
            }

            Dictionary<string, string> mediaInfo = new Dictionary<string, string>();

            // The section match is case-insensitive, and when several streams share a section (for
            // example two Audio streams) the last one's parameters are used. If none matches, the
            // dictionary stays empty and the field is treated as missing.
            for(int i=0;i< StreamKinds.Count;i++)
            {
                if(StreamKinds[i].Section.ToLower() == rule.Section.ToLower())
                {
                    mediaInfo = StreamKinds[i].Parameters;
                }
            }
            
            if (!compareInfo(rule.field, rule.Value, mediaInfo, rule.Operator))
            {
                // The reported actual value is "empty" when the field is absent from the chosen
                // section.
                return new InvalidInfo(rule.Section +"."+ rule.field, rule.Value, rule.Operator, (mediaInfo.ContainsKey(rule.field)) ? mediaInfo[rule.field] : "empty");
            }

            return null;
        }

        /// <summary>
        /// Returns true when the stream's value for field satisfies op against the rule's standard
        /// value. A missing field or a failed parse makes the positive operators return false,
        /// while the scalar operators ne, nu, en and nc treat a missing field as satisfied.
        /// </summary>
        protected bool compareInfo(string field, dynamic standardValue, Dictionary<string, string> mediaInfo, string op = "eq")
        {
            // Strings, a missing value and anything whose text parses as a double take the scalar
            // operators; a JArray value fails these tests and falls through to the list operators
            // below. Any other value type makes every rule fail.
            if (standardValue == null || standardValue.GetType().ToString() == "System.String" || double.TryParse(standardValue.ToString(), out double _))
            {
                float _standardValue;
                float _mediaValue;

                switch (op)
                {
                    // Tries a case-insensitive text match first and then a numeric one, so a media
                    // value of "25.000" equals a standard of 25 because both parse to 25.
                    case "eq":
                        if (mediaInfo.ContainsKey(field))
                        {
                            if (mediaInfo[field].ToLower() == standardValue.ToString().ToLower())
                            {
                                return true;
                            }
                            // Non-numeric values that already differ as text throw here, and the
                            // empty catch turns that into a false result.
                            try
                            {
                                _mediaValue = float.Parse(mediaInfo[field]);
                                _standardValue = float.Parse(standardValue.ToString());
                                if (_mediaValue == _standardValue)
                                {
                                    return true;
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        break;
                    // A missing field satisfies "ne". Values that differ as text still fail if
                    // both parse to the same number, e.g. "1.0" against "1".
                    case "ne":
                        if (!mediaInfo.ContainsKey(field))
                        {
                            return true;
                        }
                        if (mediaInfo[field].ToLower() != standardValue.ToString().ToLower())
                        {
                            try
                            {
                                _mediaValue = float.Parse(mediaInfo[field]);
                                _standardValue = float.Parse(standardValue.ToString());
                                if (_mediaValue != _standardValue)
                                {
                                    return true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // When either side is not numeric, the differing text alone
                                // decides the result.
                                return true;
                            }
                        }
                        break;
                    // The media value must parse as a float or the comparison is false; a standard
                    // value that does not parse is treated as 0.
                    case "lt":
                        if (mediaInfo.ContainsKey(field))
                        {
                            try
                            {
                                float __mediaInfoValue = float.Parse(mediaInfo[field]);
                                float __standardValue = 0;
                                // TryParse leaves the standard at 0 on failure, so "lt" with an
                                // unparsable standard tests whether the media value is negative.
                                float.TryParse(standardValue.ToString(), out __standardValue);
                                if (__mediaInfoValue < __standardValue)
                                {
                                    return true;
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        break;
                    case "gt":
                        if (mediaInfo.ContainsKey(field))
                        {
                            try
                            {
                                float __mediaInfoValue = float.Parse(mediaInfo[field]);
                                float __standardValue = 0;
                                float.TryParse(standardValue.ToString(), out __standardValue);
                                if (__mediaInfoValue > __standardValue)
                                {
                                    return true;
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        break;
                    case "le":
                        if (mediaInfo.ContainsKey(field))
                        {
                            try
                            {
                                float __mediaInfoValue = float.Parse(mediaInfo[field]);
                                float __standardValue = 0;
                                float.TryParse(standardValue.ToString(), out __standardValue);
                                if (__mediaInfoValue <= __standardValue)
                                {
                                    return true;
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        break;
                    case "ge":
                        if (mediaInfo.ContainsKey(field))
                        {
                            try
                            {
                                float __mediaInfoValue = float.Parse(mediaInfo[field]);
                                float __standardValue = 0;
                                float.TryParse(standardValue.ToString(), out __standardValue);
                                if (__mediaInfoValue >= __standardValue)
                                {
                                    return true;
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        break;
                    // "nu" and "nn" test only whether the field exists and ignore the standard
                    // value entirely.
                    case "nu":
                        //is null
                        if (!mediaInfo.ContainsKey(field))
                        {
                            return true;
                        }
                        break;
                    case "nn":
                        //not null
                        if (mediaInfo.ContainsKey(field))
                        {
                            return true;
                        }
                        break;
                    // Suffix and substring tests are case-insensitive on both sides.
                    case "ew":
                        //end with
                        if ((mediaInfo.ContainsKey(field) && mediaInfo[field].ToLower().EndsWith(standardValue.ToString().ToLower())))
                        {
                            return true;
                        }
                        break;
                    // The negated forms succeed when the field is absent, matching the behaviour
                    // of "ne".
                    case "en":
                        //not end with
                        if (!mediaInfo.ContainsKey(field) || !(mediaInfo[field].ToLower().EndsWith(standardValue.ToString().ToLower())))
                        {
                            return true;
                        }
                        break;
                    case "cn":
                        //contain
                        if ((mediaInfo.ContainsKey(field) && mediaInfo[field].ToLower().Contains(standardValue.ToString().ToLower())))
                        {
                            return true;
                        }
                        break;
                    case "nc":
                        //not contain
                        if (!mediaInfo.ContainsKey(field) || !(mediaInfo[field].ToLower().Contains(standardValue.ToString().ToLower())))
                        {
                            return true;
                        }
                        break;
                    // Unknown operator codes fall back to a case-insensitive text equality.
                    default:
                        if ((mediaInfo.ContainsKey(field) && mediaInfo[field].ToLower() == standardValue.ToString().ToLower()))
                        {
                            return true;
                        }
                        break;
                }
            }
            else if (standardValue.GetType().ToString() == "Newtonsoft.Json.Linq.JArray")
            {
                // List operators need the field to be present; for "ni" and "bn" a missing field
                // also yields false.
                if (mediaInfo.ContainsKey(field))
                {
                    Newtonsoft.Json.Linq.JArray rang = (Newtonsoft.Json.Linq.JArray)standardValue;
                    // List entries are compared as strings, so "in" uses exact, case-sensitive
                    // text equality: ["25", "30"] matches "25" but not "25.000".
                    List<string> consts = rang.ToObject<List<string>>();
                    switch (op)
                    {
                        case "in":
                            if (consts.Contains(mediaInfo[field]))
                            {
                                return true;
                            }
                            break;
                        case "ni":
                            if (consts.Contains(mediaInfo[field]))
                            {
                            }
                            else
                            {
                                return true;
                            }
                            break;
                        // Between is inclusive and accepts the bounds in either order: ["10", "5"]
                        // with a value of 7 passes, and so does a value of 5.
                        case "bw":
                            //between
                            if (consts.Count == 2)
                            {
                                try
                                {
                                    float __mediaInfovalue = float.Parse(mediaInfo[field]);
                                    float val1 = float.Parse(consts[0]);
                                    float val2 = float.Parse(consts[1]);
                                    // Equal bounds take the else branch, which then requires the
                                    // value to equal that bound.
                                    if (val1 < val2)
                                    {
                                        if (__mediaInfovalue >= val1 && __mediaInfovalue <= val2)
                                        {
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        if (__mediaInfovalue >= val2 && __mediaInfovalue <= val1)
                                        {
                                            return true;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                            break;
                        // Not-between excludes the bounds themselves: with ["5", "10"], 5 fails
                        // and 4.9 passes. A list without exactly two entries or with non-numeric
                        // entries yields false.
                        case "bn":
                            //not between
                            if (consts.Count == 2)
                            {
                                try
                                {
                                    float __mediaInfovalue = float.Parse(mediaInfo[field]);
                                    float val1 = float.Parse(consts[0]);
                                    float val2 = float.Parse(consts[1]);
                                    if (val1 < val2)
                                    {
                                        if (__mediaInfovalue < val1 || __mediaInfovalue > val2)
                                        {
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        if (__mediaInfovalue < val2 || __mediaInfovalue > val1)
                                        {
                                            return true;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                            break;
                        default:
                            if (consts.Contains(mediaInfo[field]))
                            {
                                return true;
                            }
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Read after Validate to see why it returned false.
        /// </summary>
        public List<InvalidInfo> Invalids
        {
            get
            {
                return _invalids;
            }
        }

        /// <summary>
        /// The parsed sections with derived values after Infor, or null after an Infor call with an
        /// empty template.
        /// </summary>
        public List<MIKind> StreamKinds
        {
            get
            {
                return _streamKinds;
            }
        }

        /// <summary>
        /// Flattens all sections into one map keyed "Section.Field"; Audio and Other streams get a
        /// zero-based index, e.g. "Audio.0.Format" and "Audio.1.Format". It needs _streamKinds to
        /// be non-null.
        /// </summary>
        public Dictionary<string,string> MediaInfo()
        {
            Dictionary<string, string> mediaInfo = new Dictionary<string, string>();
            int audioIndex = -1;
            int otherIndex = -1;
            // Indexes are incremented before the parameters are copied, so the first Audio stream
            // is 0.
            for (int i = 0; i < _streamKinds.Count; i++)
            {
                MIKind _kind = _streamKinds[i];
                // Section names are compared case-sensitively here, unlike in Infor, so only
                // exactly "Audio" and "Other" get indexed keys.
                if (_kind.Section == "Audio")
                {
                    audioIndex++;
                }
                if (_kind.Section == "Other")
                {
                    otherIndex++;
                }
                foreach (KeyValuePair<string, string> kp in _kind.Parameters)
                {
                    if (_kind.Section == "Audio")
                    {
                        mediaInfo[_kind.Section + "." + audioIndex + "." + kp.Key] = kp.Value;
                    }
                    else if (_kind.Section == "Other")
                    {
                        mediaInfo[_kind.Section + "." + otherIndex + "." + kp.Key] = kp.Value;
                    }
                    else
                    {
                        // Other sections are not indexed, so with two Video streams the later
                        // one's values overwrite the earlier ones under the same keys.
                        mediaInfo[_kind.Section + "." + kp.Key] = kp.Value;
                    }
                }
            }
            return mediaInfo;
        }

        /// <summary>
        /// Maps an operator code to its display symbol. Codes not listed map to "".
        /// </summary>
        public static String convertOperator(string op)
        {
            // Surrounding whitespace is ignored, so " ge " gives ">=", but matching is
            // case-sensitive and "EQ" maps to "".
            switch (op.Trim())
            {
                case "eq":
                    return "=";
                case "ne":
                    return "!=";
                case "gt":
                    return ">";
                case "ge":
                    return ">=";
                case "lt":
                    return "<";
                case "le":
                    return "<=";
                case "in":
                    return "in";
                case "ni":
                    return "not in";
                case "bw":
                    return "between";
                case "bn":
                    return "not between";
                case "cn":
                    return "contain";
                case "nc":
                    return "not contain";
                case "ew":
                    return "end with";
                case "en":
                    return "not end with";
                case "nu":
                    return "null";
                case "nn":
                    return "not null";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Holds the format name resolved during the most recent or-group evaluation, or "" if none
        /// was set.
        /// </summary>
        public string ApplyFormatName
        {
            get
            {
                return _applyFormatName;
            }
        }
        private String getApplyFormatName(String applyFormatName)
        {
            // The lookup scans the flattened map by exact, case-sensitive key.
            if (applyFormatName.StartsWith("@"))
            {
                String infoKey = applyFormatName.Substring(1);
                Dictionary<String, String> mediaInfo = MediaInfo();
                foreach (KeyValuePair<String, String> kp in mediaInfo)
                {
                    if (kp.Key == infoKey)
                    {
                        return kp.Value;
                    }
                }
                // When the key is not found, the name is returned without its "@", so
                // "@Video.Codec" with no such field yields "Video.Codec".
                return infoKey;
            }
            else return applyFormatName;
        }
    }
}
