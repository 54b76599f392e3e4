/*
 * Component lookups happen once, on the first Build, and the sections are appended in a fixed
 * order (turka, glass, stove, tip jar) into one reused StringBuilder. A checked flag whose
 * component is absent is silently skipped, except the tip jar, which reads the MoneySystem
 * singleton. Build is virtual, so a subclass such as GlassInfoPlate can replace the whole text
 * while keeping Update's ownership check.
 */
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

// Универсальный вывод инфо о предмете (турка, стакан, плита, банка чаевых).
// Build() собирает строку по отмеченным галочкам из компонентов на этом
// объекте. При updateTextEachFrame строка пишется в text каждый кадр, если
// этот текст не ведёт MouseFollower3D.
public class ObjectInfo : MonoBehaviour
{
    [Header("Текст")]
    [Tooltip("TextMeshPro или TextMeshProUGUI, куда выводить инфо.")]
    public TMP_Text text;

    [Tooltip("Писать в text каждый кадр. Должно быть ВЫКЛ, если text — общий плавающий текст наведения (его ведёт MouseFollower3D), иначе плашки будут затирать друг друга. Если текст ведёт MouseFollower3D, галочка игнорируется и пишет он. Выкл — показ по наведению.")]
    public bool updateTextEachFrame = false;

    /// <summary>
    /// Several flags may be set at once; each contributes its own section in the order Build checks
    /// them.
    /// </summary>
    [Header("Что показываем (поставь одну галочку)")]
    [Tooltip("Инфо турки (компонент TurkaData на этом объекте).")]
    public bool turka;
    [Tooltip("Инфо стакана (компонент Glass на этом объекте).")]
    public bool stakan;
    [Tooltip("Инфо плиты (компонент Stove на этом объекте).")]
    public bool plita;
    [Tooltip("Деньги в банке чаевых (MoneySystem) — для банки на стойке.")]
    public bool banka;

    private TurkaData _turka;
    private Glass _glass;
    private Stove _stove;
    /// <summary>
    /// Set before the lookups, so components added after the first Build are never seen.
    /// </summary>
    private bool _resolved;
    private bool _warnedAboutSharedText;

    // Reused between redraws to avoid per-frame allocations.
    private readonly StringBuilder _sb = new StringBuilder();

    private void ResolveComponents()
    {
        if (_resolved)
            return;
        _resolved = true;
        _turka = GetComponent<TurkaData>();
        _glass = GetComponent<Glass>();
        _stove = GetComponent<Stove>();
    }

    private void Update()
    {
        // With updateTextEachFrame off, nothing here writes the text, and Build is only used by
        // whoever calls it.
        if (text == null || !text.isActiveAndEnabled || !updateTextEachFrame)
            return;

        // The floating hover panel is shared: MouseFollower3D owns it. Writing
        // here too would make plates overwrite each other, so warn once and
        // leave it to the owner.
        if (MouseFollower3D.IsDriven(text))
        {
            if (!_warnedAboutSharedText)
            {
                _warnedAboutSharedText = true;
                Debug.LogWarning(
                    "[ObjectInfo] Текст '" + text.name + "' ведёт MouseFollower3D, поэтому updateTextEachFrame у этой плашки не работает и она затирала бы чужой текст. Галочку можно снять.",
                    this);
            }
            return;
        }

        text.text = Build();
    }

    /// <summary>
    /// If every checked section is skipped, the plate reads "(пусто)".
    /// </summary>
    public virtual string Build()
    {
        ResolveComponents();
        _sb.Length = 0;

        bool wrote = false;

        if (turka && _turka != null)
        {
            AppendTurka();
            wrote = true;
        }
        if (stakan && _glass != null)
        {
            AppendGlass();
            wrote = true;
        }
        if (plita && _stove != null)
        {
            AppendStove();
            wrote = true;
        }
        // Needs no component on this object, so this section is always written when checked.
        if (banka)
        {
            AppendBanka();
            wrote = true;
        }

        if (!wrote || _sb.Length == 0)
            return "(пусто)";

        // Trim the trailing newline so the plate doesn't end with a blank line.
        if (_sb[_sb.Length - 1] == '\n')
            _sb.Length--;

        return _sb.ToString();
    }

    // ─── Турка ───────────────────────────────────────────────
    private void AppendTurka()
    {
        string recipe = string.IsNullOrEmpty(_turka.Ingredient) ? "(пусто)" : _turka.Ingredient;

        string status;
        // Brewed is tested before empty; any other turka, filled but not brewed, is reported as
        // brewing.
        if (_turka.IsBrewed)
            status = "готово";
        else if (_turka.IsEmpty)
            status = "пуста";
        else
            status = "варится";

        _sb.Append("турка:\n");
        _sb.Append("наполнено: ").Append(recipe).Append('\n');
        _sb.Append("состояние: ").Append(status).Append('\n');
        _sb.Append("количество: ")
           .Append(_turka.Liters.ToString("F1", CultureInfo.InvariantCulture))
           .Append("л (мах ")
           .Append(_turka.maxLiters.ToString("F1", CultureInfo.InvariantCulture))
           .Append(')');
    }

    // ─── Стакан ──────────────────────────────────────────────
    private void AppendGlass()
    {
        _sb.Append("Стакан\n");
        // Ice alone is not empty: it prints only the "- лёд" line.
        if (_glass.Contents == null || (_glass.Contents.Count == 0 && !_glass.HasIce))
        {
            _sb.Append("(пусто)");
        }
        else
        {
            for (int i = 0, n = _glass.Contents.Count; i < n; i++)
            {
                var entry = _glass.Contents[i];
                _sb.Append("- ")
                   .Append(entry.liters.ToString("F1", CultureInfo.InvariantCulture))
                   .Append("л ")
                   .Append(entry.name)
                   .Append('\n');
            }
            if (_glass.HasIce)
                _sb.Append("- лёд\n");
        }
        // The hint follows the last line of the list, which already ends in a newline.
        if (!string.IsNullOrEmpty(_glass.pourHint))
            _sb.Append(_glass.pourHint);
    }

    // ─── Плита ─────────────────────────────────────────────
    private void AppendStove()
    {
        // A negative timer is clamped to zero, and F0 rounds, e.g. 2.6 s shows as "3".
        float waitTime = Mathf.Max(_stove.TimerRemaining, 0f);
        string remaining = waitTime.ToString("F0", CultureInfo.InvariantCulture);

        if (_stove.IsBrewing)
        {
            _sb.Append("плита\n");
            _sb.Append("время до готовности ").Append(remaining).Append('с');
            return;
        }
        if (_stove.IsWaitingForTurka)
        {
            _sb.Append("плита\n");
            _sb.Append("время до старта ").Append(remaining).Append('с');
            return;
        }
        // An idle stove prints only the placeholder, without the "плита" header.
        _sb.Append("(пусто)");
    }

    // ─── Банка чаевых ──────────────────────────────────
    private void AppendBanka()
    {
        MoneySystem ms = MoneySystem.Instance;
        // With no MoneySystem instance, the jar shows zero instead of failing.
        int money = ms != null ? ms.MoneyInt : 0;

        _sb.Append("банка чаевых\n");
        // N0 with the invariant culture groups thousands, e.g. 12345 shows as "12,345".
        _sb.Append("накоплено: ")
           .Append(money.ToString("N0", CultureInfo.InvariantCulture));
    }
}
