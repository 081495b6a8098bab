/*
 * Plays the mod loader and the game through the stand-ins for each test: a temporary game folder
 * with its config folder and English and Chinese tables (French has none, so loading it fails),
 * a lens and another item, the plug-in created as the loader creates it, and the console, where
 * the plug-in logs, captured.
 */
using System;
using System.IO;
using BepInEx;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DSPWitnessProtection.Tests
{
    internal sealed class Host : IDisposable
    {
        public readonly string ConfigDir;
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private Plugin plugin;

        public Host()
        {
            Paths.ConfigPath = ConfigDir = Directory.CreateDirectory(Path.Combine(dir, "config")).FullName;
            Paths.PluginPath = dir;
            Localization.Folder = dir;
            Localization.Languages = new[]
            {
                new Localization.Language { name = "English", lcId = 1033 },
                new Localization.Language { name = "Chinese", lcId = 2052 },
                new Localization.Language { name = "French", lcId = 1036 },
            };
            LDB.items = new ItemProtoSet
            {
                dataArray = new[] { new ItemProto { ID = 1, Name = "lens", CatalystType = 1 }, new ItemProto { ID = 2, Name = "iron" } },
            };
            File.WriteAllText(Path.Combine(dir, "1033.txt"), "matrix\tEnergy Matrix\ndesc\tEnergy Matrices power the lab.\n" +
                "iron\tIron Ingot\nlens\tGraviton Lens\nwords\tIron Ingot, Iron Plate, Ironclad, CastIron, iron, Iron.\n");
            File.WriteAllText(Path.Combine(dir, "2052.txt"), "matrix\t能量矩阵\niron\t冶炼铁块\nnote\tIronclad\n");
            Console.SetOut(log);
        }

        public string Log => log.ToString();

        // Writes a file into the config folder, such as the player's rename file or the cfg.
        public void Config(string name, string text) => File.WriteAllText(Path.Combine(ConfigDir, name), text);

        public Plugin Start() => plugin = new GameObject().AddComponent<Plugin>();

        // Loads the language as the game does and gives the text of key in it.
        public static string Shown(int language, string key)
        {
            Localization.LoadLanguage(language);
            return Localization.Translate(key);
        }

        public void Dispose()
        {
            if (plugin != null) UnityEngine.Object.Destroy(plugin);
            Console.SetOut(console);
            Directory.Delete(dir, true);
        }
    }
}
