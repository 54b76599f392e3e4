using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

// Glass on a tray. Accumulates liters of poured ingredients (Fill /
// FillAnimated). Right-click with mouse dumps everything out.
public class Glass : MonoBehaviour
{
    [Header("Взаимодействие")]
    [Tooltip("Камера для ПКМ-выливания. Если пусто — Camera.main, затем первая найденная.")]
    public Camera cam;
    [Tooltip("Ёмкость стакана в литрах. 1 чашка = 0.5 л (TurkaData.CupLiters).")]
    public float capacity = 0.5f;
    [Tooltip("Подсказка внизу плашки ObjectInfo. Пусто — без подсказки.")]
    public string pourHint = "ПКМ — вылить содержимое";

    private float _liters;
    private string _ingredient = "";
    private bool _hasIce;
    private readonly List<IngredientEntry> _contents = new List<IngredientEntry>();

    // Public properties
    public float Liters => _liters;
    public string Ingredient => _ingredient;
    public bool HasIce => _hasIce;
    /// <summary>
    /// Capacity is floored at 0.001 so a zero or negative capacity in the Inspector does not divide
    /// by zero.
    /// </summary>
    public float FillFraction => _liters / Mathf.Max(capacity, 0.001f);

    // Объём кофе / молока по отдельности (по названиям из состава).
    public float CoffeeLiters => SumLiters(coffee: true);
    public float MilkLiters => SumLiters(coffee: false);

    // Есть ли в стакане кофе — по названию налитого ингредиента.
    public bool HasCoffee
    {
        get
        {
            // An emptied glass can keep a name only if it was not cleared; the liters check keeps
            // HasCoffee false at 0 liters.
            if (_liters <= 0f || string.IsNullOrEmpty(_ingredient))
                return false;
            return IngredientIsCoffee(_ingredient);
        }
    }

