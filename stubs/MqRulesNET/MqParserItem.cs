// Stand-in for Census's MqRulesNET library: a macro token, <Name>, found in a text.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MqRulesNET
{
    public class MqParserItem
    {
        private MqParserItem(Match match)
        {
            Token = match.Value;
            Name = match.Groups[1].Value;
        }

        /// <summary>The token as written, with its brackets.</summary>
        public string Token { get; private set; }

        public string Name { get; private set; }

        public static List<MqParserItem> Parse(string text)
        {
            return Regex.Matches(text ?? "", "<([^<>]+)>").Select(m => new MqParserItem(m)).ToList();
        }
    }
}
