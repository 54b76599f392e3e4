/*
 * Keeps a star rating as a scene-wide singleton. Awake clamps the start value into 1..MaxStars,
 * Penalize lowers it and Restore raises it, and each change ends in Apply, which recolours the
 * star objects. Stars at indices below the current count get onColor and the rest get offColor.
 * Reaching one star sets IsLost, which blocks further penalties and, when blockServingWhenLost is
 * set, makes CanServe false. Star components are looked up once and cached, and are looked up
 * again only when the array length changes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Рейтинг кофейни в звёздах. За ошибку снимаются звёзды.
/// Когда рейтинг падает до одной звезды — проигрыш.
/// </summary>
public class CafeRating : MonoBehaviour
{
    public static CafeRating Instance
    {
        get
        {
            // Falls back to a scene search when Instance is read before Awake has assigned the
            // field.
            if (_instance == null) _instance = FindFirstObjectByType<CafeRating>();
            return _instance;
        }
    }

    private static CafeRating _instance;

    [Header("Звёзды рейтинга")]
    [Tooltip("Массив объектов-звёзд. Индекс 0 — 1 звезда, индекс 4 — 5 звёзд. Цвет первых Stars штук — onColor, остальных — offColor.")]
    public GameObject[] stars = new GameObject[5];

    [Header("Цвета")]
    [Tooltip("Цвет звезды, которая сейчас есть.")]
    public Color onColor = Color.white;
    [Tooltip("Цвет звезды, которой уже нет.")]
    public Color offColor = new Color(0.22745098f, 0.22745098f, 0.22745098f);

    [Header("Правила")]
    [Tooltip("Сколько звёзд снимать за ошибку.")]
    [Min(1)] public int penaltyStars = 1;
    [Tooltip("Рейтинг на старте (1 = последняя звезда).")]
    [Range(1, 5)] public int startStars = 5;
    [Tooltip("После проигрыша нельзя отдавать кофе.")]
    public bool blockServingWhenLost = true;

    [Header("Отладка")]
    public bool debugLogs;

    /// <summary>Сколько звёзд осталось сейчас.</summary>
    public int Stars { get; private set; }
    /// <summary>
    /// With no star objects the rating still counts up to five, though Apply then draws nothing.
    /// </summary>
    public int MaxStars => stars == null || stars.Length == 0 ? 5 : stars.Length;
    public bool IsLost { get; private set; }
    /// <summary>Можно ли отдавать кофе (рейтинг не сломан).</summary>
    public bool CanServe => !IsLost || !blockServingWhenLost;

    private void Awake()
    {
        _instance = this;
        Stars = Mathf.Clamp(startStars, 1, MaxStars);
        // A start of one star counts as already lost, so Penalize does nothing from the beginning.
        IsLost = Stars <= 1;
        Apply();
        Log($"Старт рейтинга: {Stars} из {MaxStars}.");
    }

    /// <summary>Снять звёзды за ошибку. При падении до одной звезды — проигрыш.</summary>
    public void Penalize(string reason)
    {
        if (IsLost) return;

        // At least one star is removed even if penaltyStars is set below 1. For example, 5 stars
        // with a penalty of 3 gives 2, and the next penalty is floored at 1, which loses.
        Stars = Mathf.Max(1, Stars - Mathf.Max(1, penaltyStars));
        Log($"Минус звёзды ({reason}): {Stars} из {MaxStars}.");

        if (Stars <= 1)
            Lose();
        else
            Apply();
    }

    /// <summary>Вернуть звёзды.</summary>
    public void Restore(int count)
    {
        Stars = Mathf.Clamp(Stars + count, 1, MaxStars);
        // Climbing above one star clears the loss, so serving resumes. A negative count can lower
        // the rating but never sets IsLost.
        if (Stars > 1) IsLost = false;
        Apply();
    }

    private void Lose()
    {
        IsLost = true;
        Apply();
        Debug.Log("[CafeRating] Рейтинг упал до одной звезды — проигрыш. Кофе больше не отдаётся.");
    }

    private struct StarView
    {
        public Graphic graphic;
        public Renderer renderer;

        public void Set(Color color)
        {
            if (graphic != null) graphic.color = color;
            else if (renderer != null) renderer.material.color = color;
        }
    }

    private StarView[] _views = new StarView[0];

    private void Apply()
    {
        if (stars == null) return;

        // _views starts empty, so the first Apply with a non-empty array builds the cache here.
        if (_views.Length != stars.Length)
            Resolve();

        for (int i = 0; i < _views.Length; i++)
        {
            // Hidden stars are switched on so that lost stars stay visible in offColor rather than
            // vanishing.
            if (stars[i] != null && !stars[i].activeSelf)
                stars[i].SetActive(true);

            _views[i].Set(i < Stars ? onColor : offColor);
        }
    }

    private void Resolve()
    {
        _views = new StarView[stars.Length];
        for (int i = 0; i < stars.Length; i++)
        {
            GameObject obj = stars[i];
            if (obj == null) continue;

            Graphic graphic = obj.GetComponent<Graphic>();
            // A Graphic on the object or any child, inactive ones included, takes priority, and a
            // Renderer is used only when there is none. A null slot leaves an empty view whose Set
            // does nothing.
            if (graphic == null) graphic = obj.GetComponentInChildren<Graphic>(true);

            if (graphic != null)
                _views[i].graphic = graphic;
            else
            {
                Renderer renderer = obj.GetComponent<Renderer>();
                if (renderer == null) renderer = obj.GetComponentInChildren<Renderer>(true);
                _views[i].renderer = renderer;
            }
        }
    }

    private void Log(string msg)
    {
        if (!debugLogs) return;
        Debug.Log($"[CafeRating] {msg}");
    }
}
