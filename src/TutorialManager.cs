/*
 * Drives a linear coffee tutorial in which each step shows a prompt, highlights its objects and
 * waits for a condition. Update polls the current step's condition against the CoffeePack,
 * TurkaData and Stove components. The recipe and serving steps advance only through outside calls
 * to NotifyRecipeMade and NotifyCoffeeServed. Every transition goes through SetStep, which first
 * undoes all highlights and then applies the new step's text, highlights and panels. Highlighting
 * either swaps renderer materials and keeps backups, or enables an outline component found by type
 * name.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// None is the value until Start calls SetStep, and Done has no tick, so it is the final state.
    /// </summary>
    public enum Step
    {
        None,
        GrabCoffeePack,
        HoldEOverTurka,
        PutTurkaOnStove,
        TurnOnStove,
        WaitBrewing,
        MakeRecipe,
        ServeCoffee,
        Done
    }

    /// <summary>
    /// Written only by SetStep, so it changes together with the prompt and highlights.
    /// </summary>
    public Step CurrentStep { get; private set; }

    [Header("UI")]
    [Tooltip("Текст подсказки сверху экрана.")]
    public TextMeshProUGUI tutorialText;

    [Tooltip("Планшет с рецептами (справа). Включается на этапе MakeRecipe.")]
    public GameObject recipesTablet;
    [Tooltip("Панель скилов (слева снизу). Включается на этапе MakeRecipe.")]
    public GameObject skillsPanel;

    [Header("Объекты (для подсветки)")]
    [Tooltip("Пачка кофе (CoffeePack).")]
    public GameObject coffeePack;
    [Tooltip("Турка (объект с TurkaData).")]
    public GameObject turka;
    [Tooltip("Плита (объект со Stove). Подсвечивается только сам объект, без детей.")]
    public GameObject stove;
    [Tooltip("Зона выдачи готового кофе.")]
    public GameObject serveZone;

    [Header("Скрипты (компоненты предметов)")]
    public CoffeePack coffeePackScript;
    public TurkaData turkaData;
    public Stove stoveScript;

    [Header("Подсветка")]
    [Tooltip("Подсвечивать дочерние Renderer'ы (для пачки, турки, зоны выдачи). Плита ВСЕГДА подсвечивается без детей.")]
    public bool highlightChildren = true;
    [Tooltip("Материал подсветки. Если задан — подменяет материал на Renderer'ах.")]
    public Material highlightMaterial;
    [Tooltip("Имя типа компонента подсветки (Outline и т.п.). Только если highlightMaterial пуст.")]
    public string highlightComponentName = "";
    [Tooltip("Камера для рейкастов. Если пусто — Camera.main.")]
    public Camera cam;

    [Header("Настройки")]
    [Tooltip("Сколько держать ЛКМ на пачке, чтобы этап засчитался (fallback).")]
    public float holdTime = 1.5f;
    [Tooltip("Логировать этапы в консоль.")]
    public bool debugLogs = true;

    class HighlightBackup
    {
        public Renderer renderer;
        public Material[] originalMaterials;
    }
    /// <summary>
    /// Maps each highlighted object to the renderers whose materials were swapped and their
    /// original arrays, so ClearHighlights can restore them.
    /// </summary>
    readonly Dictionary<GameObject, List<HighlightBackup>> _activeHighlights
        = new Dictionary<GameObject, List<HighlightBackup>>();

    /// <summary>
    /// Seconds the pointer has been held over the pack in the fallback path; reset whenever the
    /// hold breaks.
    /// </summary>
    float _holdTimer;

    /// <summary>
    /// Tried in order by FindHighlight after the explicit name; a name that does not resolve to a
    /// loaded type is skipped.
    /// </summary>
    static readonly string[] KnownHighlightTypes = new string[]
    {
        "Outline", "QuickOutline.Outline", "OutlineEffect", "HighlightEffect", "HighlightingSystem.Highlighter"
    };

    /// <summary>
    /// These start hidden and are shown by SetStep at MakeRecipe and ServeCoffee.
    /// </summary>
    void Awake()
    {
        if (cam == null) cam = Camera.main;
        if (recipesTablet) recipesTablet.SetActive(false);
        if (skillsPanel) skillsPanel.SetActive(false);
        if (serveZone) serveZone.SetActive(false);
    }

    void Start()
    {
        SetStep(Step.GrabCoffeePack);
    }

    void Update()
    {
        if (cam == null) cam = Camera.main;

        switch (CurrentStep)
        {
            case Step.GrabCoffeePack:       TickGrabCoffeePack();       break;
            case Step.HoldEOverTurka:        TickHoldE();                break;
            case Step.PutTurkaOnStove:       TickPutTurkaOnStove();      break;
            case Step.TurnOnStove:           TickTurnOnStove();          break;
            case Step.WaitBrewing:           TickWaitBrewing();          break;
            // No polling here: these steps advance only when outside code calls NotifyRecipeMade
            // or NotifyCoffeeServed.
            case Step.MakeRecipe:            break;
            case Step.ServeCoffee:           break;
        }
    }

    // ---------- тики ----------

    void TickGrabCoffeePack()
    {
        // With the CoffeePack assigned, the step completes once it reports pouring. In CoffeePack
        // that requires E held, a press that began on the pack, and effectDelay seconds elapsed,
        // so the hold timer is never used.
        if (coffeePackScript != null)
        {
            if (coffeePackScript.IsPouring)
            {
                _holdTimer = 0f;
                SetStep(Step.HoldEOverTurka);
            }
            return;
        }

        // Fallback hold check where the pointer must stay pressed over the pack, e.g. holdTime 1.5
        // at 60 fps needs about 90 consecutive frames, and any frame off the pack resets the
        // count.
        if (GetPointerHeld() && IsPointerOver(coffeePack))
        {
            _holdTimer += Time.deltaTime;
            if (_holdTimer >= holdTime) { _holdTimer = 0f; SetStep(Step.HoldEOverTurka); }
        }
        else _holdTimer = 0f;
    }

    void TickHoldE()
    {
        if (turkaData == null) return;
        // Any amount above 0.001 litres passes, so a single pouring frame that adds more than that
        // is enough.
        if (turkaData.Liters > 0.001f) SetStep(Step.PutTurkaOnStove);
    }

    void TickPutTurkaOnStove()
    {
        if (stoveScript == null) return;

        // Accepted when the stove holds some turka and reports waiting or brewing; it does not
        // check that this is the tutorial's turka.
        if (stoveScript.CurrentTurka != null && (stoveScript.IsWaitingForTurka || stoveScript.IsBrewing))
        {
            SetStep(Step.TurnOnStove);
            return;
        }

        if (stoveScript.brewSpot != null && turkaData != null)
        {
            // Otherwise the brew spot is probed directly with a box at its bounds' centre and
            // half-size, on the stove's turka layers, triggers included.
            var hits = Physics.OverlapBox(
                stoveScript.brewSpot.bounds.center,
                stoveScript.brewSpot.bounds.extents,
                stoveScript.brewSpot.transform.rotation,
                stoveScript.turkaMask,
                QueryTriggerInteraction.Collide);
            foreach (var h in hits)
            {
                var td = h.GetComponentInParent<TurkaData>();
                // Only the assigned turkaData counts; colliders of any other turka in the box are
                // ignored.
                if (td != null && td == turkaData) { SetStep(Step.TurnOnStove); return; }
            }
        }
    }

    void TickTurnOnStove()
    {
        if (stoveScript == null) return;
        if (stoveScript.IsOn) SetStep(Step.WaitBrewing);
    }

    void TickWaitBrewing()
    {
        if (turkaData == null) return;
        if (turkaData.IsBrewed) SetStep(Step.MakeRecipe);
    }

    // ---------- внешние нотификаторы ----------

    public void NotifyRecipeMade()
    {
        // Calls made during any other step are ignored, so an early or repeated notification
        // cannot skip ahead.
        if (CurrentStep != Step.MakeRecipe) return;
        SetStep(Step.ServeCoffee);
    }

    public void NotifyCoffeeServed()
    {
        if (CurrentStep != Step.ServeCoffee) return;
        SetStep(Step.Done);
    }

    public void NotifyTurkaOnStove() { }
    public void NotifyStoveTurnedOn() { }

    // ---------- шаги ----------

    void SetStep(Step step)
    {
        CurrentStep = step;
        // Highlights from the previous step are removed before new ones are applied, so only the
        // current step's objects stay marked.
        ClearHighlights();
        if (debugLogs) Debug.Log($"[Tutorial] Этап: {step}");

        switch (step)
        {
            case Step.GrabCoffeePack:
                SetText("Наполните турку кофе.\nЗажмите ЛКМ на пачке кофе.");
                Highlight(coffeePack);
                break;

            case Step.HoldEOverTurka:
                SetText("Зажмите E над туркой.");
                Highlight(turka);
                break;

            case Step.PutTurkaOnStove:
                SetText("Поставьте турку на плиту.");
                Highlight(turka);
                // The stove gets false so only its own renderers change, whatever
                // highlightChildren says.
                Highlight(stove, false);
                break;

            case Step.TurnOnStove:
                SetText("Включите плиту.");
                Highlight(stove, false);
                break;

            case Step.WaitBrewing:
                SetText("Варим кофе... Ждите.");
                break;

            case Step.MakeRecipe:
                SetText("Справа — планшет с рецептами.\nСделайте кофе по рецепту, используя скилы слева снизу.");
                if (recipesTablet) recipesTablet.SetActive(true);
                if (skillsPanel) skillsPanel.SetActive(true);
                break;

            case Step.ServeCoffee:
                SetText("Отдайте кофе — нажмите ЛКМ по выделенной области.");
                // The zone is activated before highlighting. With highlightChildren, its inactive
                // children are included as well, since GetComponentsInChildren is called with
                // true.
                if (serveZone) serveZone.SetActive(true);
                Highlight(serveZone);
                break;

            case Step.Done:
                SetText("Обучение завершено! Удачи!");
                break;
        }
    }

    // ---------- текст и подсветка ----------

    void SetText(string s)
    {
        if (tutorialText != null) tutorialText.text = s;
    }

    /// <summary>
    /// A null includeChildren falls back to highlightChildren. The material swap is used whenever
    /// highlightMaterial is set; only without it is an outline component searched for and enabled.
    /// </summary>
    void Highlight(GameObject obj, bool? includeChildren = null)
    {
        if (obj == null) return;

        if (highlightMaterial != null)
            ApplyMaterialHighlight(obj, includeChildren ?? highlightChildren);
        else
        {
            var c = FindHighlight(obj);
            if (c != null) EnableHighlightComponent(c, true);
            else if (debugLogs) Debug.LogWarning($"[Tutorial] У '{obj.name}' нет ни highlightMaterial в инспекторе, ни компонента Outline. Подсветка не сработает.");
        }
    }

    void ApplyMaterialHighlight(GameObject obj, bool includeChildren)
    {
        // An object already highlighted is skipped, so a second call cannot record the highlight
        // material as its original.
        if (_activeHighlights.ContainsKey(obj)) return;

        var list = new List<HighlightBackup>();
        var rs = includeChildren
            ? obj.GetComponentsInChildren<Renderer>(true)
            : obj.GetComponents<Renderer>();
        foreach (var r in rs)
        {
            if (r == null) continue;
            // A renderer already swapped under another object is skipped for the same reason:
            // backing it up again would store highlight materials, and ClearHighlights would
            // restore those.
            if (IsRendererHighlighted(r)) continue;
            var orig = r.sharedMaterials;
            var mats = new Material[orig.Length];
            // Every slot gets the highlight material, e.g. a renderer with 3 slots gets an array
            // of 3 copies.
            for (int i = 0; i < mats.Length; i++) mats[i] = highlightMaterial;
            list.Add(new HighlightBackup { renderer = r, originalMaterials = orig });
            r.sharedMaterials = mats;
        }
        _activeHighlights[obj] = list;
    }

    bool IsRendererHighlighted(Renderer r)
    {
        foreach (var kv in _activeHighlights)
        {
            var list = kv.Value;
            for (int i = 0; i < list.Count; i++)
                if (list[i].renderer == r) return true;
        }
        return false;
    }

    /// <summary>
    /// Renderers destroyed since highlighting are skipped by the null check. Outline components are
    /// then switched off on all four tutorial objects regardless, because their on state is never
    /// recorded.
    /// </summary>
    void ClearHighlights()
    {
        foreach (var kv in _activeHighlights)
        {
            var list = kv.Value;
            for (int i = 0; i < list.Count; i++)
                if (list[i].renderer != null)
                    list[i].renderer.sharedMaterials = list[i].originalMaterials;
        }
        _activeHighlights.Clear();

        ToggleOutline(coffeePack, false);
        ToggleOutline(turka, false);
        ToggleOutline(stove, false);
        ToggleOutline(serveZone, false);
    }

    Component FindHighlight(GameObject obj)
    {
        if (obj == null) return null;
        if (!string.IsNullOrEmpty(highlightComponentName))
        {
            // Tries the name qualified with Assembly-CSharp first, then the bare name, which
            // Type.GetType resolves only in the calling assembly or mscorlib.
            var t = System.Type.GetType(highlightComponentName + ", Assembly-CSharp")
                    ?? System.Type.GetType(highlightComponentName);
            if (t != null)
            {
                var byName = obj.GetComponent(t);
                if (byName != null) return byName;
            }
        }
        for (int i = 0; i < KnownHighlightTypes.Length; i++)
        {
            var typeName = KnownHighlightTypes[i];
            var t = System.Type.GetType(typeName + ", Assembly-CSharp")
                    ?? System.Type.GetType(typeName);
            if (t == null) continue;
            var c = obj.GetComponent(t);
            if (c != null) return c;
        }
        return null;
    }

    void ToggleOutline(GameObject obj, bool on)
    {
        if (obj == null) return;
        var c = FindHighlight(obj);
        if (c != null) EnableHighlightComponent(c, on);
    }

    void EnableHighlightComponent(Component c, bool on)
    {
        if (c == null) return;
        // Behaviours are toggled directly. Other components are tried through a public writable
        // enabled property, then a public enabled field, and are left unchanged if neither exists.
        if (c is Behaviour bh) { bh.enabled = on; return; }

        var t = c.GetType();
        var prop = t.GetProperty("enabled");
        if (prop != null && prop.CanWrite) { prop.SetValue(c, on); return; }
        var field = t.GetField("enabled");
        if (field != null) { field.SetValue(c, on); return; }
    }

    // ---------- рейкаст и ввод ----------

    bool IsPointerOver(GameObject obj)
    {
        if (obj == null || cam == null) return false;
        var ray = cam.ScreenPointToRay(GetPointerPosition());
        // Only the nearest hit on any layer within 1000 units counts, triggers included, so
        // another collider in front of the object hides it.
        if (Physics.Raycast(ray, out var hit, 1000f, ~0, QueryTriggerInteraction.Collide))
        {
            var t = obj.transform;
            return hit.transform == t || hit.transform.IsChildOf(t);
        }
        return false;
    }

    static bool GetPointerHeld()
    {
        var mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.isPressed) return true;
        var touch = Touchscreen.current;
        if (touch != null && touch.primaryTouch.press.isPressed) return true;
        return false;
    }

    static Vector2 GetPointerPosition()
    {
        // An active touch takes priority over the mouse; with neither device, the screen origin is
        // returned.
        var touch = Touchscreen.current;
        if (touch != null && touch.primaryTouch.press.isPressed)
            return touch.primaryTouch.position.ReadValue();
        var mouse = Mouse.current;
        if (mouse != null) return mouse.position.ReadValue();
        return Vector2.zero;
    }
}
