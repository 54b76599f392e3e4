using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Простой пул NPC.
///
/// При старте создаём N копий префаба NPC, все лежат у
/// фиксированной позиции Spawn (обычно возле двери). NPC берут
/// отсюда через Get и возвращают обратно через Release.
///
/// Если свободных нет, Get возвращает null — нового на ходу
/// не создаём.
/// </summary>
public class VisitorPool : MonoBehaviour
{
    [Header("Размер пула")]
    public int size = 3;

    [Header("Объект-образец (обычно это NPC в сцене)")]
    public GameObject prefab;

    [Header("Отладка")]
    public bool debugLogs = false;

    public static VisitorPool Instance { get; private set; }

    /// <summary>
    /// Free means fewer active than built, not that a non-null entry is left; Get can still return
    /// null if pooled NPCs were destroyed.
    /// </summary>
    public bool HasFree   => _active.Count < _all.Count;
    public int  ActiveCount => _active.Count;

    public Vector3 SpawnPosition => _spawnPos;

    Vector3 _spawnPos;
    readonly List<NPC> _all    = new List<NPC>();
    readonly List<NPC> _active = new List<NPC>();

    void Awake()
    {
        Instance = this;

        // Taken early so SpawnPosition is set for any Awake or Start that runs before BuildPool.
        if (prefab != null)
            _spawnPos = prefab.transform.position;
    }

    void Start()
    {
        BuildPool();
    }

    public void BuildPool()
    {
        // Rebuilding forgets NPCs already handed out, though they stay in the scene.
        _all.Clear();
        _active.Clear();

        if (prefab == null)
        {
            Debug.LogError("[VisitorPool] prefab не назначен!");
            return;
        }

        NPC existing = prefab.GetComponent<NPC>();
        if (existing == null)
            existing = prefab.GetComponentInChildren<NPC>();

        if (existing == null)
        {
            Debug.LogError("[VisitorPool] У префаба нет компонента NPC.");
            return;
        }

        _spawnPos = prefab.transform.position;

        // Первый NPC — сам префаб; остальные — копии.
        _all.Add(existing);
        existing.transform.position = _spawnPos;

        // Остальные копии (в одной позиции).
        for (int i = 1; i < size; i++)
        {
            GameObject copy = Object.Instantiate(prefab);
            copy.name = prefab.name + "_pooled";

            NPC npc = copy.GetComponent<NPC>();
            if (npc == null) npc = copy.GetComponentInChildren<NPC>();

            if (npc == null)
            {
                // A copy with no NPC is dropped, so the pool can end up smaller than size.
                Object.Destroy(copy);
                continue;
            }

            _all.Add(npc);
            copy.transform.position = _spawnPos;
        }

        if (debugLogs)
            Debug.Log("[VisitorPool] Пул собран: " + _all.Count + " NPC.");
    }

    /// <summary>Взять свободного NPC из пула. Null, если все заняты.</summary>
    public NPC Get()
    {
        if (_all.Count == 0 || _all.Count <= _active.Count)
            return null;

        // Ищем первый НЕ-активный в _active.
        foreach (NPC npc in _all)
        {
            // Destroyed NPCs compare equal to null under Unity and are skipped.
            if (npc == null || _active.Contains(npc))
                continue;

            _active.Add(npc);
            npc.transform.position = SpawnPosition;
            return npc;
        }

        return null;
    }

    /// <summary>Вернуть NPC в пул.</summary>
    public void Release(NPC npc)
    {
        if (npc == null)
            return;

        // Releasing an NPC that is not active only moves it back to the spawn point.
        _active.Remove(npc);
        npc.transform.position = SpawnPosition;
    }
}