    // "кофе" и "молоко" — смысловые категории для стакана, определяются по
    // названию ингредиента (по-русски или по-английски), без учёта регистра.
    public static bool IngredientIsCoffee(string name)
    {
        if (string.IsNullOrEmpty(name))
            return false;
        // A substring match, so any name containing the word counts, for example "Кофе с молоком"
        // is both coffee and milk.
        return name.IndexOf("кофе", StringComparison.OrdinalIgnoreCase) >= 0
            || name.IndexOf("coffee", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public static bool IngredientIsMilk(string name)
    {
        if (string.IsNullOrEmpty(name))
            return false;
        return name.IndexOf("молок", StringComparison.OrdinalIgnoreCase) >= 0
            || name.IndexOf("milk", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private float SumLiters(bool coffee)
    {
        if (_contents == null || _contents.Count == 0)
            return 0f;
        float total = 0f;
        for (int i = 0; i < _contents.Count; i++)
        {
            var e = _contents[i];
            if (e == null)
                continue;
            // An entry that matches both categories is counted in CoffeeLiters and in MilkLiters,
            // so their sum can exceed Liters.
            bool isCoffee = IngredientIsCoffee(e.name);
            bool isMilk = IngredientIsMilk(e.name);
            if (coffee ? isCoffee : isMilk)
                total += e.liters;
        }
        return total;
    }

    // Список того, что в стакане, по названиям — вместе с объёмом каждого.
    // Одна только _ingredient не различает, например, двойное молоко и
    // двойной кофе.
    public IReadOnlyList<IngredientEntry> Contents => _contents;

    // Точка края стакана — немного выше его центра.
    public Vector3 RimWorld => transform.position + transform.up * 0.1f;

    // Подробная сводка для плашки: одна строка на ингредиент с его объёмом
    // (в порядке добавления), плюс лёд. Пустой стакан — "(пусто)".
    public string BuildContentsSummary()
    {
        if (_contents.Count == 0)
            return "(пусто)";

        var sb = new StringBuilder();
        for (int i = 0; i < _contents.Count; i++)
            sb.AppendLine(string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "{0} {1:F1}л", _contents[i].name, _contents[i].liters));
        if (_hasIce)
            sb.AppendLine("лёд");
        // Drops the final character of the last AppendLine; on platforms where the line end is
        // "\r\n" a trailing '\r' remains.
        sb.Length -= 1;
        return sb.ToString();
    }

    // Adds 'litersToAdd' liters of 'ingredient'. Multiple different ingredients
    // can mix in the glass without blocking each other (coffee + milk = cappuccino).
    // Returns true if something was actually added.
    public bool Fill(float litersToAdd, string ingredient)
    {
        if (litersToAdd <= 0f)
            return false;

        // When the glass is full or over capacity, 'can' is 0 or negative and nothing is added.
        float can = capacity - _liters;
        // Overflow is cut off: 0.4 l in a 0.5 l glass plus 0.3 l adds only 0.1 l.
        float actual = Mathf.Min(can, litersToAdd);
        if (actual <= 0f)
            return false;

        _liters += actual;
        AddIngredientName(ingredient);
        AddToContents(ingredient, actual);

        return true;
    }

    // Same as Fill but animates the liters count rising, so pouring does not
    // look like liters jump instantly. Keeps _ingredient string in sync too.
    public System.Collections.IEnumerator FillAnimated(float litersToAdd, string ingredient, float duration)
    {
        if (litersToAdd <= 0f)
            yield break;

        float start = _liters;
        // The target is fixed at the start; liters added by another pour during the animation are
        // overwritten by the Lerp.
        float target = Mathf.Min(capacity, _liters + litersToAdd);
        // The name is added at once, but the entry in Contents only after the animation ends, so
        // Contents lags Liters meanwhile.
        AddIngredientName(ingredient);

        float t = 0f;
        // With a duration of 0 or less the loop is skipped and the liters jump straight to the
        // target.
        while (t < duration)
        {
            t += Time.deltaTime;
            _liters = Mathf.Lerp(start, target, Mathf.Clamp01(t / duration));
            yield return null;
        }
        _liters = target;
        // The added amount is measured from this coroutine's start, so a full glass adds no entry.
        AddToContents(ingredient, target - start);
    }

    private void AddIngredientName(string ingredient)
    {
        if (string.IsNullOrEmpty(ingredient))
            return;
        if (string.IsNullOrEmpty(_ingredient))
        {
            _ingredient = ingredient;
            return;
        }

        // Avoid duplicating the same ingredient in the recipe name
        // when the player keeps pouring extra into the same glass.
        if (!_ingredient.Contains(ingredient))
            _ingredient = _ingredient + " + " + ingredient;
    }

    private void AddToContents(string ingredient, float liters)
    {
        if (string.IsNullOrEmpty(ingredient) || liters <= 0f)
            return;

        for (int i = 0; i < _contents.Count; i++)
        {
            // Entries merge by exact, case-sensitive name, unlike the category checks above.
            if (_contents[i].name == ingredient)
            {
                _contents[i].liters += liters;
                return;
            }
        }

        _contents.Add(new IngredientEntry { name = ingredient, liters = liters });
    }

    public void AddIce()
    {
        // Only one ice per glass.
        if (_hasIce)
            return;
        _hasIce = true;
    }

    public void Clear()
    {
        _liters = 0f;
        _ingredient = "";
        _hasIce = false;
        _contents.Clear();
    }

    private void Update()
    {
        if (!GetRmbPressed())
            return;

        if (cam == null)
        {
            cam = Camera.main;
            if (cam == null)
                cam = FindFirstObjectByType<Camera>();
            if (cam == null)
                return;
        }

        Ray ray = cam.ScreenPointToRay(GetPointerPosition());
        if (!Physics.Raycast(ray, out RaycastHit hit, 100f, ~0, QueryTriggerInteraction.Ignore))
            return;

        // Only clicks on this glass or its children empty it; every glass in the scene runs this
        // same check.
        if (hit.transform != transform && !hit.transform.IsChildOf(transform))
            return;

        Clear();
        Debug.Log("[Glass] Содержимое стакана вылито.");
    }

    private bool GetRmbPressed()
    {
        var mouse = Mouse.current;
        if (mouse != null && mouse.rightButton.wasPressedThisFrame)
            return true;

        // RMB is mouse-only.
        return false;
    }

    private Vector2 GetPointerPosition()
    {
        var mouse = Mouse.current;
        if (mouse != null)
            return mouse.position.ReadValue();

        var touch = Touchscreen.current;
        if (touch != null && touch.primaryTouch.press.isPressed)
            return touch.primaryTouch.position.ReadValue();

        return Vector2.zero;
    }
}

// Название ингредиента + сколько литров он внёс в стакан.
[Serializable]
public class IngredientEntry
{
    public string name;
    public float liters;
}
