/*
 * Drives one pooled visitor: it takes a slot in the shared visitor queue, walks to that slot's
 * point, dresses itself from a shuffled material list and later swaps to a paired second material.
 * StartNPC registers with VisitorQueue and gets a slot index, and the queue can move it later
 * through OnQueueIndexChanged. Update steps toward the target each frame; reaching the first point
 * starts the order and the patience timer. Running out of patience, a full queue and a missing
 * queue all end in Release, which unregisters, cancels the order, pauses patience, clears state
 * and hands the object to VisitorPool.
 */
using UnityEngine;

public class NPC : MonoBehaviour
{
    [Header("Движение")]
    public float moveSpeed = 2f;
    public float arriveThreshold = 0.02f;

    [Header("Варианты внешности (материал 1, случайный)")]
    public Material[] materials1;

    [Header("Варианты материала 2 (по тому же ID, что и материал 1)")]
    public Material[] materials2;

    [Header("Таймер материала 2")]
    [Tooltip("Через сколько секунд после начала движения применить материал 2.")]
    public float delay = 1f;

    [Header("Renderer для смены материала")]
    [Tooltip("Если пусто — берётся Renderer с этого объекта или с детей.")]
    public Renderer targetRenderer;

    [Header("Точки очереди")]
    public Transform point1;
    public Transform point2;

    [Header("Отладка")]
    public bool debugLogs;

    /// <summary>
    /// Current walk target; _hasTarget gates movement in Update and is cleared on arrival or when
    /// the slot's point is unassigned.
    /// </summary>
    private Vector3 _targetPos;
    private bool _hasTarget;
    /// <summary>
    /// True after snapping onto the target; together with _index 1 it freezes the second-material
    /// timer.
    /// </summary>
    private bool _arrived;
    private int _index = -1;
    private bool _busy;
    private bool _material2Applied;
    private float _material2Timer;
    /// <summary>
    /// Index into materials1 picked for this visitor, reused to choose the same slot in materials2;
    /// -1 means no pick, which makes ApplyMaterial2 do nothing.
    /// </summary>
    private int _pickedId = -1;
    private NPCOrder _order;
    private PatienceTimer _patience;

    /// <summary>
    /// Static, so one shuffled order of material indices is shared by all NPC instances and
    /// consumed one entry per visitor.
    /// </summary>
    static readonly System.Collections.Generic.List<int> _matSequence = new System.Collections.Generic.List<int>();
    static int _matSeqIndex;
    static int _lastPicked = -1;

    public bool IsBusy => _busy;

    void Awake()
    {
        if (targetRenderer == null) targetRenderer = GetComponent<Renderer>();
        if (targetRenderer == null) targetRenderer = GetComponentInChildren<Renderer>();
        _order = GetComponent<NPCOrder>();
        _patience = GetComponent<PatienceTimer>();
        // Subscribed once in Awake, so the handler stays attached while the object is reused from
        // the pool.
        if (_patience != null) _patience.onExpired += OnPatienceExpired;
    }

    /// <summary>Терпение кончилось: посетитель уходит необслуженным, рейтинг теряет звёзды.</summary>
    void OnPatienceExpired()
    {
        if (CafeRating.Instance != null) CafeRating.Instance.Penalize("посетитель не дождался");
        Release();
    }

    /// <summary>
    /// Resets per-visitor state and drops the queue slot directly rather than through Release, so
    /// nothing is handed back to VisitorPool from here.
    /// </summary>
    void OnDisable()
    {
        if (VisitorQueue.Instance != null)
            VisitorQueue.Instance.Unregister(this);

        _busy = false;
        _hasTarget = false;
        _arrived = false;
        _material2Applied = false;
        _material2Timer = 0f;
        _index = -1;
        _pickedId = -1;
    }

    public void StartNPC()
    {
        // A visitor that has already started ignores further calls; the resets below make a reused
        // pooled object start fresh.
        if (_busy) return;
        _busy = true;
        _material2Applied = false;
        _material2Timer = 0f;
        _pickedId = -1;
        _index = -1;

        if (VisitorQueue.Instance == null)
        {
            Debug.LogError("[NPC] VisitorQueue не найден.");
            _busy = false;
            Release();
            return;
        }

        int index = VisitorQueue.Instance.Register(this);
        // A negative slot means the queue took no one, so the visitor goes straight back to the
        // pool.
        if (index < 0)
        {
            if (debugLogs) Debug.Log("[NPC] Очередь заполнена, возврат в пул.");
            _busy = false;
            Release();
            return;
        }

        _index = index;

        // Сразу применяем материал 1 (случайный) — NPC стоит на старом материале при спавне
        PickFromMaterials1();

        // Slot 0 walks to point1 and any other slot walks to point2.
        GoToIndex(_index);
    }

    public void OnQueueIndexChanged(int newIndex)
    {
        _index = newIndex;
        GoToIndex(newIndex);
    }

    public void Release()
    {
        // Each step below only checks that its component or singleton exists, so Release can be
        // called whether or not the visitor is busy.
        if (_busy) _busy = false;

        if (VisitorQueue.Instance != null)
            VisitorQueue.Instance.Unregister(this);
        if (_order != null)
            _order.CancelOrder();
        if (_patience != null)
            _patience.Pause();

        _hasTarget = false;
        _arrived = false;
        _material2Applied = false;
        _material2Timer = 0f;
        _index = -1;
        _pickedId = -1;

        if (VisitorPool.Instance != null)
            VisitorPool.Instance.Release(this);
    }

