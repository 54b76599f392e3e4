/*
 * Loads a list of drinks, greetings and order phrase templates from a JSON file in the streaming
 * assets folder, then hands out random picks from it. CoffeeDefinition and CoffeeDatabase are
 * plain serializable shapes that JsonUtility fills. The static loader reads the file on first
 * access to Database and caches the result. Each Pick method reads through Database and returns a
 * fixed fallback when the data is missing or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class CoffeeDefinition
{
    public string id;
    public string displayName;
    public int price;
    public int unlockLevel = 1;

    /// <summary>Рецепт: сколько литров кофе должно быть в стакане. 0.10 = 1 порция.</summary>
    [Tooltip("Рецепт: сколько литров кофе должно быть в стакане.")]
    public float coffeeLiters = 0.20f;

    /// <summary>Рецепт: сколько литров молока должно быть в стакане.</summary>
    [Tooltip("Рецепт: сколько литров молока должно быть в стакане.")]
    public float milkLiters = 0.30f;
}

[Serializable]
public class CoffeeDatabase
{
    public List<CoffeeDefinition> coffees = new List<CoffeeDefinition>();
    public List<string> greetings = new List<string>();
    public List<string> orderPhrases = new List<string>(); // "Я бы хочу {coffee}, пожалуйста"
}

public static class CoffeeDatabaseLoader
{
    static CoffeeDatabase _db;
    static bool _loaded;

    public static CoffeeDatabase Database
    {
        get { if (!_loaded) Load(); return _db; }
    }

    public static void Load()
    {
        // The flag is set before any check, so a missing or unreadable file leaves _db null and
        // later Database reads do not retry; only an explicit Load call reads the file again.
        _loaded = true;
        _db = null;

        string path = Path.Combine(Application.streamingAssetsPath, "CoffeeDatabase.json");
        if (!File.Exists(path))
        {
            Debug.LogWarning($"[CoffeeDatabaseLoader] Файл не найден: {path}");
            return;
        }

        try
        {
            string json = File.ReadAllText(path);
            _db = JsonUtility.FromJson<CoffeeDatabase>(json);
        }
        catch (Exception e)
        {
            Debug.LogError($"[CoffeeDatabaseLoader] Ошибка чтения CoffeeDatabase.json: {e.Message}");
        }
    }

    public static string PickRandomGreeting()
    {
        var db = Database;
        if (db == null || db.greetings == null || db.greetings.Count == 0)
            return "Здравствуйте!";
        return db.greetings[UnityEngine.Random.Range(0, db.greetings.Count)];
    }

    /// <summary>Случайный кофе, доступный по уровню игрока (unlockLevel).</summary>
    public static CoffeeDefinition PickRandomCoffee(int playerLevel)
    {
        var db = Database;
        if (db == null || db.coffees == null || db.coffees.Count == 0)
            return null;

        var pool = new List<CoffeeDefinition>();
        foreach (var c in db.coffees)
        {
            if (c == null) continue;
            if (c.unlockLevel <= playerLevel)
                pool.Add(c);
        }

        // When nothing is unlocked at this level, the pick ignores unlockLevel and draws from the
        // whole list: a level-1 player with every entry at level 2 still gets one.
        if (pool.Count == 0)
            return db.coffees[UnityEngine.Random.Range(0, db.coffees.Count)];

        return pool[UnityEngine.Random.Range(0, pool.Count)];
    }

    public static string PickRandomOrderPhrase(string coffeeName)
    {
        var db = Database;
        if (db == null || db.orderPhrases == null || db.orderPhrases.Count == 0)
            return coffeeName;

        string tpl = db.orderPhrases[UnityEngine.Random.Range(0, db.orderPhrases.Count)];
        // Both placeholder spellings are replaced with the same name; a template containing
        // neither comes back unchanged.
        return tpl.Replace("{cf}", coffeeName).Replace("{coffee}", coffeeName);
    }
}
