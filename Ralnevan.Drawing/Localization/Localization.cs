/*
 * Translates UI strings through per-culture key-to-text tables that are loaded on demand from
 * embedded translation resources and cached in a static dictionary. GetLocalizedString picks the
 * culture: the caller's, or the current UI culture when none is given, with any override set
 * through OverrideCultureChoice taking precedence. It loads the matching table once, falling back
 * to the English resource, then tries a reverse lookup for default values, an exact key and a
 * case-insensitive key, in that order. When nothing matches it returns the original text.
 * CreateResource writes a cached table back out in the same brace-and-quote line format that
 * LoadTranslationTable parses.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Resources;


namespace Ralnevan.Drawing.Localization
{
    public static class Localization
    {
        private static Dictionary<CultureInfo, Dictionary<string, string>> _localizationLookup = new Dictionary<CultureInfo, Dictionary<string, string>>();
        private static Dictionary<CultureInfo, Dictionary<string, string>> _missing = new Dictionary<CultureInfo, Dictionary<string, string>>();
        private static CultureInfo _overriddenCultureChoice = null;
 
        public static string GetLocalizedString(string key, string originalText)
        {
            // The UI culture, not the formatting culture, selects the translation.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;

            return GetLocalizedString(culture, key, originalText);
        }


        public static string GetLocalizedString(CultureInfo culture, string key, string originalText)
        {
            if (culture == null)
            {
                culture = Thread.CurrentThread.CurrentUICulture;
            }

            // Override...
            if (_overriddenCultureChoice != null)
            {
                culture = _overriddenCultureChoice;
            }

            // Cache...
            if (!_localizationLookup.ContainsKey(culture))
            {
                // The format string has no placeholders, so the name is just the prefix plus the
                // two-letter language code, such as ja for a Japanese culture.
                string name = string.Format("translation\\." + culture.TwoLetterISOLanguageName);
                String embededResource = EmbeddedResourceSupport.SearchEmbeddedResourceName(name);
                
                
                if (embededResource == null) 
                {
                    // When no resource exists for the language, the English one is used instead.
                    CultureInfo fallback = new CultureInfo("en-GB");
                    name = string.Format("translation\\." + fallback.TwoLetterISOLanguageName);
                    embededResource = EmbeddedResourceSupport.SearchEmbeddedResourceName(name);
                }

                String local = embededResource != null ? EmbeddedResourceSupport.GetTextEmbeddedResource(embededResource) : null;
                // The table is cached under the requested culture even when it came from the
                // fallback, so later calls skip the search. If nothing loads, nothing is cached
                // and the search repeats on each call.
                if (!string.IsNullOrEmpty(local))
                {
                    Dictionary<string, string>[] lookupTable = LoadTranslationTable(local);
                    _localizationLookup.Add(culture, lookupTable[0]);
                }
            }

            // No translation...
            if (!_localizationLookup.ContainsKey(culture))
            {
                return originalText;
            }

            // Convert default values...
            if ((key.IndexOf(".defaultValue") > -1) && (_localizationLookup[culture].ContainsValue(originalText)))
            {
                foreach (KeyValuePair<string, string> kvp in _localizationLookup[culture])
                {
                    if (kvp.Value.Equals(originalText))
                    {
                        return kvp.Key;
                    }
                }
            }

            // Exact keys...
            if (_localizationLookup[culture].ContainsKey(key))
            {
                return _localizationLookup[culture][key];
            }
            
            // Inexact keys...
            foreach (KeyValuePair<string, string> kvp in _localizationLookup[culture])
            {
                if (kvp.Key.Equals(key, StringComparison.CurrentCultureIgnoreCase))
                {
                    return kvp.Value;
                }
            }

            // No hits...
            return originalText;
        }

        private static Dictionary<string, string>[] LoadTranslationTable(string data)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            // Fill regular translations...
            MatchCollection mc = Regex.Matches(data, @"{\x22(.+)\x22\s*,\s*\x22(.+)\x22}");
            // Each match is one brace-wrapped pair of quoted strings. Because . excludes newlines
            // a pair must sit on one line, and the greedy key group splits at the last
            // quote-comma-quote on that line.
            foreach (Match ma in mc)
            {
                if (ma.Groups.Count == 3)
                {
                    string key = ma.Groups[1].ToString();
                    string value = ma.Groups[2].ToString();

                    // A repeated key makes Dictionary.Add throw, so a translation resource must
                    // not repeat keys.
                    dict.Add(key, value);
                }
            }

            // Callers read only element 0 of the returned array.
            Dictionary<string, string>[] ret = new Dictionary<string, string>[1];
            ret[0] = dict;
            return ret;
        }

        public static void CreateResource(string path)
        {

            // CurrentCulture, not the UI culture, selects the table. That table must already be
            // cached by GetLocalizedString, or the indexer throws KeyNotFoundException.
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            StringBuilder buf = new StringBuilder();

            buf.AppendLine("{\"english\",\"english\"}");
            foreach (KeyValuePair<string, string> kvp in _localizationLookup[ci])
            {
                string content = TranslateToWritable(kvp.Value);
                buf.AppendLine("{\"" + kvp.Key + "\",\"" + content + "\"}");
            }

            File.WriteAllText(path, buf.ToString());
        }

        private static string TranslateToWritable(string text)
        {
            string ret = text;

            // Control characters are escaped so that each entry stays on one line, as
            // LoadTranslationTable requires.
            ret = ret.Replace("\r", @"\r");
            ret = ret.Replace("\n", @"\n");
            ret = ret.Replace("\t", @"\t");

            return ret;
        }

        public static CultureInfo[] GetSupportedCultures() 
        {
            List<CultureInfo> list = new List<CultureInfo>();
            list.Add(new CultureInfo("en"));
            list.Add(new CultureInfo("ja"));
            return list.ToArray();
        }

        public static void OverrideCultureChoice(CultureInfo ci)
        {
            // Passing null removes the override; tables already cached stay cached.
            _overriddenCultureChoice = ci;
        }
    }
}
