/*
 * A stove toggled by left clicks. While on, each frame it looks for a filled, unbrewed turka
 * inside the brewSpot trigger, counts startDelay, then brewTime, then calls Brew on that turka and
 * switches itself off. IsOn, IsBrewing, TimerRemaining and CurrentTurka are read-only state for
 * other scripts. SetOn resets all of them, and a change in which turka is found restarts the
 * count.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// ============================================================
//  ПЛИТА
// ------------------------------------------------------------
//  • ЛКМ по плите — включить / выключить.
//  • Включённая плита ищет в brewSpot наполненную несваренную турку,
//    отсчитывает startDelay («время до старта»), затем варит brewTime
//    («время до готовности»), вызывает Brew() у турки и выключается.
//  • Турку убрали — снова ждём турку, отсчёт сначала.
// ============================================================
public class Stove : MonoBehaviour
{
    [Header("Место для турки")]
    [Tooltip("Коллайдер на плите, в котором должна стоять турка.")]
    public Collider brewSpot;
    [Tooltip("Слои турки.")]
    public LayerMask turkaMask = ~0;

    [Header("Тайминг")]
    [Tooltip("Сколько секунд от турки на включённой плите до начала варки.")]
    public float startDelay = 3f;
    [Tooltip("Сколько секунд варится кофе.")]
    public float brewTime = 5f;

    [Header("Ввод")]
    [Tooltip("Камера для клика по плите. Если пусто — Camera.main.")]
    public Camera cam;

    public bool IsOn { get; private set; }
    public bool IsBrewing { get; private set; }
    /// <summary>
    /// True while the stove is on but still in the start delay or with no turka, not yet brewing.
    /// </summary>
    public bool IsWaitingForTurka => IsOn && !IsBrewing;
    public float TimerRemaining { get; private set; }
    public TurkaData CurrentTurka { get; private set; }

    void Update()
    {
        if (ClickedOnStove())
            SetOn(!IsOn);
        if (!IsOn)
            return;

        TurkaData found = FindTurka();
        // A turka being removed, replaced, or found for the first time puts the count back to
        // startDelay and cancels brewing.
        if (found != CurrentTurka)
        {
            CurrentTurka = found;
            IsBrewing = false;
            TimerRemaining = startDelay;
        }
        if (CurrentTurka == null)
            return;

        // Example with startDelay 3 and brewTime 5: about 3 s after the turka is found, brewing
        // starts and the timer is set to 5. About 5 s later, Brew runs, roughly 8 s in all.
        TimerRemaining -= Time.deltaTime;
        if (TimerRemaining > 0f)
            return;

        if (!IsBrewing)
        {
            IsBrewing = true;
            TimerRemaining = brewTime;
            Debug.Log("[Stove] Варка началась.");
            return;
        }

        CurrentTurka.Brew();
        Debug.Log("[Stove] Готово: " + CurrentTurka.Ingredient + ".");
        // The stove switches itself off after one brew. A new batch needs another click.
        SetOn(false);
    }

    void SetOn(bool on)
    {
        IsOn = on;
        IsBrewing = false;
        CurrentTurka = null;
        // Turning on primes the timer with startDelay. Turning off zeroes it.
        TimerRemaining = on ? startDelay : 0f;
        Debug.Log(on ? "[Stove] Плита включена." : "[Stove] Плита выключена.");
    }

    /// <summary>Наполненная несваренная турка в brewSpot (или null).</summary>
    TurkaData FindTurka()
    {
        if (brewSpot == null)
            return null;
        // Triggers are included so the spot's volume is searched by its own rotated box. Each hit
        // is looked up through its parents to find a TurkaData.
        var hits = Physics.OverlapBox(brewSpot.bounds.center, brewSpot.bounds.extents,
            brewSpot.transform.rotation, turkaMask, QueryTriggerInteraction.Collide);
        foreach (var h in hits)
        {
            var td = h.GetComponentInParent<TurkaData>();
            // An empty or already brewed turka is passed over, so a finished batch is not brewed
            // again.
            if (td != null && !td.IsEmpty && !td.IsBrewed)
                return td;
        }
        return null;
    }

    bool ClickedOnStove()
    {
        var mouse = Mouse.current;
        if (mouse == null || !mouse.leftButton.wasPressedThisFrame)
            return false;
        if (cam == null)
            cam = Camera.main;
        if (cam == null)
            return false;
        // Триггеры (сам brewSpot) не перехватывают клик.
        if (!Physics.Raycast(cam.ScreenPointToRay(mouse.position.ReadValue()), out RaycastHit hit, 100f, ~0, QueryTriggerInteraction.Ignore))
            return false;
        // A click on the stove or any child of it toggles the stove.
        return hit.transform == transform || hit.transform.IsChildOf(transform);
    }
}
