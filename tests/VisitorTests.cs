/*
 * Tests visitors end to end on scenes built by SceneTest. They cover pool copying and reuse, and
 * arrivals up to maxConcurrent with the queue moving up. They also cover the bubble's typed
 * greeting and order, patience running out, and serving a glass at the counter. Each test builds
 * its scene, advances frames with Run or RunUntil, and checks component state or positions.
 * Timings in the asserts depend on the short delays and fast typing that MakeVisitors sets.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The visitors: the pool and the queue, the order bubble, patience and serving.
public class VisitorTests : SceneTest
{
    /// <summary>
    /// Gathers every NPC in the scene, the prefab and its copies alike.
    /// </summary>
    static NPC[] AllVisitors() => Host.Objects.Select(o => o.GetComponent<NPC>()).Where(n => n != null).ToArray();

    [Fact]
    public void PoolCopiesTheVisitorAndHandsOutFreeOnesOnly()
    {
        // With maxConcurrent 0 the queue takes nobody, so all three pool members stay free for
        // Get.
        Visitors v = MakeVisitors(poolSize: 3, maxConcurrent: 0);
        Host.Step(Frame);
        NPC a = v.pool.Get(), b = v.pool.Get(), c = v.pool.Get();
        Assert.Equal(3, new[] { a, b, c }.Distinct().Count());
        // The prefab itself is one of the three; a fourth Get finds nothing free and returns null.
        Assert.Same(v.prefab, a);
        Assert.Null(v.pool.Get());
        // Each copy has its own bubble under its own transform but shares the scene's queue
        // points.
        Assert.True(b.GetComponent<NPCOrder>().TextMenu.IsChildOf(b.transform));
        Assert.Same(v.point1.transform, b.point1);

        // A released visitor becomes free again and is the next one handed out.
        v.pool.Release(b);
        Assert.Same(b, v.pool.Get());
    }

    [Fact]
    public void VisitorsArriveByThemselvesUpToMaxConcurrentAndMoveUpWhenOneLeaves()
    {
        Visitors v = MakeVisitors(poolSize: 3, maxConcurrent: 2);
        // Two separate sets of materials; the asserts expect the head to wear one from the second
        // set and the next visitor one from the first.
        Material[] first = { new Material(), new Material(), new Material() }, second = { new Material(), new Material(), new Material() };
        v.prefab.materials1 = first;
        v.prefab.materials2 = second;
        // Three seconds, or 180 frames, is enough for two visitors to arrive and reach their
        // points.
        Run(3f);
        NPC[] all = AllVisitors();
        Assert.Equal(2, v.queue.ActiveCount);
        Assert.Equal(2, v.pool.ActiveCount);
        NPC head = v.queue.First, next = all.Single(n => v.queue.IndexOf(n) == 1), idle = all.Single(n => v.queue.IndexOf(n) < 0);
        // The queue is full at two, so registering the idle third visitor is refused with -1.
        Assert.Equal(-1, v.queue.Register(idle));
        Assert.Equal(v.point1.transform.position, head.transform.position);
        Assert.Equal(v.point2.transform.position, next.transform.position);
        Assert.Contains(head.GetComponent<Renderer>().sharedMaterials[0], second);
        Assert.Contains(next.GetComponent<Renderer>().sharedMaterials[0], first);

        // Dell1 takes effect before any frame runs; next is First at once.
        new GameObject("Тест").AddComponent<TestDelNPC>().Dell1();
        Assert.Same(next, v.queue.First);
        // During these frames the new head walks to point1 and orders, and a visitor fills the
        // freed place so two are active again.
        Run(3f);
        Assert.Equal(v.point1.transform.position, next.transform.position);
        Assert.True(next.GetComponent<NPCOrder>().HasOrder);
        Assert.Equal(2, v.queue.ActiveCount);
    }

    [Fact]
    public void OrderBubbleSlidesInTypesTheGreetingThenTheOrderAndSlidesAway()
    {
        Visitors v = MakeVisitors(poolSize: 1, maxConcurrent: 1);
        var order = v.prefab.GetComponent<NPCOrder>();
        // The first non-empty text is a strict prefix of some greeting, which shows the text is
        // typed letter by letter. The bubble has moved to y = -60 by then.
        Assert.True(RunUntil(() => order.orderText.text.Length > 0));
        Assert.Equal(-60f, order.TextMenu.anchoredPosition.y);
        string typed = order.orderText.text;
        Assert.Contains(CoffeeDatabaseLoader.Database.greetings, g => g.StartsWith(typed) && g != typed);

        // The full greeting is shown while there is still no order; the order follows it.
        Assert.True(RunUntil(() => CoffeeDatabaseLoader.Database.greetings.Contains(order.orderText.text)));
        Assert.False(order.HasOrder);
        Assert.True(RunUntil(() => order.HasOrder));
        // About one second after the order begins, WaitSeconds reads between 0.9 and 1.1, and the
        // bubble names the drink.
        Run(1f);
        Assert.Contains(order.CurrentOrder.displayName, order.orderText.text);
        Assert.InRange(order.WaitSeconds, 0.9f, 1.1f);

        // Six seconds later the bubble is empty and back at y = 0, yet the visitor still holds its
        // order.
        Run(6f);
        Assert.Equal("", order.orderText.text);
        Assert.Equal(0f, order.TextMenu.anchoredPosition.y);
        Assert.True(order.HasOrder);
    }

    [Fact]
    public void PatienceRunningOutSendsTheVisitorAwayAndCostsAStar()
    {
        // The rating exists before any visitor, and the test expects one lost star to bring it to
        // 4.
        GameObject ratingObject = Make("Рейтинг");
        var rating = ratingObject.AddComponent<CafeRating>();
        Activate(ratingObject);
        Visitors v = MakeVisitors(poolSize: 1, maxConcurrent: 1, patience: 3f);
        var patience = v.prefab.GetComponent<PatienceTimer>();
        Assert.True(RunUntil(() => patience.IsRunning));
        Assert.Equal(v.point1.transform.position, v.prefab.transform.position);

        // With 3 s of patience, the star is lost within 3 s of the timer starting. The visitor is
        // then back at the spawn position with no order and a stopped timer.
        Assert.True(RunUntil(() => rating.Stars == 4, 3f));
        Assert.Equal(v.pool.SpawnPosition, v.prefab.transform.position);
        Assert.False(v.prefab.GetComponent<NPCOrder>().HasOrder);
        Assert.False(patience.IsRunning);
    }

    [Fact]
    public void AVisitorLeavingUnservedDropsItsOrderWhileAnotherOneOrders()
    {
        Visitors v = MakeVisitors(poolSize: 2, maxConcurrent: 2);
        Assert.True(RunUntil(() => v.queue.First != null && v.queue.First.GetComponent<NPCOrder>().HasOrder));
        NPC head = v.queue.First;
        NPCOrder order = head.GetComponent<NPCOrder>();
        // The second visitor is made to order by hand, so both hold an order when the head leaves.
        AllVisitors().Single(n => n != head).GetComponent<NPCOrder>().BeginOrder();

        // Release clears the head's order and text at once; one second later its bubble is back at
        // y = 0.
        head.Release();
        Assert.False(order.HasOrder);
        Assert.Equal("", order.orderText.text);
        Run(1f);
        Assert.Equal(0f, order.TextMenu.anchoredPosition.y);
        Assert.False(order.HasOrder);
    }

    sealed class Counter
    {
        public Glass glass;
        public GameObject zone;
        public MoneySystem money;
        public CafeRating rating;
        public NPCOrder order;
    }

    /// <summary>
    /// Builds a camera, a glass, a serve zone linked to that glass, a jar holding money and rating,
    /// and one visitor. It returns once that visitor has ordered.
    /// </summary>
    Counter MakeCounter(int startStars = 5)
    {
        MainCamera();
        var c = new Counter();
        GameObject glassObject = Make("Стакан", new Vector3(1f, 0f, 0f), Vector3.one * 0.2f);
        c.glass = glassObject.AddComponent<Glass>();
        c.zone = Make("Выдача", Vector3.zero, new Vector3(0.5f, 0.1f, 0.3f));
        c.zone.AddComponent<ServeZone>().glass = c.glass;
        GameObject jar = Make("Банка", new Vector3(-1f, 0f, 0f));
        c.money = jar.AddComponent<MoneySystem>();
        c.rating = jar.AddComponent<CafeRating>();
        c.rating.startStars = startStars;
        Activate(glassObject, c.zone, jar);
        c.order = MakeVisitors(poolSize: 1, maxConcurrent: 1).prefab.GetComponent<NPCOrder>();
        Assert.True(RunUntil(() => c.order.HasOrder));
        return c;
    }

    [Fact]
    public void ServingTheExactDrinkFastPaysDoubleAndAWrongOneCostsAStar()
    {
        Counter c = MakeCounter();
        CoffeeDefinition drink = c.order.CurrentOrder;
        // Exact coffee and milk served right away pay twice the price. The stars stay at 5, the
        // glass is emptied, and the bubble shows the amount with a leading plus.
        c.glass.Fill(drink.coffeeLiters, "Кофе");
        c.glass.Fill(drink.milkLiters, "Молоко");
        Click(c.zone);
        Assert.Equal(drink.price * 2, c.money.MoneyInt);
        Assert.Equal(5, c.rating.Stars);
        Assert.Equal(0f, c.glass.Liters);
        Assert.True(RunUntil(() => c.order.orderText.text.StartsWith("+" + drink.price * 2), 1f));

        // After the second click the money is unchanged. The visitor leaves within 5 s, and the
        // glass still holds its 0.1 l.
        c.glass.Fill(0.1f, "Кофе");
        Click(c.zone);
        Assert.Equal(drink.price * 2, c.money.MoneyInt);
        Assert.True(RunUntil(() => !c.order.HasOrder, 5f));
        Assert.Equal(0.1f, c.glass.Liters, 3);

        // The same visitor comes back from the pool and orders again.
        Assert.True(RunUntil(() => c.order.HasOrder));
        drink = c.order.CurrentOrder;
        int before = c.money.MoneyInt;
        // That 0.1 l of coffee plus 0.3 l of water pays between 1 and the price, and costs a star,
        // bringing the rating to 4.
        c.glass.Fill(0.3f, "Вода");
        Click(c.zone);
        Assert.Equal(4, c.rating.Stars);
        Assert.InRange(c.money.MoneyInt - before, 1, drink.price);
    }

    [Fact]
    public void ALostRatingServesNothing()
    {
        // Starting at one star, a click serves nothing: no money, the glass keeps its 0.2 l, and
        // the order stays open.
        Counter c = MakeCounter(startStars: 1);
        c.glass.Fill(0.2f, "Кофе");
        Click(c.zone);
        Assert.Equal(0, c.money.MoneyInt);
        Assert.Equal(0.2f, c.glass.Liters, 3);
        Assert.True(c.order.HasOrder);
    }
}
