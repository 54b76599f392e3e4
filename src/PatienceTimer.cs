/*
 * Counts a visitor's patience down in whole units, with the rate of loss set by how much is left.
 * Restart fills it to maxPatience and starts it. Update turns scaled frame time into whole-unit
 * ticks, reports each change through onTicked and fires onExpired once it reaches zero. Pause and
 * Resume stop and continue without resetting, and ExpireNow ends it at once.
 */
using System;
using UnityEngine;

/// <summary>
/// Таймер ожидания заказа.
/// База — 30 секунд; за тик вычитается 1 единица терпения.
/// В «медленной» зоне замедляется, в «быстрой» ускоряется множителем; в средней — х1.
/// </summary>
public class PatienceTimer : MonoBehaviour
{
    [Header("База")]
    [Tooltip("Общее время терпения при перезапуске.")]
    public float maxPatience = 30f;

    [Header("Зоны скорости (по ОСТАТКУ времени)")]
    [Tooltip("Если остаток времени >= этого — терпение убывает медленно.")]
    public float slowAt = 25f;
    [Tooltip("Множитель скорости в «медленной» зоне.")]
    public float slowMultiplier = 0.5f;

    [Tooltip("Если остаток времени <= этого — посетитель нервничает, терпение убывает быстро.")]
    public float fastAt = 10f;
    [Tooltip("Множитель скорости в «быстрой» зоне.")]
    public float fastMultiplier = 2f;

    [Tooltip("Множитель в средней зоне (между slowAt и fastAt).")]
    public float normalMultiplier = 1f;

    [Header("События")]
    public Action onExpired;
    public Action<float> onTicked;

    float _remaining;
    bool _running;
    float _accumulator;

    public bool IsRunning => _running;
    public bool IsExpired => _remaining <= 0f;
    public float Remaining => Mathf.Max(_remaining, 0f);
    public float Progress => maxPatience > 0f ? Mathf.Clamp01(_remaining / maxPatience) : 0f;
    public float CurrentMultiplier
    {
        get
        {
            // Slow is checked first, so a value inside both ranges uses slowMultiplier. With the
            // defaults, 30 units take about 6×2 + 14×1 + 10×0.5 = 31 seconds.
            if (_remaining >= slowAt) return slowMultiplier;
            if (_remaining <= fastAt) return fastMultiplier;
            return normalMultiplier;
        }
    }

    void Update()
    {
        if (!_running || _remaining <= 0f) return;

        _accumulator += Time.deltaTime * CurrentMultiplier;
        if (_accumulator < 1f) return;

        // Only whole units are removed and the fraction carries over; a long frame can remove
        // several at once, so an accumulator of 2.3 takes off 2 and keeps 0.3.
        float tickCount = Mathf.Floor(_accumulator);
        _accumulator -= tickCount;
        _remaining -= tickCount;

        // Fires once per frame that removed units, with the new remaining value, which can be zero
        // or below before the clamp.
        onTicked?.Invoke(_remaining);

        if (_remaining <= 0f)
        {
            _remaining = 0f;
            _running = false;
            onExpired?.Invoke();
        }
    }

    /// <summary>Перезапускает таймер с полным временем.</summary>
    public void Restart()
    {
        _remaining = maxPatience;
        _accumulator = 0f;
        _running = true;
    }

    public void Resume()
    {
        // An expired timer stays stopped; only Restart refills it.
        if (_remaining > 0f) _running = true;
    }

    public void Pause() => _running = false;

    public void ExpireNow()
    {
        _remaining = 0f;
        _running = false;
        onExpired?.Invoke();
    }
}
