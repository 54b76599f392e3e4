using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Настройки оплаты за напиток, отданный посетителю.
/// </summary>
[System.Serializable]
public class ServePaySettings
{
    [Tooltip("Считать ли деньги при отдаче напитка (выкл — только отчёт, кассу не трогаем).")]
    public bool payOnServe = true;

    [Tooltip("Допуск по литрам, в котором напиток считается совпавшим 1-в-1 (порция налива = 0.1 л).")]
    public float litersTolerance = 0.05f;

    [Tooltip("Множитель цены, если напиток НЕ совпал с рецептом 1-в-1.")]
    public float mismatchMultiplier = 0.5f;

    [Tooltip("Ступени по времени ожидания. Берётся самая ранняя, у которой seconds >= времени ожидания. " +
             "Если время больше всех ступеней — берётся множитель самой поздней ступени.")]
    public ServePayTier[] tiers = new ServePayTier[]
    {
        new ServePayTier { seconds = 10f, multiplier = 2f },
        new ServePayTier { seconds = 15f, multiplier = 1f },
        new ServePayTier { seconds = 25f, multiplier = 0.5f },
    };

    /// <summary>Множитель цены по времени ожидания (сек).</summary>
    public float MultiplierFor(float waitSeconds)
    {
        // Picks the tier with the smallest seconds still >= wait. With the defaults: 8 s → x2, 12
        // s → x1, 20 s → x0.5, 40 s → x0.5 from the latest tier.
        float w = Mathf.Max(waitSeconds, 0f);

        // Самая ранняя ступень, которую уже успели закрыть
        ServePayTier best = null;
        // На случай, если ждали дольше всех ступеней — берём самую позднюю
        ServePayTier last = null;

        if (tiers != null)
            for (int i = 0; i < tiers.Length; i++)
            {
                ServePayTier t = tiers[i];
                if (t == null) continue;
                // Tiers may be in any order; both best and last are found by seconds, not array
                // position.
                if (last == null || t.seconds > last.seconds) last = t;
                if (w > t.seconds) continue;
                if (best == null || t.seconds < best.seconds) best = t;
            }

        // Negative multipliers clamp to 0. With no tiers the price is unchanged (x1).
        if (best != null) return Mathf.Max(0f, best.multiplier);
        if (last != null) return Mathf.Max(0f, last.multiplier);
        return 1f;
    }
}

/// <summary>Одна ступень оплаты: до seconds — умножаем цену на multiplier.</summary>
[System.Serializable]
public class ServePayTier
{
    [Tooltip("Обслужили быстрее этого времени (сек) — действует множитель ниже.")]
    public float seconds = 10f;

    [Tooltip("Множитель цены: x2 = вдвое больше, x1 = как обычно, x0.5 = вдвое меньше.")]
    public float multiplier = 1f;
}

/// <summary>Итог отдачи напитка посетителю: цена, совпадение с рецептом, выплата.</summary>
public class ServePayResult
{
    public string drinkName = "кофе";
    public float price;
    public float waitSeconds;                 // сколько посетитель ждал до отдачи
    public float needCoffee;                  // сколько кофе нужно по рецепту
    public float needMilk;                    // сколько молока нужно по рецепту
    public float hasCoffee;                   // сколько кофе в стакане
    public float hasMilk;                     // сколько молока в стакане
    public bool coffeeOk;                     // по кофе совпал с нужным 1-в-1
    public bool milkOk;                       // по молоку совпал с нужным 1-в-1
    public bool exact;                        // совпал 1-в-1 и по кофе, и по молоку
    /// <summary>
    /// Used in the payout, while exact and Exact duplicate each other; both are computed from
    /// coffeeOk and milkOk.
    /// </summary>
    public float match = 1f;                  // множитель за совпадение: 1 = 1-в-1, иначе штраф
    public float timeMultiplier = 1f;         // множитель за скорость обслуживания
    public float payout;                      // итог выплаты (monet)

    /// <summary>1-в-1 — и по кофе, и по молоку, в пределах допуска.</summary>
    public bool Exact => coffeeOk && milkOk;

    /// <summary>Краткая сводка для плашки «Вы заработали» (2 строки максимум).</summary>
    public string ShortReport =>
        string.Format(CultureInfo.InvariantCulture, "+{0} · {1} {2} · {3:0}с x{4:0.0}",
            Mathf.RoundToInt(payout), drinkName, Exact ? "1-в-1" : "не по рецепту", waitSeconds, timeMultiplier);

