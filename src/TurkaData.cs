using UnityEngine;

// ============================================================
//  ТУРКА
// ------------------------------------------------------------
//  • Пачка (CoffeePack) сыпет сюда ингредиент: AddIngredient + AddLiters.
//  • Плита (Stove) по окончании варки вызывает Brew(): ингредиент
//    становится результатом из StreamingAssets/BrewRecipes.json.
//  • Скилы (SkillBar) наливают готовое в стакан через TakeOutLiters.
// ============================================================
public class TurkaData : MonoBehaviour
{
    /// <summary>Одна чашка, л.</summary>
    public const float CupLiters = 0.5f;

    [Header("Объём")]
    [Tooltip("Сколько литров помещается в турку.")]
    public float maxLiters = 1f;

    private float _liters;
    private string _ingredient = "";
    private bool _brewed;

    public float Liters => _liters;
    public string Ingredient => _ingredient;
    public bool IsBrewed => _brewed;
    public bool IsEmpty => _liters <= 0f;
    /// <summary>Сколько целых чашек (по CupLiters) можно налить.</summary>
    public int CupsAvailable => Mathf.FloorToInt(_liters / CupLiters);

    // Имена склеиваются так же, как в стакане (Glass.AddIngredientName).
    public void AddIngredient(string ingredient)
    {
        if (string.IsNullOrEmpty(ingredient))
            return;
        if (string.IsNullOrEmpty(_ingredient))
            _ingredient = ingredient;
        else if (!_ingredient.Contains(ingredient))
            _ingredient = _ingredient + " + " + ingredient;
    }

    /// <summary>Добавляет, сколько влезает до maxLiters; возвращает, сколько добавлено.</summary>
    public float AddLiters(float amount)
    {
        float added = Mathf.Max(0f, Mathf.Min(amount, maxLiters - _liters));
        _liters += added;
        return added;
    }

    public void ClearTurka()
    {
        _liters = 0f;
        _ingredient = "";
        _brewed = false;
    }

    /// <summary>Варка закончена: ингредиент меняется по рецепту (если он есть в файле).</summary>
    public void Brew()
    {
        string result = BrewDatabaseLoader.GetResult(_ingredient);
        if (!string.IsNullOrEmpty(result))
            _ingredient = result;
        _brewed = true;
    }

    // Как у MilkCartonData.
    public float TakeOutLiters(float amount)
    {
        if (amount <= 0f || _liters <= 0f)
            return 0f;
        float taken = Mathf.Min(amount, _liters);
        _liters -= taken;
        if (_liters <= 0.0001f)
            _liters = 0f;
        return taken;
    }
}
