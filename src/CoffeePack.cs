using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

// ============================================================
//  СКРИПТ СЫПКИ ИНГРЕДИЕНТА (коффи-пачка и т.д.)
// ------------------------------------------------------------
//  • ЛКМ должна быть нажата ИМЕННО на пачке (проверяется в момент нажатия).
//  • Пока ЛКМ не отпущена и зажата E — пачка плавно поворачивается.
//  • Через effectDelay секунд после начала поворота включается эффект высыпания
//    и ингредиент сыпется в турку: litersPerSecond литров за секунду.
//  • Отпустил ЛКМ или E — всё останавливается.
//  • Эффект сыпки активен ТОЛЬКО когда под пачкой есть турка (луч вниз).
// ============================================================

[DisallowMultipleComponent]
public class CoffeePack : MonoBehaviour
{
    [Header("Турка")]
    [Tooltip("Объект, который наполняется. Если пусто — любая турка под рейкастом.")]
    public TurkaData turka;

    [Header("Эффект")]
    [Tooltip("Объект эффекта высыпания кофе. Включается только над туркой.")]
    public GameObject pourEffect;

    [Header("Рейкаст вниз")]
    [Tooltip("Объект (обычно ребёнок пачки), из которого идёт рейкаст вниз.")]
    public Transform raycastOrigin;
    [Tooltip("Как далеко искать турку рейкастом.")]
    public float raycastDistance = 3f;
    [Tooltip("Слои турки.")]
    public LayerMask turkaMask = ~0;

    [Header("Ввод")]
    [Tooltip("Камера для рейкаста «курсор над пачкой». Если пусто — берётся Camera.main (если он есть).")]
    public Camera cam;

    [Header("Что делает эта пачка")]
    [Tooltip("Что сыпется в турку (имя ингредиента, напр. coffee).")]
    public string ingredientName = "coffee";
    [Tooltip("Сколько литров добавляется в турку за секунду сыпки.")]
    public float litersPerSecond = 0.5f;

    [Header("Поворот и тайминг")]
    [Tooltip("На сколько градусов наклоняется пачка при сыпке (локальные градусы).")]
    public Vector3 pourRotation = new Vector3(60f, 0f, 0f);
    [Tooltip("Скорость поворота пачки, град/сек.")]
    public float rotateSpeed = 180f;
    [Tooltip("Через сколько секунд после поворота начинается сыпка.")]
    public float effectDelay = 1f;

    [Tooltip("Наклонять можно только если ЛКМ была нажата ИМЕННО на пачке (начать удержание на ней).")]
    public bool requirePointerOnPack = true;

    [Header("Отладка")]
    public bool debugLogs = true;

    Quaternion _baseRotation;
    Quaternion _pourTarget;
    bool _tilting;
    bool _pouring;
    bool _grabOnPack;
    bool _warnedFullTurka;
    Coroutine _pourRoutine;
    Camera _cam;

    /// <summary>Идёт ли сейчас сыпка содержимого из пачки.</summary>
    public bool IsPouring => _pouring;
    /// <summary>Повёрнута ли пачка.</summary>
    public bool IsTilted => _tilting;
    /// <summary>Нажата ли была ЛКМ именно на пачке (начали удержание на ней).</summary>
    public bool IsGrabOnPack => _grabOnPack;

    void Awake()
    {
        _baseRotation = transform.localRotation;
        // The tilt target is fixed from the starting local rotation, so changing pourRotation at
        // runtime has no effect.
        _pourTarget = _baseRotation * Quaternion.Euler(pourRotation);
        _cam = cam != null ? cam : Camera.main;
        if (pourEffect != null) pourEffect.SetActive(false);
    }

    void Update()
    {
        if (_cam == null) _cam = cam != null ? cam : Camera.main;

        // ЛКМ нажата в этом кадре — «захват пачки» засчитывается, только если курсор над ней.
        if (GetPointerDown())
        {
            // The grab is decided only on the press frame. Moving onto the pack while already
            // holding the button does not count.
            bool over = IsPointerOverPack();
            _grabOnPack = !requirePointerOnPack || over;
            if (debugLogs)
                Debug.Log($"[CoffeePack] ЛКМ нажата. Курсор над пачкой: {over}. Захват: {_grabOnPack}.");
        }
        // Runs after the press check, so a press and release in the same frame leave no grab.
        if (GetPointerUp()) _grabOnPack = false;

        // Наклон — только пока удерживаешь E и ЛКМ была нажата на пачке.
        // Отпустил — сразу выключаем сыпку.
        if (GetEKeyHeld() && _grabOnPack)
        {
            // Starts only on the transition, so the delay coroutine is not restarted every frame.
            if (!_tilting) StartPouring();
        }
        else if (_tilting || _pouring)
        {
            // Losing either E or the grab stops pouring at once, even while the delay is still
            // running.
            StopPouring();
        }

        Quaternion target = _tilting ? _pourTarget : _baseRotation;
        // Turns by at most rotateSpeed·dt degrees per frame. 60° at 180°/s takes about 0.33 s, and
        // effectDelay counts from the start of the tilt, not from full tilt.
        transform.localRotation = Quaternion.RotateTowards(
            transform.localRotation, target, rotateSpeed * Time.deltaTime);

        // Сыпка: работает ТОЛЬКО если есть турка под пачкой.
        if (_pouring && raycastOrigin != null)
        {
            TurkaData under = RaycastTurka();
            bool hasTurka = under != null;

            if (pourEffect != null && pourEffect.activeSelf != hasTurka)
                pourEffect.SetActive(hasTurka);

            if (!hasTurka) return;

            if (under.IsBrewed)
            {
                // Турка «сварена и пуста» — сбрасываем её, чтобы можно было насыпать заново.
                if (under.Liters <= 0f)
                {
                    under.ClearTurka();
                    if (debugLogs) Debug.Log("[CoffeePack] Турка была «сварена и пуста» — сброшена, можно сыпать.");
                }
                else
                {
                    // Warns once per blocked stretch. The flag resets as soon as a turka accepts
                    // the pour again.
                    if (!_warnedFullTurka)
                    {
                        _warnedFullTurka = true;
                        Debug.LogWarning("[CoffeePack] В турке уже готовый напиток — вылейте его, чтобы сыпать снова.");
                    }
                    return;
                }
            }
            _warnedFullTurka = false;

            under.AddIngredient(ingredientName);
            // For example, 0.5 L/s at 60 fps asks for about 0.0083 L per frame. The log reports
            // the amount the turka actually accepted.
            float added = under.AddLiters(litersPerSecond * Time.deltaTime);
            if (debugLogs && added > 0f)
                Debug.Log($"[CoffeePack] Насыпаю {ingredientName}: +{added:F3} л (итого {under.Liters:F2}).");
        }
    }

