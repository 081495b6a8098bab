/*
 * Keeps the lens caption of the power generator window in step with the generator's catalyst. A
 * postfix on the window's _OnUpdate finds the generator, picks the item id seated in it, and
 * writes that item's name into each caption, or the translation of the caption's key when nothing
 * is seated. Captions are found once per window instance and cached. Errors are logged at debug
 * level and swallowed so the window's own update goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine.UI;

namespace DSPWitnessProtection
{
    // The Ray Receiver window has a caption showing a lens name. Stock points the label at
    // the lens family and never updates it; show the item seated in the slot instead.
    [HarmonyPatch]
    internal static class LensLabelPatch
    {
        // Caption labels showing a lens name, with their key (collected once per window).
        private static readonly Dictionary<UIPowerGeneratorWindow, List<(Text, string key)>> captions =
            new Dictionary<UIPowerGeneratorWindow, List<(Text, string key)>>();
        /// <summary>
        /// Names of every item with CatalystType above zero; built on first use and never rebuilt.
        /// </summary>
        private static HashSet<string> lensKeys;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UIPowerGeneratorWindow), "_OnUpdate")]
        public static void UIPowerGeneratorWindow_OnUpdate_Postfix(UIPowerGeneratorWindow __instance)
        {
            try { Relabel(__instance); }
            catch (Exception e) { Plugin.Log?.LogDebug($"Lens caption: {e.Message}"); }
        }

        private static void Relabel(UIPowerGeneratorWindow w)
        {
            // Slot 0 and any id past the end of genPool count as no generator, so the whole update
            // is skipped.
            if (w.powerSystem == null || w.generatorId <= 0 ||
                w.generatorId >= w.powerSystem.genPool.Length) return;

            var texts = Captions(w);
            if (texts.Count == 0) return;

            var g = w.powerSystem.genPool[w.generatorId];
            // A nonzero stack gives its catalystId; an empty stack with catalystPoint still above
            // zero falls back to curCatalystId; otherwise 0, meaning nothing seated.
            int seated = g.catalystCount > 0
                ? g.catalystId
                : (g.catalystPoint > 0 ? g.curCatalystId : 0);
            var lens = seated > 0 ? LDB.items.Select(seated) : null;

            // With nothing seated the caption shows the translation of its own key again.
            foreach (var (text, key) in texts)
            {
                if (text == null) continue;
                // The field holds the raw key.
                string want = lens != null ? lens.name : Localization.Translate(key);
                if (text.text != want) text.text = want;
            }
        }

        private static List<(Text, string)> Captions(UIPowerGeneratorWindow w)
        {
            // Entries are never removed, so each window instance is scanned only once.
            if (captions.TryGetValue(w, out var list)) return list;

            if (lensKeys == null)
                lensKeys = new HashSet<string>(LDB.items.dataArray
                    .Where(i => i != null && i.CatalystType > 0)
                    .Select(i => i.Name));

            list = new List<(Text, string)>();
            // Passing true includes inactive children, so a caption hidden when the window is
            // first seen is still collected.
            foreach (var l in w.GetComponentsInChildren<Localizer>(true))
            {
                var t = l.GetComponent<Text>();
                if (t != null && l.stringKey != null && lensKeys.Contains(l.stringKey))
                    list.Add((t, l.stringKey));
            }
            captions[w] = list;
            if (list.Count > 0)
                Plugin.Log?.LogInfo($"Ray Receiver lens caption follows the lens in the slot ({list.Count} caption(s) found)");
            return list;
        }
    }
}
