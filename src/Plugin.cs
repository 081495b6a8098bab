/*
 * Sets the mod up when the game loads it: binds the switch for the shipped list, reads the shipped
 * and player rename files into one merged rule list, then installs the two Harmony patch classes.
 * The rules must be in Plugin.Rules before patching, because LocalizationPatch reads them each
 * time a language loads, and at once when a language is already loaded. A missing player file is
 * first written out as a commented template and then parsed like any other. OnDestroy removes
 * every patch made under this Harmony id.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace DSPWitnessProtection
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInProcess("DSPGAME.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid    = "torrevo.dsp.witnessprotection";
        public const string Name    = "DSP Witness Protection";
        public const string Version = "1.0.2";

        internal const string DefaultFileName = "Renames.default.txt";
        internal const string LocalFileName   = "DSPWitnessProtection.Renames.txt";

        /// <summary>
        /// Static so the static patch classes can log; it is set first thing in Awake, and
        /// LensLabelPatch still reaches it through a null check.
        /// </summary>
        internal static ManualLogSource Log;
        // All rename rules in effect; LocalizationPatch picks those of each language.
        internal static List<RenameRule> Rules = new List<RenameRule>();

        private ConfigEntry<bool> useDefaults;
        private Harmony harmony;

        private void Awake()
        {
            Log = Logger;

            useDefaults = Config.Bind("General", "UseDefaultRenames", true,
                "Use the rename list that ships with the mod (Renames.default.txt in the plugin folder). " +
                "Your own renames go in BepInEx/config/DSPWitnessProtection.Renames.txt and win over the defaults either way.");

            // Must follow the Config.Bind above, since LoadRules reads useDefaults.Value, and must
            // come before the patches so no table is rewritten with an empty rule list.
            LoadRules();

            harmony = new Harmony(Guid);
            harmony.PatchAll(typeof(LocalizationPatch));
            // Ray Receiver lens labels follow the lens actually seated in the slot.
            harmony.PatchAll(typeof(LensLabelPatch));

            // A language that is already loaded needs its table redone right away;
            // languages loaded later are handled by LocalizationPatch.
            if (Localization.Loaded)
            {
                // The table is rewritten in place and remembered, so a later LoadLanguage postfix
                // for the same table array leaves it alone instead of renaming it twice.
                LocalizationPatch.ApplyTo(Localization.CurrentLanguageIndex);
                Localization.NotifyLanguageChange();
            }
        }

        private void OnDestroy()
        {
            harmony?.UnpatchSelf();
        }

        private void LoadRules()
        {
            var warnings    = new List<string>();
            string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? Paths.PluginPath;
            string defaultsPath = Path.Combine(pluginDir, DefaultFileName);
            string localPath    = Path.Combine(Paths.ConfigPath, LocalFileName);

            List<RenameRule> defaults = null;
            if (useDefaults.Value)
            {
                // ReadFile gives null for a missing file and Parse turns null into an empty list,
                // so defaults is null only when the switch is off; Merge and LocalTemplate accept
                // either.
                string text = RenameRules.ReadFile(defaultsPath);
                if (text == null)
                    Log.LogWarning($"Default rename list not found at {defaultsPath}");
                defaults = RenameRules.Parse(text, DefaultFileName, warnings);
            }

            // First run, or the file got deleted: leave one behind as a template, listing
            // the defaults for reference and for tweaking.
            if (!File.Exists(localPath))
            {
                // A failed write is only logged: the read below then finds no file and the local
                // list comes out empty.
                try { File.WriteAllText(localPath, LocalTemplate(defaults)); }
                catch (Exception e) { Log.LogWarning($"Could not create {localPath}: {e.Message}"); }
            }

            var local = RenameRules.Parse(RenameRules.ReadFile(localPath), LocalFileName, warnings);
            foreach (string w in warnings) Log.LogWarning(w);

            // The counts need not add up: with 10 defaults and 3 local lines, where one local line
            // empties a default and two are new, there are 12 keys, one is dropped, and the log
            // reads 11 active (10 default, 3 local).
            Rules = RenameRules.Merge(defaults, local);
            Log.LogInfo($"{Rules.Count} rename rules active ({defaults?.Count ?? 0} default, {local.Count} local)");
        }

        // The file players edit, with instructions and the defaults as comments for reference.
        private static string LocalTemplate(List<RenameRule> defaults)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("# DSP Witness Protection - your own renames. This file is yours: mod updates never overwrite it.");
            sb.AppendLine("#");
            sb.AppendLine("# One rename per line:   Old name = New name");
            sb.AppendLine("# Use the English names exactly as the game shows them (capitals matter).");
            sb.AppendLine("# A rename changes that text everywhere: items, recipes, tech tree, descriptions, stats, stations.");
            sb.AppendLine("# Add a separate line for plurals used in descriptions, e.g. Energy Matrices = Red Candies");
            sb.AppendLine("#");
            sb.AppendLine("# Your lines win over the mod's default list. To switch one default off, leave the right side empty:");
            sb.AppendLine("#   Energy Matrix =");
            sb.AppendLine("# To switch all defaults off, set UseDefaultRenames = false in torrevo.dsp.witnessprotection.cfg.");
            sb.AppendLine("#");
            sb.AppendLine("# Lines are English unless they come after a language line, e.g. [zh-CN] for Chinese:");
            sb.AppendLine("#   [zh-CN]");
            sb.AppendLine("#   铁块 = 铁条");
            sb.AppendLine("# Languages: [en] [zh-CN] [fr] [de] [ja] [ko] [es] [ru]. [en] switches back to English.");
            sb.AppendLine("# Changes apply the next time the game starts.");
            if (defaults != null && defaults.Count > 0)
            {
                sb.AppendLine("#");
                sb.AppendLine("# The mod's default list (for reference):");
                // Starting at English means English defaults get no section line; each change of
                // LCID writes the number itself as a header, which ParseLanguage accepts, so the
                // commented lines can be uncommented as they stand.
                int open = RenameRules.EnglishLcid;
                foreach (RenameRule r in defaults)
                {
                    if (r.Lcid != open)
                    {
                        open = r.Lcid;
                        sb.AppendLine("#   [" + open + "]");
                    }
                    sb.AppendLine("#   " + r.From + " = " + r.To);
                }
            }
            sb.AppendLine();
            return sb.ToString();
        }
    }
}
