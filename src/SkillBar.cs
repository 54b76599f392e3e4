/*
 * Turns keys 1, 2 and 3 into a coffee portion from the turka, a milk portion from the carton, or
 * ice added to the glass. Coffee and milk pours are capped by the room left in the glass. Each
 * runs as a coroutine over pourDuration while _pouring ignores keys, then tells the tutorial a
 * recipe step was made.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

// Панель скилов (слева снизу):
//   1 — налить порцию сваренного кофе из турки в стакан,
//   2 — налить порцию молока из картонки,
//   3 — добавить лёд.
// Налив идёт через Glass.FillAnimated, по одному за раз; после налива —
// TutorialManager.NotifyRecipeMade.
public class SkillBar : MonoBehaviour
{
    [Header("Источники")]
    [Tooltip("Турка со сваренным кофе.")]
    public TurkaData turka;
    [Tooltip("Картонка молока.")]
    public MilkCartonData milk;

    [Header("Стакан")]
    [Tooltip("Стакан, в который наливают скилы.")]
    public Glass glass;

    [Header("Налив")]
    [Tooltip("Сколько литров наливает одно нажатие (порция = 0.1 л).")]
    public float portion = 0.1f;
    [Tooltip("Сколько секунд идёт налив одной порции.")]
    public float pourDuration = 0.3f;

    /// <summary>
    /// Blocks all three keys, ice included, until the current pour finishes.
    /// </summary>
    private bool _pouring;

    void Update()
    {
        var kb = Keyboard.current;
        if (kb == null || glass == null || _pouring)
            return;

        // Only one key acts per frame. Key 1 wins over 2, and 2 over 3.
        if (kb.digit1Key.wasPressedThisFrame)
        {
            if (turka == null || !turka.IsBrewed)
            {
                Debug.LogWarning("[SkillBar] В турке нет сваренного кофе.");
                return;
            }
            string drink = turka.Ingredient;
            Pour(turka.TakeOutLiters(Room()), drink);
        }
        else if (kb.digit2Key.wasPressedThisFrame && milk != null)
        {
            Pour(milk.TakeOutLiters(Room()), milk.Ingredient);
        }
        else if (kb.digit3Key.wasPressedThisFrame)
        {
            glass.AddIce();
        }
    }

    // Порция, но не больше, чем осталось места в стакане.
    float Room()
    {
        // For example, with capacity 0.3 and 0.25 l already in: min(0.1, 0.05) = 0.05. A full
        // glass gives zero or less, the source then returns 0, and Pour only warns.
        return Mathf.Min(portion, glass.capacity - glass.Liters);
    }

    void Pour(float liters, string ingredient)
    {
        if (liters <= 0f)
        {
            Debug.LogWarning("[SkillBar] Нечего наливать или стакан полон.");
            return;
        }
        StartCoroutine(PourRoutine(liters, ingredient));
    }

    IEnumerator PourRoutine(float liters, string ingredient)
    {
        _pouring = true;
        // Yielding the enumerator from FillAnimated waits until it ends, so the tutorial is told
        // only after the liquid is in.
        yield return glass.FillAnimated(liters, ingredient, pourDuration);
        _pouring = false;

        var tutorial = FindFirstObjectByType<TutorialManager>();
        if (tutorial != null)
            tutorial.NotifyRecipeMade();
    }
}
