/*
 * Matches text against a comma-separated list of regular expressions, each anchored to the whole
 * text; a leading ! marks an exclusion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalraVo.Common
{
    public class WildcardParser
    {
        private List<string> patterns;

        public WildcardParser(string pattern)
        {
            patterns = pattern.Split(',')
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .ToList();
        }

        public bool Match(string text)
        {
            // Order decides: the first matching entry returns true, or false for an exclusion,
            // while an invalid expression or no match returns false. For example, "!a.*,.*"
            // rejects "abc" but accepts "xyz".
            foreach (var p in patterns)
                try
                {
                    bool include = !p.StartsWith("!");
                    var reg = new Regex("^" + (include ? p : p.Substring(1)) + "$");
                    if (reg.IsMatch(text))
                        return include;
                }
                catch
                {
                    return false;
                }
            return false;
        }
    }
}
