/*
 * Holds a milk carton's remaining liters, ingredient name and spout, and hands milk out through
 * TakeOutLiters, which returns only what was really available. Refill adds milk back within
 * Capacity.
 */
using UnityEngine;

// Картонка молока — источник ингредиента "Молоко".
public class MilkCartonData : MonoBehaviour
{
    [Header("Содержимое")]
    [Tooltip("Сколько литров молока сейчас в картонке.")]
    public float Liters = 1.0f;
    [Tooltip("Максимальный объём картонки.")]
    public float Capacity = 1.0f;
    [Tooltip("Название ингредиента (пойдёт в стакан).")]
    public string Ingredient = "Молоко";

    [Header("Носик")]
    [Tooltip("Пустой объект-носик картонки (откуда льётся молоко).")]
    public Transform Spout;

    [Header("Состояние")]
    public bool Locked;
    public void SetLocked(bool value)
    {
        Locked = value;
    }

    public float TakeOutLiters(float amount)
    {
        if (amount <= 0f || Liters <= 0f)
            return 0f;
        // Example: asking for 0.3 l with 0.2 l left returns 0.2 and empties the carton.
        float taken = Mathf.Min(amount, Liters);
        Liters -= taken;
        // Snaps float leftovers to exactly zero so the carton reads as empty.
        if (Liters <= 0.0001f)
            Liters = 0f;
        return taken;
    }

    public void Refill(float amount)
    {
        // A negative amount drains the carton but never below zero.
        Liters = Mathf.Clamp(Liters + amount, 0f, Capacity);
    }
}
