/*
 * One test a job of the plug-in, each through Plugin as the loader creates it, then the error
 * paths the jobs rest on. The shipped list renames Energy Matrix, Energy Matrices, Graviton Lens
 * and Iron Ingot in English and 铁块 in Chinese.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DSPWitnessProtection.Tests
{
    /// <summary>
    /// Runs one job of the plug-in per test, each against a fresh Host that sets up the folders,
    /// the English and Chinese tables, a lens and an iron item, and captures the console. The
    /// plug-in is created by AddComponent, as the loader would create it, and Host.Dispose destroys
    /// it again. The asserts read what the plug-in leaves behind: the cfg and template files in the
    /// config folder, its log lines, Harmony's patch owners, and the text that Localization and the
    /// window caption show. The tests share static state (Localization, LDB, Paths, Console), so
    /// they run one at a time.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// The shipped list sits beside the plug-in's assembly. Other tests expect its renames,
        /// such as "Red Candy", so it must be back in place after MissingShippedListIsWarnedAbout.
        /// </summary>
        private static readonly string DefaultsPath =
            Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), Plugin.DefaultFileName);

        [Fact]
        public void StartBindsSwitchReadsBothListsAndPatches()
        {
            using var host = new Host();
            host.Start();
            Assert.Contains("UseDefaultRenames = True", File.ReadAllText(Path.Combine(host.ConfigDir, Plugin.Guid + ".cfg")));
            // The shipped list holds five rules, four English and one Chinese, and a first run has
            // no player lines, so 0 are local.
            Assert.Contains("5 rename rules active (5 default, 0 local)", host.Log);
            // Both hooks must be owned by the plug-in's Harmony id, which is the one Destroy
            // removes later.
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(Localization), "LoadLanguage")).Owners);
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(UIPowerGeneratorWindow), "_OnUpdate")).Owners);
        }

        [Fact]
        public void FirstRunWritesTemplateWhoseListedLinesWork()
        {
            using var host = new Host();
            host.Start();
            string template = File.ReadAllText(Path.Combine(host.ConfigDir, Plugin.LocalFileName));
            // The marker is 16 characters long, and removing the "#   " prefix turns the commented
            // reference lines back into rules the parser reads.
            string listed = template.Substring(template.IndexOf("(for reference):") + 16).Replace("#   ", "");
            // Comparing (Lcid, From, To) in order shows that the template lists exactly the
            // shipped rules.
            Assert.Equal(RenameRules.Parse(RenameRules.ReadFile(DefaultsPath), "", null).Select(r => (r.Lcid, r.From, r.To)),
                RenameRules.Parse(listed, "", null).Select(r => (r.Lcid, r.From, r.To)));
        }

        [Fact]
        public void UnwritablePlayerFileIsOnlyLogged()
        {
            using var host = new Host();
            // A folder with the file's name makes the template write fail. Start must only log it
            // and still apply the defaults.
            Directory.CreateDirectory(Path.Combine(host.ConfigDir, Plugin.LocalFileName));
            host.Start();
            Assert.Contains("Could not create", host.Log);
            Assert.Equal("Red Candy", Host.Shown(0, "matrix"));
        }

        [Fact]
        public void PlayerLinesWinAndAnEmptyRightSideSwitchesADefaultOff()
        {
            using var host = new Host();
            // Five defaults, with Energy Matrix replaced by the player's Blue Pill and Energy
            // Matrices dropped by the empty right side, leave 4 rules active. That is why desc is
            // unchanged.
            host.Config(Plugin.LocalFileName, "Energy Matrix = Blue Pill\nEnergy Matrices =\n");
            host.Start();
            Assert.Equal("Blue Pill", Host.Shown(0, "matrix"));
            Assert.Equal("Energy Matrices power the lab.", Localization.Translate("desc"));
            Assert.Contains("4 rename rules active (5 default, 2 local)", host.Log);
        }

        [Fact]
        public void SwitchInCfgTurnsAllDefaultsOff()
        {
            using var host = new Host();
            // With the switch off, only the player's Ironclad rule is left, so matrix keeps its
            // table text.
            host.Config(Plugin.Guid + ".cfg", "[General]\nUseDefaultRenames = false\n");
            host.Config(Plugin.LocalFileName, "Ironclad = Steelclad\n");
            host.Start();
            Assert.Equal("Energy Matrix", Host.Shown(0, "matrix"));
            Assert.Equal("Iron Ingot, Iron Plate, Steelclad, CastIron, iron, Iron.", Localization.Translate("words"));
        }

        [Fact]
        public void MissingShippedListIsWarnedAbout()
        {
            // The list is moved aside, not deleted, and the finally block moves it back even when
            // an assert fails.
            File.Move(DefaultsPath, DefaultsPath + ".away");
            try
            {
                using var host = new Host();
                host.Start();
                Assert.Contains("Default rename list not found", host.Log);
                Assert.Equal("Energy Matrix", Host.Shown(0, "matrix"));
            }
            finally
            {
                File.Move(DefaultsPath + ".away", DefaultsPath);
            }
        }

        [Fact]
        public void LanguageLoadedBeforeStartIsRenamedAtOnce()
        {
            using var host = new Host();
            // English is already loaded, so Start must rename the loaded table itself. The counter
            // expects one change notice, and the finally block unhooks it so the static event does
            // not carry it into later tests.
            Localization.LoadLanguage(0);
            int notified = 0;
            System.Action count = () => notified++;
            Localization.OnLanguageChange += count;
            try { host.Start(); }
            finally { Localization.OnLanguageChange -= count; }
            Assert.Equal("Red Candy", Localization.Translate("matrix"));
            Assert.Equal(1, notified);
        }

        [Fact]
        public void LaterLanguageIsRenamedOncePerTable()
        {
            using var host = new Host();
            host.Config(Plugin.LocalFileName, "Iron Bar = Steel Bar\n");
            host.Start();
            // The default turns Iron Ingot into Iron Bar, and the player line would then make
            // Steel Bar if a table were renamed twice. Loading English again must still show Iron
            // Bar.
            Assert.Equal("Iron Bar", Host.Shown(0, "iron"));
            Assert.Equal("Iron Bar", Host.Shown(0, "iron"));
            // French has no table file, so the load fails and English stays current with its
            // renamed text.
            Assert.False(Localization.LoadLanguage(2));
            Assert.Equal("Iron Bar", Localization.Translate("iron"));
        }

        [Fact]
        public void SectionsPickTheLanguageAndBadLinesAreWarnedAndSkipped()
        {
            using var host = new Host();
            host.Config(Plugin.LocalFileName, "[zh-CN]\nIronclad = 铁甲\n[xx]\nEnergy Matrix = Nope\n[en]\nno equals here\n");
            host.Start();
            Assert.Equal("铁甲", Host.Shown(1, "note"));
            Assert.Equal("Red Candy", Host.Shown(0, "matrix"));
            Assert.Contains("Ironclad", Localization.Translate("words"));
            Assert.Contains("line 3: unknown language [xx]", host.Log);
            Assert.Contains("line 6: no '='", host.Log);
        }

        [Fact]
        public void RenamesAreWholeWordCaseSensitiveAndLongestFirst()
        {
            using var host = new Host();
            host.Config(Plugin.LocalFileName, "Iron = Fe\nIron Plate = Steel Plate\n");
            host.Start();
            // Iron Ingot becomes Iron Bar, and that result is not scanned again for Iron. Iron
            // Plate beats the shorter Iron. Ironclad, CastIron and lowercase iron are left alone,
            // and only the last word, Iron, becomes Fe.
            Assert.Equal("Iron Bar, Steel Plate, Ironclad, CastIron, iron, Fe.", Host.Shown(0, "words"));
            // Chinese is written without spaces, so a name matches inside a run of it.
            Assert.Equal("冶炼铁条", Host.Shown(1, "iron"));
        }

        [Fact]
        public void LensCaptionFollowsTheSeatedLens()
        {
            using var host = new Host();
            host.Start();
            Localization.LoadLanguage(0);
            var window = new GameObject().AddComponent<UIPowerGeneratorWindow>();
            var child = new GameObject();
            child.SetParent(window.gameObject);
            child.AddComponent<Localizer>().stringKey = "lens";
            var caption = child.AddComponent<Text>();
            window.powerSystem = new PowerSystem { genPool = new PowerGeneratorComponent[2] };
            string Caption(int generatorId, int catalystId, int count, int points, int current)
            {
                window.generatorId = generatorId;
                window.powerSystem.genPool[1] = new PowerGeneratorComponent
                    { catalystId = catalystId, catalystCount = count, catalystPoint = points, curCatalystId = current };
                // Resetting to "?" shows whether the update wrote the caption at all.
                caption.text = "?";
                window._OnUpdate();
                return caption.text;
            }
            // Item 2 is iron and item 1 the lens. A seated iron catalyst, or points left from a
            // current iron one, names iron. An empty slot with no points shows the lens's own
            // renamed name. Generator 0 and generator 2, which lies past the two-entry pool, leave
            // the caption as it was.
            Assert.Equal("Iron Bar", Caption(1, 2, 1, 0, 1));
            Assert.Equal("Iron Bar", Caption(1, 1, 0, 5, 2));
            Assert.Equal("Gravity Lens", Caption(1, 2, 0, 0, 2));
            Assert.Equal("?", Caption(0, 2, 1, 0, 2));
            Assert.Equal("?", Caption(2, 2, 1, 0, 2));
        }

        [Fact]
        public void DestroyRemovesThePatches()
        {
            using var host = new Host();
            // Destroy runs the plug-in's OnDestroy, after which a fresh English load is no longer
            // renamed.
            Object.Destroy(host.Start());
            Assert.Equal("Energy Matrix", Host.Shown(0, "matrix"));
        }
    }
}
