/*
 * Stand-in for the game's own types that the plug-in uses: the string tables with their language
 * loading, the item table, the text localizer, and the Ray Receiver window with its power system.
 * The tables are read from Localization.Folder, one <lcId>.txt a language with one key<TAB>text
 * a line; whoever plays the game sets the folder, the languages and the items.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public static class Localization
{
    public class Language
    {
        public string name;
        public int lcId;
    }

    public static string Folder;

    private static Language[] languages;
    private static string[][] keys;
    private static string[][] strings;

    // Setting the languages unloads every table.
    public static Language[] Languages
    {
        get => languages;
        set
        {
            languages = value;
            keys = new string[value?.Length ?? 0][];
            strings = new string[value?.Length ?? 0][];
            Loaded = false;
            CurrentLanguageIndex = 0;
        }
    }

    public static bool Loaded { get; private set; }
    public static int CurrentLanguageIndex { get; private set; }
    public static event Action OnLanguageChange;

    // The keys of the current table.
    public static string[] Keys => Loaded ? keys[CurrentLanguageIndex] : new string[0];

    // Reads the language's table unless it is loaded already, then makes that language current.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool LoadLanguage(int index)
    {
        if (languages == null || index < 0 || index >= languages.Length) return false;
        if (strings[index] == null)
        {
            string path = Path.Combine(Folder, languages[index].lcId + ".txt");
            if (!File.Exists(path)) return false;
            string[][] rows = File.ReadAllLines(path, Encoding.UTF8)
                .Where(l => l.Contains('\t')).Select(l => l.Split('\t', 2)).ToArray();
            keys[index] = rows.Select(r => r[0]).ToArray();
            strings[index] = rows.Select(r => r[1]).ToArray();
        }
        CurrentLanguageIndex = index;
        Loaded = true;
        return true;
    }

    public static void NotifyLanguageChange()
    {
        OnLanguageChange?.Invoke();
    }

    // The current table's text for key, else the key.
    public static string Translate(string key)
    {
        int i = Loaded ? Array.IndexOf(keys[CurrentLanguageIndex], key) : -1;
        return i >= 0 ? strings[CurrentLanguageIndex][i] : key;
    }
}

// Shows the translation of its key in the Text beside it.
public class Localizer : MonoBehaviour
{
    public string stringKey;
}

public static class LDB
{
    public static ItemProtoSet items;
}

public class ItemProtoSet
{
    public ItemProto[] dataArray;

    public ItemProto Select(int id) => dataArray.FirstOrDefault(p => p != null && p.ID == id);
}

public class ItemProto
{
    public int ID;
    // The text key of the item's name.
    public string Name;
    // Above 0 for a lens.
    public int CatalystType;

    public string name => Localization.Translate(Name);
}

// The window's own update does nothing here.
public class UIPowerGeneratorWindow : MonoBehaviour
{
    public PowerSystem powerSystem;
    public int generatorId;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnUpdate()
    {
    }
}

public class PowerSystem
{
    public PowerGeneratorComponent[] genPool;
}

public struct PowerGeneratorComponent
{
    public int catalystId;
    public int catalystCount;
    public int catalystPoint;
    public int curCatalystId;
}
