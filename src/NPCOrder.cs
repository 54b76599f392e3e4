using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Заказ NPC: печатная машинка.
///
/// Последовательность:
///   1) Подходит NPC → бабл выезжает, появляется приветствие ("Привет…")
///      и печатается по буквам с играющим звуком.
///   2) Приветствие висит ВЕСЬ ТЕКСТ + настраиваемая задержка.
///   3) Текст меняется на заказ ("Тогда, будьте добры, … бургер").
///      Ставится стабильная метка Time.time — счётчик времени
///      считается именно отсюда.
///   4) Заказ висит весь текст + задержка, затем бабл уезжает вверх.
///      Вердикт бариста показывается отдельно через ShowVerdict.
///
/// Печать:
///   - По буквам (символы добавляются в TMP_Text.text по одному).
///   - Играет звук (AudioSource) раз в soundEveryNLetters-й символ.
///   - Вторая задержка между фразами полностью настраивается.
///
/// Прикреплять на корень NPC-префаба (рядом с компонентом NPC).
/// </summary>
[DisallowMultipleComponent]
public class NPCOrder : MonoBehaviour
{
    [Header("UI")]
    [Tooltip("TMP_Text, куда выводится приветствие + заказ.")]
    public TMP_Text orderText;

    [Tooltip("RectTransform бабла (что двигаем вверх/вниз).")]
    public RectTransform TextMenu;

    [Tooltip("На сколько пикселей вверх уезжает бабл, когда скрыт.")]
    public float pix = 60f;

    [Tooltip("Скорость анимации, пикселей/сек.")]
    public float Speed = 600f;

    [Tooltip("Искать TMP_Text на объекте/у детей, если orderText пуст.")]
    public bool autoFindText = true;

    [Header("Тайминги")]
    [Tooltip("Пауза перед появлением бабла.")]
    public float greetDelay = 0.2f;

    [Tooltip("Сколько держать приветствие ПОСЛЕ полного набора.")]
    public float greetingHold = 2.5f;

    [Tooltip("Пауза между приветствием и заказом (со сменой текста).")]
    public float betweenMessagesPause = 0.3f;

    [Tooltip("Сколько держать заказ ПОСЛЕ полного набора.")]
    public float orderHold = 5f;

    [Tooltip("Пауза после окончания текста, прежде чем бабл уедет вверх.")]
    public float hideDelay = 0.5f;

    [Header("Печатная машинка")]
    [Tooltip("Сколько букв в секунду печатается.")]
    public float lettersPerSecond = 40f;

    [Tooltip("Пауза после знаков препинания (, . ! ? … —).")]
    public float punctuationPause = 0.15f;

    [Tooltip("Играть звук каждые N букв (1 = каждая буква).")]
    public int soundEveryNLetters = 2;

    [Header("Звук")]
    [Tooltip("Источник звука. Если пусто — не играем.")]
    public AudioSource audioSource;

    [Tooltip("Клип, который играется при наборе букв.")]
    public AudioClip typeClip;

    [Range(0f, 1f)]
    [Tooltip("Громкость звука набора.")]
    public float typeVolume = 0.5f;

    [Header("Отладка")]
    public bool debugLogs = false;

    public CoffeeDefinition CurrentOrder { get; private set; }
    public bool HasOrder { get; private set; }

    /// <summary>Сколько секунд прошло с момента, когда был выбран заказ.</summary>
    public float WaitSeconds => HasOrder ? Mathf.Max(Time.time - _orderTime, 0f) : 0f;

    Coroutine _routine;
    Coroutine _typingRoutine;
    Coroutine _verdictRoutine;
    Coroutine _moveRoutine;
    float _orderTime;
    /// <summary>
    /// Shared by every NPCOrder: only one bubble owns the speech at a time, and verdicts from other
    /// NPCs are refused while it is held.
    /// </summary>
    static NPCOrder _activeOwner;

    float _shownY;     // позиция бабла, когда виден
    float _hiddenY;    // позиция бабла, когда скрыт

    void Awake()
    {
        if (orderText == null && autoFindText)
        {
            orderText = GetComponent<TMP_Text>();
            if (orderText == null)
                orderText = GetComponentInChildren<TMP_Text>();
        }

        if (orderText != null)
            orderText.text = string.Empty;

        if (TextMenu != null)
        {
            _hiddenY = TextMenu.anchoredPosition.y;
            // Shown sits pix below the resting position, so the bubble slides down to appear; e.g.
            // rest y=0, pix=60 gives shown y=-60.
            _shownY = _hiddenY - pix; 
        }
        else
        {
            Debug.LogWarning("[NPCOrder] TextMenu не назначен — бабл не будет двигаться.");
        }

        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();
    }

