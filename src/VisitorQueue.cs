using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Менеджер посетителей кофейни.
///
/// • Одновременно разрешено maxConcurrent активных посетителей.
/// • Сам активный NPC-список лежит в этом менеджере для того, чтобы
///   бариста мог обращаться к NPC везде в комнате.
/// </summary>
public class VisitorQueue : MonoBehaviour
{
    [Header("Одновременно активных посетителей")]
    public int maxConcurrent = 2;

    [Header("Отладка")]
    public bool debugLogs = false;

    public static VisitorQueue Instance { get; private set; }

    public int ActiveCount => _active.Count;

    public bool HasSlot => _active.Count < maxConcurrent;

    /// <summary>Посетитель на точке 1 (его обслуживают), или null.</summary>
    public NPC First => _active.Count > 0 ? _active[0] : null;

    readonly List<NPC> _active = new List<NPC>();

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Makes sure a VisitorPool exists next to the queue; the new one's prefab is unset, so it
        // builds an empty pool.
        if (GetComponent<VisitorPool>() == null)
            gameObject.AddComponent<VisitorPool>();
    }

    void Update()
    {
        // Пока есть место в очереди и свободный посетитель в пуле — берём его и запускаем.
        VisitorPool pool = GetComponent<VisitorPool>();
        while (HasSlot && pool != null && pool.HasFree)
        {
            NPC npc = pool.Get();
            if (npc == null)
                break;
            npc.StartNPC();
        }
    }

    /// <summary>
    /// Returns the slot index, or -1 when maxConcurrent NPCs are already active. The same NPC can
    /// be added twice.
    /// </summary>
    public int Register(NPC npc)
    {
        if (_active.Count >= maxConcurrent)
            return -1;

        _active.Add(npc);
        return _active.Count - 1;
    }

    public void Unregister(NPC npc)
    {
        int i = _active.IndexOf(npc);
        if (i < 0) return;

        _active.RemoveAt(i);

        // NPCs after the removed one move up a slot and are told their new index; those before
        // keep theirs.
        for (int n = i; n < _active.Count; n++)
            if (_active[n] != null)
                _active[n].OnQueueIndexChanged(n);
    }

    public int IndexOf(NPC npc)
    {
        if (npc == null)
            return -1;

        return _active.IndexOf(npc);
    }

    /// <summary>
    /// Убрать NPC по id (id 1 — первый, иначе — второй).
    /// </summary>
    public void DelNPC(int id)
    {
        // Any id other than 1 maps to the second slot, including 0 or negative values.
        int idx = id == 1 ? 0 : 1;
        if (idx >= _active.Count)
            return;

        NPC npc = _active[idx];
        if (npc == null)
            return;

        if (debugLogs)
            Debug.Log("[VisitorQueue] Убираем посетителя (id=" + id + ").");

        // Leaving the queue is handled by the NPC's own Release, not here.
        npc.Release();
    }
}