    /// <summary>Человекочитаемый отчёт для лога / панели.</summary>
    public string Report
    {
        get
        {
            var sb = new StringBuilder();
            sb.Append($"[ServePay] Напиток: {drinkName} · цена {F0(price)}\n");
            sb.Append($"  в стакане: кофе {F2(hasCoffee)}л, молоко {F2(hasMilk)}л | ");
            sb.Append($"рецепт: кофе {F2(needCoffee)}л, молоко {F2(needMilk)}л\n");
            sb.Append($"  совпадение: ");
            if (Exact) sb.Append($"1-в-1 → x1");
            else sb.Append($"нет → x{F2(match)} ({MismatchReason()})");
            sb.Append($" · ожидание: {F1(waitSeconds)}с x{F2(timeMultiplier)}\n");
            sb.Append($"  выплата: {F0(price)} x {F2(match)} x {F2(timeMultiplier)} = {Mathf.RoundToInt(payout)}");
            return sb.ToString();
        }
    }

    /// <summary>Почему не 1-в-1 (для лога).</summary>
    public string MismatchReason()
    {
        var parts = new List<string>(2);
        if (!coffeeOk) parts.Add($"кофе {F2(hasCoffee)} вместо {F2(needCoffee)}");
        if (!milkOk) parts.Add($"молоко {F2(hasMilk)} вместо {F2(needMilk)}");
        // Empty when the drink matched.
        return parts.Count == 0 ? "" : string.Join(", ", parts.ToArray());
    }

    // Stringify with explicit culture: logs stay machine-stable
    // (dots as decimals everywhere, regardless of OS locale).
    static string F0(float v) => v.ToString("F0", CultureInfo.InvariantCulture);
    static string F1(float v) => v.ToString("F1", CultureInfo.InvariantCulture);
    static string F2(float v) => v.ToString("F2", CultureInfo.InvariantCulture);
}

/// <summary>
/// Чистый расчёт оплаты — без оборудования, без UI, без ввода.
/// </summary>
public static class ServePay
{
    public static ServePayResult Evaluate(
        Glass glass,
        CoffeeDefinition order,
        float waitSeconds,
        ServePaySettings settings)
    {
        float coffee = glass != null ? glass.CoffeeLiters : 0f;
        float milk = glass != null ? glass.MilkLiters : 0f;
        return Evaluate(order, coffee, milk, waitSeconds, settings);
    }

    /// <summary>
    /// A null order gives price 0 and a recipe of zero liters, so an empty glass counts as exact
    /// but pays 0.
    /// </summary>
    public static ServePayResult Evaluate(
        CoffeeDefinition order,
        float coffeeLiters,
        float milkLiters,
        float waitSeconds,
        ServePaySettings settings)
    {
        ServePaySettings s = settings ?? new ServePaySettings();
        // Default 0.05 l is half a 0.1 l pour, so a drink one pour off never counts as exact.
        float tol = Mathf.Max(s.litersTolerance, 0f);

        var r = new ServePayResult();
        r.waitSeconds = Mathf.Max(waitSeconds, 0f);
        r.drinkName = order != null && !string.IsNullOrEmpty(order.displayName) ? order.displayName : "кофе";
        r.price = order != null ? Mathf.Max(order.price, 0) : 0f;
        r.needCoffee = order != null ? Mathf.Max(order.coffeeLiters, 0f) : 0f;
        r.needMilk = order != null ? Mathf.Max(order.milkLiters, 0f) : 0f;
        r.hasCoffee = Mathf.Max(coffeeLiters, 0f);
        r.hasMilk = Mathf.Max(milkLiters, 0f);

        r.coffeeOk = IsExact(r.hasCoffee, r.needCoffee, tol);
        r.milkOk = IsExact(r.hasMilk, r.needMilk, tol);
        r.exact = r.coffeeOk && r.milkOk;

        r.match = r.exact ? 1f : Mathf.Max(0f, s.mismatchMultiplier);
        r.timeMultiplier = s.MultiplierFor(r.waitSeconds);

        // Example: price 100, mismatch x0.5, waited 12 s x1 → 50. When payOnServe is off the
        // payout is 0 but the rest of the report is filled in.
        r.payout = s.payOnServe ? Mathf.Max(0f, r.price * r.match * r.timeMultiplier) : 0f;

        return r;
    }

    public static bool IsExact(float actual, float need, float tolerance)
        => Mathf.Abs(actual - need) <= Mathf.Max(tolerance, 0f);
}
