/*
 * Handles a left click on the serving counter. It prices the glass against the order of the
 * visitor at queue point 1, pays the tip jar, costs the rating for an inexact drink, and empties
 * the glass. While the verdict shows, it pauses that visitor's patience; after verdictHold seconds
 * it releases the visitor. _serving, set at the coroutine's first step, ignores further clicks
 * until the release.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

// Зона выдачи: ЛКМ по ней отдаёт стакан посетителю на точке 1 очереди.
// Оплата — ServePay, деньги — в банку чаевых (MoneySystem), вердикт — в бабл
// посетителя; не по рецепту — минус звёзды. Посетитель уходит, когда вердикт
// показан.
public class ServeZone : MonoBehaviour
{
    [Header("Стакан")]
    [Tooltip("Стакан, который отдаём посетителю.")]
    public Glass glass;

    [Header("Оплата")]
    public ServePaySettings settings = new ServePaySettings();

    [Header("Камера")]
    [Tooltip("Камера для клика по зоне. Если пусто — Camera.main.")]
    public Camera cam;

    [Header("Вердикт")]
    [Tooltip("Сколько секунд посетитель показывает вердикт, прежде чем уйти.")]
    public float verdictHold = 4f;

    /// <summary>
    /// True from the serve until the visitor is released, so one visitor cannot be served twice
    /// during the verdict.
    /// </summary>
    private bool _serving;

    void Update()
    {
        var mouse = Mouse.current;
        if (_serving || mouse == null || !mouse.leftButton.wasPressedThisFrame)
            return;
        if (cam == null)
            cam = Camera.main;
        if (cam == null)
            return;
        if (!Physics.Raycast(cam.ScreenPointToRay(mouse.position.ReadValue()), out RaycastHit hit, 100f, ~0, QueryTriggerInteraction.Ignore))
            return;
        // Only a hit on this object or one of its children counts. Trigger colliders are ignored
        // by the raycast.
        if (hit.transform == transform || hit.transform.IsChildOf(transform))
            Serve();
    }

    void Serve()
    {
        CafeRating rating = CafeRating.Instance;
        // With the rating lost, the glass is left untouched and nobody is charged.
        if (rating != null && !rating.CanServe)
        {
            Debug.Log("[ServeZone] Рейтинг потерян — кофе не отдаётся.");
            return;
        }

        NPC npc = VisitorQueue.Instance != null ? VisitorQueue.Instance.First : null;
        NPCOrder order = npc != null ? npc.GetComponent<NPCOrder>() : null;
        if (order == null || !order.HasOrder)
        {
            Debug.Log("[ServeZone] Некому отдавать: на точке 1 нет заказа.");
            return;
        }

        // The glass is evaluated before Clear below, which empties it.
        ServePayResult result = ServePay.Evaluate(glass, order.CurrentOrder, order.WaitSeconds, settings);
        Debug.Log(result.Report);
        if (MoneySystem.Instance != null)
            MoneySystem.Instance.Add(result.payout);
        if (!result.Exact && rating != null)
            rating.Penalize("напиток не по рецепту");
        if (glass != null)
            glass.Clear();

        // Пока посетитель показывает вердикт, терпение не убывает.
        PatienceTimer patience = npc.GetComponent<PatienceTimer>();
        if (patience != null)
            patience.Pause();
        order.ShowVerdict(result.ShortReport, verdictHold);

        var tutorial = FindFirstObjectByType<TutorialManager>();
        if (tutorial != null)
            tutorial.NotifyCoffeeServed();

        StartCoroutine(LeaveAfterVerdict(npc));
    }

    /// <summary>
    /// _serving is set inside the coroutine. It still takes effect during Serve, because the
    /// coroutine runs up to its first yield when started.
    /// </summary>
    IEnumerator LeaveAfterVerdict(NPC npc)
    {
        _serving = true;
        yield return new WaitForSeconds(verdictHold);
        npc.Release();
        _serving = false;
    }
}