    /// <summary>Вызывается при появлении NPC.</summary>
    public void BeginOrder(int playerLevel = 99)
    {
        // Каждый BeginOrder — это "новый заказ", поэтому нужно
        // прерывать любой остаток предыдущего:
        //  * если старая корутина ещё идёт, Stop её;
        //  * StopVerdictRoutine закрывает "висящий" вердикт —
        //    без этого бабл мог продолжать висеть на фразе прошлого
        //    NPC поверх процедуры нового.
        if (_activeOwner != null && _activeOwner != this)
            _activeOwner.StopVerdictRoutine(snapToShown: true);

        // Stop a verdict left on this NPC too, and snap to shown so the new greeting does not wait
        // on a half-finished slide.
        StopVerdictRoutine(snapToShown: true);
        _activeOwner = this;

        if (_routine != null)
            StopCoroutine(_routine);

        _routine = StartCoroutine(OrderRoutine(playerLevel));
    }

    public void StopVerdictRoutine(bool snapToShown = false)
    {
        if (_verdictRoutine == null)
            return;

        StopCoroutine(_verdictRoutine);
        _verdictRoutine = null;

        if (orderText != null)
            orderText.text = string.Empty;

        if (snapToShown && TextMenu != null)
        {
            if (_moveRoutine != null)
            {
                StopCoroutine(_moveRoutine);
                _moveRoutine = null;
            }

            Vector2 p = TextMenu.anchoredPosition;
            p.y = _shownY;
            TextMenu.anchoredPosition = p;
        }
    }

    /// <summary>NPC ушёл без обслуживания — прячем бабл.</summary>
    public void CancelOrder()
    {
        // The owner slot is freed only if still ours; another NPC may hold it by now.
        if (_activeOwner == this)
            _activeOwner = null;

        if (_routine != null)
        {
            StopCoroutine(_routine);
            _routine = null;
        }

        if (_typingRoutine != null)
        {
            StopCoroutine(_typingRoutine);
            _typingRoutine = null;
        }

        StopVerdictRoutine();

        HasOrder     = false;
        CurrentOrder = null;

        if (orderText != null)
            orderText.text = string.Empty;

        if (TextMenu != null)
        {
            // StartCoroutine fails on an inactive object, so the bubble is placed at the hidden y
            // directly instead.
            if (isActiveAndEnabled)
            {
                StartCoroutine(HideRoutine());
            }
            else
            {
                Vector2 p = TextMenu.anchoredPosition;
                p.y = _hiddenY;
                TextMenu.anchoredPosition = p;
            }
        }
    }

    IEnumerator HideRoutine()
    {
        yield return OnHideRequested();
    }

    // ------------------------------------------------------------------
    // Основная корутина заказа
    // ------------------------------------------------------------------

    IEnumerator OrderRoutine(int playerLevel)
    {
        if (orderText == null)
        {
            Debug.LogWarning("[NPCOrder] orderText не найден.");
            yield break;
        }

        // 1) Задержка и появление бабла
        yield return new WaitForSeconds(greetDelay);
        // OnShowRequested hands back the move coroutine, so typing starts only after the bubble
        // has stopped.
        yield return OnShowRequested();

        // 2) Приветствие печатается, висит, затем меняется
        string greeting = CoffeeDatabaseLoader.PickRandomGreeting();
        yield return TypeText(greeting);

        if (debugLogs)
            Debug.Log("[NPCOrder] Приветствие: " + greeting);

        yield return new WaitForSeconds(greetingHold);

        // Clearing before the pause gives a blank bubble between the two phrases.
        orderText.text = string.Empty;
        yield return new WaitForSeconds(betweenMessagesPause);

        // 3) Выбираем случайный доступный напиток и печатаем его
        CoffeeDefinition coffee = CoffeeDatabaseLoader.PickRandomCoffee(playerLevel);

        // With no drink to pick, the bubble hides and the owner slot is freed; HasOrder stays
        // false, so WaitSeconds stays 0.
        if (coffee == null)
        {
            Debug.LogWarning("[NPCOrder] Нет доступных напитков.");
            orderText.text = string.Empty;
            yield return new WaitForSeconds(hideDelay);
            yield return OnHideRequested();
            // Корутина всё ещё "наша" (никто не успел забрать),
            // закрываемся сами, чтобы следующий NPC мог начать.
            if (_activeOwner == this)
                _activeOwner = null;

            _routine = null;
            yield break;
        }

        CurrentOrder       = coffee;
        HasOrder           = true;
        // The wait clock starts before the order is typed, so typing time counts as waiting.
        _orderTime         = Time.time;  // "стабильная метка"

        string orderPhrase = CoffeeDatabaseLoader.PickRandomOrderPhrase(coffee.displayName);
        yield return TypeText(orderPhrase);

        if (debugLogs)
            Debug.Log("[NPCOrder] Заказ: " + orderPhrase);

        yield return new WaitForSeconds(orderHold);

        orderText.text = string.Empty;
        yield return new WaitForSeconds(hideDelay);

        // 4) Убираем бабл, затем освобождаем владельца.
        yield return OnHideRequested();

        // Freed only if still ours; a BeginOrder or ShowVerdict elsewhere may have taken it
        // meanwhile.
        if (_activeOwner == this)
            _activeOwner = null;

        _routine = null;
    }

