/*
 * Each frame this builds a multi-line status report on the stove, coffee pack, turka, pointer and
 * glass, and shows it in two ways on separate timers. It writes the report to the assigned text,
 * paced by updateInterval, and logs it to the Unity console, paced by consoleLogInterval. The text
 * is written only while MouseFollower3D.IsDriven reports it free, and a warning is logged once
 * otherwise. BuildInfo assembles the report in one reused StringBuilder from the small state
 * helpers. The hover and over-glass checks raycast from cam through the pointer position, which
 * prefers a pressed touch over the mouse.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

// Debug overlay: shows the current state of the turka, the stove and under
// the mouse. Press Play and simply look at the screen.
//
// Setup: create a TextMeshPro object (or TextMeshProUGUI if you prefer UI),
// parent it under a screen-space UI canvas or run it in world space - either
// works. Then drag in the Stove and TurkaData references (the camera
// falls back to Camera.main).
public class DebugTurkaInfo : MonoBehaviour
{
    /// <summary>
    /// Written only when OwnsText agrees, so it should be a text of its own and not the shared
    /// hover panel.
    /// </summary>
    [Header("Текст")]
    [Tooltip("Назначьте TextMeshPro (в мире) или TextMeshProUGUI (UI).")]
    public TMP_Text text;

    /// <summary>
    /// Any of these may stay unassigned: the report prints a "not assigned" line for it instead of
    /// throwing.
    /// </summary>
    [Header("Что показываем")]
    public TurkaData turka;
    public Stove stove;
    public CoffeePack pack;
    public Glass glass;

    [Header("Камера (для «мышь над ...» и ЛКМ)")]
    [Tooltip("Если пусто — берётся Camera.main.")]
    public Camera cam;

    [Header("Обновление")]
    [Tooltip("Как часто обновлять TMP-текст, сек (0 = каждый кадр).")]
    public float updateInterval;

    [Header("Консоль")]
    [Tooltip("Дублировать всю инфо в консоль Unity раз в N секунд (0 = выключено).")]
    public float consoleLogInterval = 2f;

    /// <summary>
    /// Starts at zero, so the text is filled on the very first frame.
    /// </summary>
    private float _timer;
    /// <summary>
    /// Starts at zero, so the first console dump happens on the first frame while logging is
    /// enabled.
    /// </summary>
    private float _consoleTimer;
    private readonly StringBuilder _sb = new StringBuilder();
    /// <summary>
    /// Keeps the shared-text warning to one per component instance instead of one per frame.
    /// </summary>
    private bool _warnedAboutSharedText;

    private void Update()
    {
        // Retried every frame, so a main camera that appears later is picked up; the helpers cope
        // with it still being null.
        if (cam == null)
            cam = Camera.main;

        // If the text is already driven by MouseFollower3D, leave it alone -
        // otherwise both writers fight over it.
        if (text != null && OwnsText(text))
        {
            _timer -= Time.deltaTime;
            if (updateInterval <= 0f || _timer <= 0f)
            {
                _timer = updateInterval;
                text.text = BuildInfo();
            }
        }

        // Console output is independent of text ownership, so logging still works when the text is
        // handed to MouseFollower3D; a frame that fires both builds the report twice.
        if (consoleLogInterval > 0f)
        {
            _consoleTimer -= Time.deltaTime;
            if (_consoleTimer <= 0f)
            {
                _consoleTimer = consoleLogInterval;
                Debug.Log("[DEBUG-INFO] раз в " + consoleLogInterval + "с\n" + BuildInfo());
            }
        }
    }

    // The floating hover panel is a shared resource: one TMP_Text that moves
    // under the cursor. If MouseFollower3D (or anything else) is already
    // driving it, writing over it just makes the panel flicker between the
    // two writers - so warn and leave it to whoever owns it, instead of racing.
    private bool OwnsText(TMP_Text target)
    {
        if (!MouseFollower3D.IsDriven(target))
            return true;

        if (!_warnedAboutSharedText)
        {
            _warnedAboutSharedText = true;
            Debug.LogWarning(
                $"[DebugTurkaInfo] Текст '{target.name}' ведёт MouseFollower3D, поэтому дебаг-инфо в него не выводится. Назначь дебагу отдельный текст.",
                this);
        }

        return false;
    }

    private string BuildInfo()
    {
        // Clearing the length reuses the buffer's capacity instead of allocating a new builder per
        // report.
        _sb.Length = 0;
        _sb.AppendLine("=== DEBUG TURKA ===");
        _sb.AppendLine("Плита: " + StoveState());
        _sb.AppendLine("Пачка: " + PackState());

        if (turka != null)
        {
            string ing = string.IsNullOrEmpty(turka.Ingredient) ? "(пусто)" : turka.Ingredient;
            // The interpolation uses the current culture, so the decimal separator of the liters
            // can differ from the invariant one used for the glass.
            _sb.AppendLine(
                $"Турка: ингредиент={ing}, сварено={(turka.IsBrewed ? "ДА" : "нет")}, литры={turka.Liters:F2}/{turka.maxLiters:F1}, чашек={turka.CupsAvailable}, пустая={(turka.IsEmpty ? "да" : "нет")}");
        }
        else
        {
            _sb.AppendLine("Турка: НЕ НАЗНАЧЕНА!");
        }

        _sb.AppendLine("--- МЫШЬ ---");
        _sb.AppendLine("Навожусь на: " + HoveredObjectName());
        _sb.AppendLine("ЛКМ нажата: " + (GetPointerHeld() ? "ДА" : "нет"));
        _sb.AppendLine("Захват ЛКМ на пачке (CoffeePack): " + (pack != null ? (pack.IsGrabOnPack ? "ДА" : "нет") : "пачка не назначена"));

        _sb.AppendLine("=== СТАКАН ===");

        if (glass != null)
        {
            // Computed once so the "cursor over" and "held" lines agree within one report.
            bool overGlass = PointerOverGlass();
            _sb.AppendLine("Курсор над стаканом: " + (overGlass ? "ДА" : "нет"));
            // This is only a same-frame check that the button is down while the cursor is over the
            // glass; nothing tracks a drag that started elsewhere.
            _sb.AppendLine("Держу (ЛКМ зажата на нём): " + ((overGlass && GetPointerHeld()) ? "ДА" : "нет"));
            _sb.AppendLine("Налито: " + (string.IsNullOrEmpty(glass.Ingredient) ? "(пусто)" : glass.Ingredient));
            // P0 scales the fraction by 100, e.g. 0.25 of 0.5 l gives 0.5, printed as "50 %".
            _sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Литры: {0:F2}/{1:F1} ({2:P0})", glass.Liters, glass.capacity, glass.FillFraction));
            _sb.AppendLine("Состав:\n" + glass.BuildContentsSummary());
            _sb.AppendLine("Лёд: " + (glass.HasIce ? "ДА" : "нет") + ", кофе: " + (glass.HasCoffee ? "ДА" : "нет"));
        }
        else
        {
            _sb.AppendLine("Стакан: НЕ НАЗНАЧЕН!");
        }

        return _sb.ToString();
    }

    private string StoveState()
    {
        if (stove == null)
            return "не назначена";

        // Brewing is tested first, so if both flags were set the brewing countdown wins.
        if (stove.IsBrewing)
            return "ВАРКА... " + stove.TimerRemaining.ToString("F1") + "с";

        if (stove.IsWaitingForTurka)
            return "ЖДУ ТУРКУ... " + stove.TimerRemaining.ToString("F1") + "с";

        return "выключена";
    }

    private string PackState()
    {
        if (pack == null)
            return "не назначена";

        // Pouring is tested before tilted, so a tilted pack that is pouring reports only pouring.
        if (pack.IsPouring)
            return "сыпет (эффект активен)";

        if (pack.IsTilted)
            return "наклонена (ещё не сыпет)";

        return "в покое";
    }

    private string HoveredObjectName()
    {
        if (cam == null)
            return "(нет камеры)";

        // Unlike PointerOverGlass this ray also hits triggers, so the hovered name may be a
        // trigger volume while the over-glass line says no.
        if (!Physics.Raycast(cam.ScreenPointToRay(GetPointerPosition()), out RaycastHit hit, 1000f, ~0, QueryTriggerInteraction.Collide))
            return "(ничего / небо)";

        return hit.transform.name + " [" + FullPath(hit.transform) + "]";
    }

    /// <summary>
    /// Walks up the parents and prepends each name, e.g. "Cup" under "Tray" under "Counter" gives
    /// "Counter/Tray/Cup".
    /// </summary>
    private static string FullPath(Transform t)
    {
        if (t == null)
            return "";

        Transform current = t;
        string path = current.name;
        while (current.parent != null)
        {
            current = current.parent;
            path = current.name + "/" + path;
        }
        return path;
    }

    private bool PointerOverGlass()
    {
        if (cam == null || glass == null)
            return false;

        if (!Physics.Raycast(cam.ScreenPointToRay(GetPointerPosition()), out RaycastHit hit, 1000f, ~0, QueryTriggerInteraction.Ignore))
            return false;

        // A hit on any child collider of the glass counts as over it.
        return hit.transform == glass.transform || hit.transform.IsChildOf(glass.transform);
    }

    /// <summary>
    /// A mouse left button or a pressed primary touch both count as held.
    /// </summary>
    private static bool GetPointerHeld()
    {
        var mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.isPressed)
            return true;

        var touch = Touchscreen.current;
        if (touch != null && touch.primaryTouch.press.isPressed)
            return true;

        return false;
    }

    /// <summary>
    /// A touch wins only while pressed; otherwise the mouse position is used, and with neither
    /// device the ray goes through the bottom-left screen corner.
    /// </summary>
    private static Vector2 GetPointerPosition()
    {
        var touch = Touchscreen.current;
        if (touch != null && touch.primaryTouch.press.isPressed)
            return touch.primaryTouch.position.ReadValue();

        var mouse = Mouse.current;
        if (mouse != null)
            return mouse.position.ReadValue();

        return Vector2.zero;
    }
}
