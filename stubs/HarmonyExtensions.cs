/*
 * Stand-in for the two Harmony calls the mod loader's Harmony build has and Lib.Harmony lacks:
 * PatchAll of one class and UnpatchSelf. Both hand on to Lib.Harmony.
 */
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // Applies the annotated patches of one class.
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }

        // Removes every patch made under this instance's id.
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