    /// <summary>
    /// Показать короткий вердикт бариста рядом с уже-показанным баблом.
    /// </summary>
    public void ShowVerdict(string message, float hold = 4f)
    {
        if (string.IsNullOrEmpty(message) || orderText == null || TextMenu == null)
            return;

        if (!isActiveAndEnabled)
            return;

        // A verdict is only shown when no other NPC holds the bubble.
        if (_activeOwner != null && _activeOwner != this)
            return;

        _activeOwner = this;

        // The verdict replaces the order sequence outright; the order routine is not resumed
        // afterwards.
        if (_routine != null)
        {
            StopCoroutine(_routine);
            _routine = null;
        }

        if (_typingRoutine != null)
        {
            StopCoroutine(_typingRoutine);
            _typingRoutine = null;
        }

        StopVerdictRoutine();
        _verdictRoutine = StartCoroutine(VerdictRoutine(message, hold));
    }

    IEnumerator VerdictRoutine(string message, float hold)
    {
        // Гарантируем, что бабл уже выехал и стоит.
        yield return OnShowRequested();

        orderText.text = message;
        yield return new WaitForSeconds(hold);

        orderText.text = string.Empty;
        yield return OnHideRequested();
        // Clears the slot only if it is empty or still ours, leaving any other owner in place.
        if (_activeOwner == null || _activeOwner == this)
            _activeOwner = null;
        _verdictRoutine = null;
    }

    // ------------------------------------------------------------------
    // Печатная машинка
    // ------------------------------------------------------------------

    /// <summary>
    /// Посимвольная печать: символы добавляются в текст по одному.
    /// После каждого N-го символа (кроме пробела) играется звук.
    /// Знаки препинания добавляют настраиваемую паузу.
    /// </summary>
    IEnumerator TypeText(string full)
    {
        if (orderText == null)
            yield break;

        if (string.IsNullOrEmpty(full))
        {
            orderText.text = string.Empty;
            yield break;
        }

        orderText.text = string.Empty;

        // lettersPerSecond of zero or less means no timed delay: one letter per frame unless
        // punctuation adds a pause. 40 per second gives 0.025 s per letter.
        float delay = lettersPerSecond > 0f ? 1f / lettersPerSecond : 0f;

        int letterCounter = 0;
        for (int i = 0; i < full.Length; i++)
        {
            // Добавляем следующий символ.
            orderText.text += full[i];

            char ch = full[i];
            // Only these six characters get the extra pause; a colon or semicolon types at normal
            // speed.
            bool isPunct = ch == ',' || ch == '.' || ch == '!' ||
                           ch == '?' || ch == '…' || ch == '—';

            // Звук каждые N букв (пробел не считаем).
            if (ch != ' ' && soundEveryNLetters > 0)
            {
                letterCounter++;
                // Spaces are skipped in the count, so with N=2 the sound plays on every second
                // non-space character.
                if (letterCounter % soundEveryNLetters == 0)
                    PlayTypeSound();
            }

            float wait = isPunct ? delay + punctuationPause : delay;
            if (wait > 0f)
                yield return new WaitForSeconds(wait);
            else
                yield return null;
        }

        // TypeText is run by yield return, never through _typingRoutine, so this only clears the
        // field.
        _typingRoutine = null;
    }

    void PlayTypeSound()
    {
        if (audioSource == null || typeClip == null)
            return;

        audioSource.PlayOneShot(typeClip, typeVolume);
    }

    // ------------------------------------------------------------------
    // Анимации
    // ------------------------------------------------------------------

    IEnumerator OnShowRequested()
    {
        yield return StartMove(_shownY);
    }

    IEnumerator OnHideRequested()
    {
        yield return StartMove(_hiddenY);
    }

    Coroutine StartMove(float targetY)
    {
        // Only one slide at a time; a new target stops the old slide, leaving the bubble where it
        // was.
        if (_moveRoutine != null)
        {
            StopCoroutine(_moveRoutine);
            _moveRoutine = null;
        }

        _moveRoutine = StartCoroutine(MoveRoutine(targetY));
        return _moveRoutine;
    }

    IEnumerator MoveRoutine(float targetY)
    {
        if (TextMenu == null)
            yield break;

        Vector2 p = TextMenu.anchoredPosition;
        // MoveTowards moves at most Speed*deltaTime a frame; at 600 px/s and 60 fps that is 10 px,
        // so 60 px takes about 6 frames.
        while (Mathf.Abs(p.y - targetY) > 0.01f)
        {
            p.y = Mathf.MoveTowards(p.y, targetY, Speed * Time.deltaTime);
            TextMenu.anchoredPosition = p;
            yield return null;
        }

        // Snap exactly to the target so later moves start from a clean position.
        p.y = targetY;
        TextMenu.anchoredPosition = p;
        _moveRoutine = null;
    }
}
