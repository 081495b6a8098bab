/*
 * Turns rename files into rules tagged with an LCID, merges the shipped and player rules, and
 * applies them to text by whole-word, case-sensitive replacement. Parse tracks the open language
 * section line by line; Merge keys rules by LCID and From so a later file overrides an earlier
 * one, then sorts longest From first; Apply relies on that order, since the first rule matching at
 * a position wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DSPWitnessProtection
{
    // One rename: every occurrence of From becomes To in the lines shown under this LCID.
    internal sealed class RenameRule
    {
        public string From;
        public string To;
        public string Source;          // file and line, for diagnostics
        public int Lcid = RenameRules.EnglishLcid;
    }

    internal static class RenameRules
    {
        public const int EnglishLcid = 1033;

        // Language line tags -> LCID the rules below them apply to.
        private static readonly Dictionary<string, int> LanguageTags = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "en", 1033 }, { "en-US", 1033 }, { "English", 1033 },
            { "zh", 2052 }, { "zh-CN", 2052 }, { "Chinese", 2052 },
            { "fr", 1036 }, { "fr-FR", 1036 }, { "de", 1031 }, { "de-DE", 1031 },
            { "ja", 1041 }, { "ja-JP", 1041 }, { "ko", 1042 }, { "ko-KR", 1042 },
            { "es", 3082 }, { "es-ES", 3082 }, { "ru", 1049 }, { "ru-RU", 1049 },
        };

        public static List<RenameRule> Parse(string text, string sourceName, List<string> warnings)
        {
            var rules = new List<RenameRule>();
            if (text == null) return rules;

            // Trim below strips any whitespace left at line ends; line numbers in warnings count
            // from 1.
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            int open = EnglishLcid;     // a section applies until the next [language] line
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line[0] == '#') continue;

                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    int? lcid = ParseLanguage(line.Substring(1, line.Length - 2));
                    if (lcid == null)
                    {
                        warnings?.Add($"{sourceName} line {i + 1}: unknown language {line}; its renames are skipped until the next [language] line");
                        open = -1;
                    }
                    else
                        open = lcid.Value;
                    continue;
                }
                if (open < 0) continue;

                // Only the first '=' splits, so "A = B = C" maps A to "B = C".
                int sep = line.IndexOf('=');
                if (sep < 0)
                {
                    warnings?.Add($"{sourceName} line {i + 1}: no '=' in \"{line}\", skipped");
                    continue;
                }
                string from = line.Substring(0, sep).Trim();
                // An empty right side is kept here; Merge uses it to override a default and then
                // drops it.
                string to   = line.Substring(sep + 1).Trim();
                if (from.Length == 0)
                {
                    warnings?.Add($"{sourceName} line {i + 1}: nothing before '=', skipped");
                    continue;
                }
                rules.Add(new RenameRule { From = from, To = to, Source = $"{sourceName} line {i + 1}", Lcid = open });
            }

            return rules;
        }

        // Accepts a language code ("zh-CN", "2052") -> LCID; unknown codes give null.
        public static int? ParseLanguage(string tag)
        {
            tag = tag.Trim();
            if (LanguageTags.TryGetValue(tag, out int lcid)) return lcid;
            // Any positive number is taken as an LCID, so [1036] equals [fr]; this is also how
            // LocalTemplate writes its headers.
            if (int.TryParse(tag, out lcid) && lcid > 0) return lcid;
            return null;
        }

        // The rules of one language only.
        public static List<RenameRule> ForLanguage(List<RenameRule> rules, int lcid)
        {
            return rules?.FindAll(r => r.Lcid == lcid) ?? new List<RenameRule>();
        }

        // Defaults first, then local rules on top: a later rule for the same From wins (position in
        // the file is kept, so local renames of default items stay where the defaults put them).
        // Result is ordered longest English name first so "Hydrogen Fuel Rod" is seen before
        // "Hydrogen"; rules with nothing to replace with are dropped.
        public static List<RenameRule> Merge(IEnumerable<RenameRule> defaults, IEnumerable<RenameRule> local)
        {
            var byFrom = new Dictionary<string, RenameRule>(StringComparer.Ordinal);
            var order = new List<string>();
            void Add(RenameRule r)
            {
                // The \x01 separator keeps one From in two languages as two keys; the ordinal
                // comparer makes case count.
                string key = r.Lcid + "\x01" + r.From;
                if (!byFrom.ContainsKey(key)) order.Add(key);
                byFrom[key] = r;
            }
            if (defaults != null) foreach (RenameRule r in defaults) Add(r);
            if (local    != null) foreach (RenameRule r in local)    Add(r);

            var merged = new List<RenameRule>();
            foreach (string key in order)
            {
                RenameRule r = byFrom[key];
                // Drops emptied and identity rules, so a local "Energy Matrix =" removes that
                // default altogether.
                if (r.To.Length > 0 && r.To != r.From) merged.Add(r);
            }
            // List.Sort is unstable, which does no harm: within one language, two rules of equal
            // From length can only match at the same position if their From is equal, and those
            // were merged above.
            merged.Sort((a, b) => b.From.Length.CompareTo(a.From.Length));
            return merged;
        }

        // Letters and digits form a word, except letters of scripts written without spaces
        // (e.g. Chinese); a match must not start or end inside a word.
        private static bool IsWordChar(char c)
        {
            // Chinese characters are OtherLetter, so they never count as word characters and a
            // name may match inside a longer run of them.
            return char.IsLetterOrDigit(c) && char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.OtherLetter;
        }

        // Replaces every whole-word occurrence of a rule's From in s, the first fitting rule
        // winning at each position. Returns s itself when nothing changed.
        public static string Apply(string s, List<RenameRule> rules)
        {
            if (string.IsNullOrEmpty(s) || rules == null || rules.Count == 0) return s;

            bool any = false;
            foreach (RenameRule r in rules)
                if (s.IndexOf(r.From, StringComparison.Ordinal) >= 0) { any = true; break; }
            if (!any) return s;

            StringBuilder sb = null;
            int copied = 0;
            int i = 0;
            while (i < s.Length)
            {
                RenameRule hit = null;
                // A match may start here only at the string start, after a non-word character, or
                // when the character here is itself not a word character, as when a From starts
                // with punctuation.
                if (i == 0 || !IsWordChar(s[i - 1]) || !IsWordChar(s[i]))
                {
                    foreach (RenameRule r in rules)
                    {
                        // From is never empty, since Parse rejects it, so From[len - 1] below is
                        // in range.
                        int len = r.From.Length;
                        if (i + len > s.Length || string.CompareOrdinal(s, i, r.From, 0, len) != 0) continue;
                        // The end test mirrors the start: with rule Iron = Fe, "Iron Ingot,
                        // Ironclad" becomes "Fe Ingot, Ironclad", since the second Iron is
                        // followed by c and ends in a word character.
                        if (i + len == s.Length || !IsWordChar(s[i + len]) || !IsWordChar(r.From[len - 1]))
                        {
                            hit = r;
                            break;
                        }
                    }
                }
                if (hit == null)
                {
                    i++;
                    continue;
                }
                if (sb == null) sb = new StringBuilder(s.Length + 16);
                sb.Append(s, copied, i - copied).Append(hit.To);
                // Scanning resumes after the match, so replacement text is never matched again.
                i += hit.From.Length;
                copied = i;
            }
            if (sb == null) return s;

            sb.Append(s, copied, s.Length - copied);
            return sb.ToString();
        }

        // Applies the rules to every entry of a table in place; returns the number of entries changed.
        public static int ApplyAll(string[] table, List<RenameRule> rules)
        {
            if (table == null) return 0;

            int changed = 0;
            for (int i = 0; i < table.Length; i++)
            {
                string renamed = Apply(table[i], rules);
                // Apply returns the very same string when nothing matched, so a reference test
                // counts changed entries without comparing text.
                if (!ReferenceEquals(renamed, table[i]))
                {
                    table[i] = renamed;
                    changed++;
                }
            }
            return changed;
        }

        // The file's text as UTF-8, or null when it does not exist.
        public static string ReadFile(string path)
        {
            if (!File.Exists(path)) return null;
            // Read as UTF-8 so non-Latin names such as Chinese come through intact.
            return File.ReadAllText(path, Encoding.UTF8);
        }
    }
}