    void PickFromMaterials1()
    {
        if (materials1 == null || materials1.Length == 0)
        {
            _pickedId = -1;
            if (debugLogs) Debug.LogWarning("[NPC] Материал 1 пуст.");
            return;
        }

        // Режим полной рандомизации: каждый посетитель получает следующий ID из перемешанной
        // последовательности. Когда последовательность закончилась — генерируется новая,
        // но так, чтобы первый элемент не совпал с последним выданным (чтобы не выпадал
        // один и тот же материал два раза подряд через границу перемешивания).
        _pickedId = NextMaterialId();

        // A null entry in materials1 keeps the current material but still counts as this visitor's
        // pick, so materials2 can still apply at that index.
        if (targetRenderer != null && materials1[_pickedId] != null)
        {
            targetRenderer.material = materials1[_pickedId];
            if (debugLogs) Debug.Log($"[NPC] Применён материал 1 (id={_pickedId}).");
        }
        else if (debugLogs)
        {
            Debug.LogWarning($"[NPC] Материал 1 не применён (id={_pickedId}).");
        }
    }

    int NextMaterialId()
    {
        int count = materials1 != null ? materials1.Length : 0;
        if (count <= 0) return -1;

        // Если последовательность закончилась или размер изменился — перемешиваем заново
        if (_matSeqIndex >= _matSequence.Count || _matSequence.Count != count)
        {
            // A rebuild happens when the shared list is used up or when its length differs from
            // this visitor's materials1.
            _matSequence.Clear();
            for (int i = 0; i < count; i++) _matSequence.Add(i);

            // Fisher–Yates
            for (int i = count - 1; i > 0; i--)
            {
                // Random.Range with int arguments excludes the upper bound, hence i + 1, so j can
                // equal i.
                int j = Random.Range(0, i + 1);
                int tmp = _matSequence[i];
                _matSequence[i] = _matSequence[j];
                _matSequence[j] = tmp;
            }

            // Анти-повтор через границу: если первый новый равен последнему выданному — свапнуть со вторым
            if (_matSequence.Count > 1 && _lastPicked >= 0 && _matSequence[0] == _lastPicked)
            {
                // With three materials, a last pick of 2 and a new shuffle of [2, 0, 1] become [0,
                // 2, 1], so index 2 is not handed out twice in a row across the reshuffle.
                _matSequence[0] = _matSequence[1];
                _matSequence[1] = _lastPicked;
            }

            _matSeqIndex = 0;
        }

        // Advances the shared cursor and remembers the index for the next rebuild's anti-repeat
        // check.
        _lastPicked = _matSequence[_matSeqIndex++];
        return _lastPicked;
    }

    void ApplyMaterial2()
    {
        if (_material2Applied) return;

        if (_pickedId < 0)
        {
            if (debugLogs) Debug.LogWarning("[NPC] Нет ID из материала 1.");
            return;
        }

        if (materials2 == null || materials2.Length == 0)
        {
            if (debugLogs) Debug.LogWarning("[NPC] Материал 2 пуст.");
            return;
        }

        // materials2 may be shorter than materials1; an out-of-range id simply keeps the first
        // material.
        if (_pickedId >= materials2.Length)
        {
            if (debugLogs) Debug.LogWarning($"[NPC] ID {_pickedId} вне диапазона материала 2.");
            return;
        }

        if (materials2[_pickedId] == null)
        {
            if (debugLogs) Debug.LogWarning($"[NPC] materials2[{_pickedId}] == null.");
            return;
        }

        if (targetRenderer == null)
        {
            if (debugLogs) Debug.LogWarning("[NPC] targetRenderer не найден.");
            return;
        }

        targetRenderer.material = materials2[_pickedId];
        _material2Applied = true;
        if (debugLogs) Debug.Log($"[NPC] Применён материал 2 (id={_pickedId}).");
    }

    void GoToIndex(int index)
    {
        Transform t = (index == 0) ? point1 : point2;
        if (t == null)
        {
            // Without a point the visitor stands still and never arrives, so neither the order nor
            // patience starts.
            _hasTarget = false;
            _arrived = false;
            return;
        }

        _targetPos = t.position;
        _hasTarget = true;
        _arrived = false;
    }

    void Update()
    {
        if (_hasTarget)
        {
            // MoveTowards never overshoots and steps at most moveSpeed * deltaTime per frame; 2
            // units/s at 50 fps is 0.04 per frame.
            transform.position = Vector3.MoveTowards(transform.position, _targetPos, moveSpeed * Time.deltaTime);

            // Squared distances avoid a square root; with arriveThreshold 0.02 the visitor snaps
            // once it is within 0.02 of the point.
            if ((transform.position - _targetPos).sqrMagnitude <= arriveThreshold * arriveThreshold)
            {
                transform.position = _targetPos;
                _hasTarget = false;
                _arrived = true;
                OnArrivedAtPoint(_index);
            }
        }

        // Movement runs even when the visitor is not busy, but the material timer only counts for
        // an active visitor.
        if (!_busy) return;

        // Как только пришёл к точке 2 (индекс 1) — таймер материала 2 останавливается и материал не меняется
        if (_arrived && _index == 1) return;

        // The timer starts at StartNPC, not on arrival. With delay 1, the second material appears
        // about one second after the visitor sets off, unless it has already stopped on point2.
        _material2Timer += Time.deltaTime;
        if (!_material2Applied && _material2Timer >= delay)
            ApplyMaterial2();
    }

    void OnArrivedAtPoint(int index)
    {
        // Only arriving at point1 (slot 0) opens an order and restarts patience; reaching point2
        // does neither.
        if (_order != null && index == 0)
            _order.BeginOrder(99);
        if (_patience != null && index == 0)
            _patience.Restart();
    }
}
