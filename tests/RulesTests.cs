/*
 * These tests check the game rules: CafeRating's stars, PatienceTimer's speed tiers and expiry,
 * ServePay's payout from recipe match and wait time, and the random picks of the coffee database
 * loader. Rating and patience run in a scene. ServePay is called directly, either with raw litres
 * or with a Glass. The database test repeats random picks 50 times so that the allowed and
 * excluded choices show up.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The star rating, the visitors' patience, the pay and the coffee database.
public class RulesTests : SceneTest
{
    [Fact]
    public void RatingLosesStarsAndIsLostAtOneStar()
    {
        GameObject go = Make("Рейтинг");
        var stars = Enumerable.Range(1, 5).Select(i => Make("Звезда" + i, default, null, go)).ToArray();
        var graphics = stars.Select(s => s.AddComponent<Graphic>()).ToArray();
        // The fifth star is hidden before Activate, and the rating reactivates it.
        stars[4].SetActive(false);
        var rating = go.AddComponent<CafeRating>();
        rating.stars = stars;
        Activate(go);
        Assert.Same(rating, CafeRating.Instance);
        Assert.Equal(5, rating.Stars);
        Assert.True(stars[4].activeSelf);

        // Each penalty removes penaltyStars stars (one by default) and recolours them from the
        // last star down.
        rating.Penalize("раз");
        Assert.Equal(4, rating.Stars);
        Assert.Equal(rating.offColor, graphics[4].color);
        Assert.Equal(rating.onColor, graphics[3].color);
        // A penalty of 5 from 4 stars stops at 1, not 0. At one star the game is lost and serving
        // is refused.
        rating.penaltyStars = 5;
        rating.Penalize("два");
        Assert.Equal(1, rating.Stars);
        Assert.True(rating.IsLost);
        Assert.False(rating.CanServe);
        Assert.Equal(rating.onColor, graphics[0].color);
        Assert.Equal(rating.offColor, graphics[1].color);

        // Restoring two stars from 1 gives 3 and allows serving again.
        rating.Restore(2);
        Assert.Equal(3, rating.Stars);
        Assert.True(rating.CanServe);
    }

    [Fact]
    public void PatienceDropsSlowThenNormalThenFastAndExpiresOnce()
    {
        GameObject go = Make("Посетитель");
        var timer = go.AddComponent<PatienceTimer>();
        Activate(go);
        int expired = 0;
        timer.onExpired += () => expired++;
        timer.Restart();

        // The timer starts at 30 s, as the paused check below shows. Its drain rate goes from 0.5
        // to 1 to 2 as Remaining falls.
        Run(11f);
        Assert.Equal(25f, timer.Remaining);
        Assert.Equal(0.5f, timer.CurrentMultiplier);
        Run(8.5f);
        Assert.Equal(17f, timer.Remaining);
        Assert.Equal(1f, timer.CurrentMultiplier);
        Run(8.75f);
        Assert.Equal(6f, timer.Remaining);
        Assert.Equal(2f, timer.CurrentMultiplier);
        // On expiry the timer stops and fires onExpired exactly once.
        Run(3f);
        Assert.True(timer.IsExpired);
        Assert.False(timer.IsRunning);
        Assert.Equal(1, expired);

        // Resume does not revive an expired timer. Only Restart does, and a paused timer keeps its
        // full 30 s.
        timer.Resume();
        Assert.False(timer.IsRunning);
        timer.Restart();
        timer.Pause();
        Run(5f);
        Assert.Equal(30f, timer.Remaining);
    }

    static readonly CoffeeDefinition Cappuccino = new CoffeeDefinition { displayName = "Капучино", price = 90, coffeeLiters = 0.1f, milkLiters = 0.2f };

    [Fact]
    public void PayFollowsTheWaitTiersAndTheRecipeMatch()
    {
        var settings = new ServePaySettings();
        // Off by 0.02 L in each liquid still counts as exact. A wait of 8 s earns x2, so 90 × 1 ×
        // 2 = 180.
        ServePayResult fast = ServePay.Evaluate(Cappuccino, 0.12f, 0.18f, 8f, settings);
        Assert.True(fast.Exact);
        Assert.Equal(180f, fast.payout);
        Assert.Equal("+180 · Капучино 1-в-1 · 8с x2.0", fast.ShortReport);

        // Half the milk is a mismatch worth 0.5, and a 12 s wait earns 1.0: 90 × 0.5 × 1.0 = 45.
        ServePayResult wrong = ServePay.Evaluate(Cappuccino, 0.1f, 0.1f, 12f, settings);
        Assert.False(wrong.Exact);
        Assert.Equal(45f, wrong.payout);
        Assert.Equal("молоко 0.10 вместо 0.20", wrong.MismatchReason());
        Assert.Contains("выплата: 90 x 0.50 x 1.00 = 45", wrong.Report);

        // In the default tiers, waits of 20 s and 40 s both pay half.
        Assert.Equal(0.5f, settings.MultiplierFor(20f));
        Assert.Equal(0.5f, settings.MultiplierFor(40f));
        // The tiers are not taken in array order: 2 s picks the 5 s tier, whose −1 is clamped to
        // 0, and 99 s gets the 30 s tier's 3.
        settings.tiers = new[] { new ServePayTier { seconds = 30f, multiplier = 3f }, new ServePayTier { seconds = 5f, multiplier = -1f } };
        Assert.Equal(0f, settings.MultiplierFor(2f));
        Assert.Equal(3f, settings.MultiplierFor(99f));
        settings.tiers = null;
        // With no tiers, the multiplier is 1.
        Assert.Equal(1f, settings.MultiplierFor(99f));

        settings.payOnServe = false;
        // With payOnServe off, even a perfect serve pays nothing.
        Assert.Equal(0f, ServePay.Evaluate(Cappuccino, 0.1f, 0.2f, 1f, settings).payout);
        // A missing drink and missing settings give an exact result that pays 0.
        ServePayResult none = ServePay.Evaluate(null, 0f, 0f, 1f, null);
        Assert.True(none.Exact);
        Assert.Equal(0f, none.payout);
    }

    [Fact]
    public void PayCountsTheGlassByItsCoffeeAndMilk()
    {
        GameObject go = Make("Стакан");
        var glass = go.AddComponent<Glass>();
        Activate(go);
        glass.Fill(0.1f, "Кофе");
        glass.Fill(0.2f, "Молоко");
        // Water is left out of the count, so 0.1 L of coffee and 0.2 L of milk still match.
        glass.Fill(0.1f, "Вода");
        Assert.True(ServePay.Evaluate(glass, Cappuccino, 1f, null).Exact);
        // Liquid under a mixed name breaks the match.
        glass.Fill(0.1f, "Кофе с молоком");
        Assert.False(ServePay.Evaluate(glass, Cappuccino, 1f, null).Exact);
    }

    [Fact]
    public void CoffeeDatabasePicksUnlockedDrinksGreetingsAndOrderPhrases()
    {
        CoffeeDatabase db = CoffeeDatabaseLoader.Database;
        Assert.NotNull(db);
        Assert.NotEmpty(BrewDatabaseLoader.Database.recipes);
        for (int i = 0; i < 50; i++)
        {
            // Level 1 never yields a level-2 drink. A greeting comes from the list, and the order
            // phrase has its placeholder filled with the drink name.
            Assert.NotEqual(2, CoffeeDatabaseLoader.PickRandomCoffee(1).unlockLevel);
            Assert.Contains(CoffeeDatabaseLoader.PickRandomGreeting(), db.greetings);
            string phrase = CoffeeDatabaseLoader.PickRandomOrderPhrase("Латте");
            Assert.Contains("Латте", phrase);
            Assert.DoesNotContain("{", phrase);
        }
        // Level 0 does include level-2 drinks among fifty picks.
        Assert.Contains(Enumerable.Range(0, 50).Select(_ => CoffeeDatabaseLoader.PickRandomCoffee(0)), c => c.unlockLevel == 2);
        foreach (var c in db.coffees)
            Assert.Equal(0f, (c.coffeeLiters + c.milkLiters) * 10f % 1f, 3);
    }
}
