/*
 * Reads a JSON recipe list from StreamingAssets and answers what an ingredient name turns into.
 * The Database property calls Load only on first access. GetResult scans the recipes in file order
 * and returns the output of the first match, or null when nothing is found or no database could be
 * read.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// ============================================================
//  ЧИТАТЕЛЬ ОБЩЕЙ БАЗЫ ВАРКИ
// ------------------------------------------------------------
//  Файл: StreamingAssets/BrewRecipes.json
//  { "recipes": [ { "input": "coffee", "output": "water" }, ... ] }
// ============================================================

[System.Serializable]
public class BrewRecipe
{
    public string input;    // имя ингредиента
    public string output;   // имя результата (напр. water, espresso)
}

[System.Serializable]
public class BrewDatabase
{
    public List<BrewRecipe> recipes = new List<BrewRecipe>();
}

public static class BrewDatabaseLoader
{
    static BrewDatabase _db;
    static bool _loaded;

    public static BrewDatabase Database { get { if (!_loaded) Load(); return _db; } }

    public static void Load()
    {
        // The flag is set before any checks, so a missing or unreadable file leaves the database
        // null and is not retried by later Database reads; only an explicit Load call rereads.
        _loaded = true;
        _db = null;
        string path = Path.Combine(Application.streamingAssetsPath, "BrewRecipes.json");
        if (!File.Exists(path)) { Debug.LogWarning("[BrewDatabaseLoader] Файл не найден: " + path); return; }
        try { _db = JsonUtility.FromJson<BrewDatabase>(File.ReadAllText(path)); }
        catch (System.Exception e) { Debug.LogError("[BrewDatabaseLoader] Ошибка чтения BrewRecipes.json: " + e.Message); }
    }

    /// <summary>Что получается из ингредиента (или null, если не задан).</summary>
    public static string GetResult(string ingredientName)
    {
        if (string.IsNullOrEmpty(ingredientName)) return null;
        var db = Database;
        if (db == null || db.recipes == null) return null;
        for (int i = 0; i < db.recipes.Count; i++)
        {
            var r = db.recipes[i];
            // The comparison is exact and case-sensitive, and with duplicate inputs the earliest
            // recipe wins.
            if (r != null && r.input == ingredientName) return r.output;
        }
        return null;
    }
}
