/*
 * Rewrites a language's string table in place with that language's rules, reaching the private
 * static strings array by reflection. It runs from the LoadLanguage postfix after a successful
 * load and once from Plugin.Awake.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace DSPWitnessProtection
{
    // Replaces the string tables surface-wide: every place the game displays an item, recipe,
    // tech or building name reads these tables, so one pass here covers them all.
    [HarmonyPatch]
    internal static class LocalizationPatch
    {
        private static readonly FieldInfo StringsField = AccessTools.Field(typeof(Localization), "strings");
        // Tables this mod has already rewritten.
        private static readonly HashSet<object> Patched = new HashSet<object>();

        // Runs whenever a language has been loaded.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Localization), "LoadLanguage")]
        private static void LoadLanguagePostfix(int index, bool __result)
        {
            if (__result) ApplyTo(index);
        }

        internal static void ApplyTo(int index)
        {
            try
            {
                Localization.Language[] languages = Localization.Languages;
                // The uint cast also turns a negative index into an out-of-range one.
                if (languages == null || (uint)index >= languages.Length) return;

                List<RenameRule> rules = RenameRules.ForLanguage(Plugin.Rules, languages[index].lcId);
                if (rules.Count == 0) return;

                var tables = StringsField?.GetValue(null) as string[][];
                string[] table = tables != null && (uint)index < tables.Length ? tables[index] : null;
                // Tracking table references stops a second pass, which with rules A = B and B = C
                // would turn an A already renamed to B into C.
                if (table == null || Patched.Contains(table)) return;
                // Marked before rewriting, so an exception partway through is not retried on the
                // same table.
                Patched.Add(table);

                int changed = RenameRules.ApplyAll(table, rules);
                Plugin.Log.LogInfo($"Renamed text in {changed} entries for {languages[index].name} ({languages[index].lcId})");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Rename failed: {e}");
            }
        }
    }
}
