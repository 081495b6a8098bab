/*
 * Plays the game and its mod loader through the stand-ins in stubs/, in the order they run: the
 * loader's folders and the game's languages and items are set, English is loaded, the loader
 * creates the plug-in, Chinese is loaded, a Ray Receiver window is updated with a lens seated and
 * with the slot empty, then the plug-in is destroyed and French is loaded. Each table and caption
 * is printed. Usage: dotnet run --project example -- [game folder], by default stubs/game.
 */
using System;
using System.IO;
using BepInEx;
using DSPWitnessProtection;
using UnityEngine;
using UnityEngine.UI;

string game = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("stubs", "game"));
Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(game, "BepInEx", "config")).FullName;
Paths.PluginPath = Path.Combine(game, "BepInEx", "plugins");
Localization.Folder = Path.Combine(game, "Locale");
Localization.Languages = new[]
{
    new Localization.Language { name = "English", lcId = 1033 },
    new Localization.Language { name = "Chinese", lcId = 2052 },
    new Localization.Language { name = "French", lcId = 1036 },
};
const int Lens = 1209;
LDB.items = new ItemProtoSet
{
    dataArray = new[]
    {
        new ItemProto { ID = Lens, Name = "graviton-lens", CatalystType = 1 },
        new ItemProto { ID = 1104, Name = "iron-ingot" },
    },
};

Localization.LoadLanguage(0);
var plugin = new GameObject().AddComponent<Plugin>();
PrintTable();

Localization.LoadLanguage(1);
PrintTable();

var window = new GameObject().AddComponent<UIPowerGeneratorWindow>();
var caption = new GameObject();
caption.SetParent(window.gameObject);
caption.AddComponent<Localizer>().stringKey = "graviton-lens";
var text = caption.AddComponent<Text>();
window.powerSystem = new PowerSystem { genPool = new PowerGeneratorComponent[2] };
window.powerSystem.genPool[1] = new PowerGeneratorComponent { catalystId = Lens, catalystCount = 1, catalystPoint = 100, curCatalystId = Lens };
window.generatorId = 1;
window._OnUpdate();
Console.WriteLine("Lens caption, lens seated: " + text.text);
window.powerSystem.genPool[1].catalystCount = 0;
window.powerSystem.genPool[1].catalystPoint = 0;
window._OnUpdate();
Console.WriteLine("Lens caption, slot empty: " + text.text);

UnityEngine.Object.Destroy(plugin);
Localization.LoadLanguage(2);
PrintTable();

static void PrintTable()
{
    Console.WriteLine("-- " + Localization.Languages[Localization.CurrentLanguageIndex].name);
    foreach (string key in Localization.Keys)
        Console.WriteLine(key + ": " + Localization.Translate(key));
}