    void StartPouring()
    {
        _tilting = true;
        _pourRoutine = StartCoroutine(PourSequence());
    }

    IEnumerator PourSequence()
    {
        yield return new WaitForSeconds(effectDelay);
        // Stopping the coroutine in StopPouring means a tilt released during the delay never sets
        // this.
        _pouring = true;
        if (debugLogs) Debug.Log("[CoffeePack] Сыпка активна (эффект — только над туркой).");
    }

    void StopPouring()
    {
        _tilting = false;
        _pouring = false;
        if (pourEffect != null) pourEffect.SetActive(false);
        if (_pourRoutine != null) { StopCoroutine(_pourRoutine); _pourRoutine = null; }
        if (debugLogs) Debug.Log("[CoffeePack] Сыпка остановлена.");
    }

    /// <summary>Луч вниз из raycastOrigin. Возвращает турку под объектом или null.</summary>
    TurkaData RaycastTurka()
    {
        if (raycastOrigin == null) return null;

        Vector3 down = raycastOrigin.TransformDirection(Vector3.down);
        // RaycastAll returns hits in no guaranteed order, and the first qualifying hit in the
        // array is used.
        var hits = Physics.RaycastAll(new Ray(raycastOrigin.position, down), raycastDistance,
                                      turkaMask, QueryTriggerInteraction.Collide);
        for (int i = 0; i < hits.Length; i++)
        {
            Transform hitTransform = hits[i].collider.transform;
            // The pack's own colliders are skipped, so the ray can start inside the pack.
            if (hitTransform == transform || hitTransform.IsChildOf(transform)) continue;

            var t = hits[i].collider.GetComponentInParent<TurkaData>();
            if (t == null) continue;
            // With turka assigned, only that turka can be filled.
            if (turka != null && t != turka) continue;   // взяли другую турку — не считаем

            return t;
        }
        return null;
    }

    /// <summary>Курсор (мышь/палец) сейчас над пачкой (или её потомками).</summary>
    bool IsPointerOverPack()
    {
        if (_cam == null)
        {
            Debug.LogWarning("[CoffeePack] Камера не найдена! Назначьте cam в инспекторе "
                             + "либо поставьте тег MainCamera.");
            return false;
        }
        var ray = _cam.ScreenPointToRay(GetPointerPosition());
        // ~0 — все слои, чтобы луч не игнорировал слой, на котором лежит пачка.
        if (Physics.Raycast(ray, out var hit, 1000f, ~0, QueryTriggerInteraction.Collide))
        {
            var t = transform;
            return hit.transform == t || hit.transform.IsChildOf(t);
        }
        return false;
    }

    // ---------- ввод (Input System: клавиатура, мышь и сенсор) ----------

    static bool GetEKeyHeld()
    {
        var kb = Keyboard.current;
        return kb != null && kb.eKey.isPressed;
    }

    static bool GetPointerHeld()
    {
        var mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.isPressed) return true;
        var touch = Touchscreen.current;
        if (touch != null && touch.primaryTouch.press.isPressed) return true;
        return false;
    }

    static bool GetPointerDown()
    {
        var mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.wasPressedThisFrame) return true;
        var touch = Touchscreen.current;
        if (touch != null && touch.primaryTouch.press.wasPressedThisFrame) return true;
        return false;
    }

    static bool GetPointerUp()
    {
        var mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.wasReleasedThisFrame) return true;
        var touch = Touchscreen.current;
        if (touch != null && touch.primaryTouch.press.wasReleasedThisFrame) return true;
        return false;
    }

    static Vector2 GetPointerPosition()
    {
        var touch = Touchscreen.current;
        if (touch != null && touch.primaryTouch.press.isPressed)
            return touch.primaryTouch.position.ReadValue();
        var mouse = Mouse.current;
        if (mouse != null) return mouse.position.ReadValue();
        return Vector2.zero;
    }
}
