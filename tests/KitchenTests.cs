/*
 * These tests drive the kitchen through simulated input. Mouse and keyboard presses are held
 * across Run(seconds) or sent as Tap, and the tests check the state of the pack, turka, stove,
 * skill bar and glass. MakeTurka, MakePack, MakeStove and MakeSkills place objects at fixed
 * positions so that raycasts and trigger overlaps hit what each test expects. Objects must be
 * activated before their data is changed: MakeTurka adds liquid only after Activate.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The pack, the turka, the stove, the skills and the glass.
public class KitchenTests : SceneTest
{
    /// <summary>
    /// The ingredient is added before the liters, and both are added after Activate. The default
    /// (null, 0) gives an empty turka.
    /// </summary>
    TurkaData MakeTurka(Vector3 position, float liters = 0f, string ingredient = null)
    {
        GameObject go = Make("Турка", position, new Vector3(0.12f, 0.15f, 0.12f));
        var turka = go.AddComponent<TurkaData>();
        Activate(go);
        turka.AddIngredient(ingredient);
        turka.AddLiters(liters);
        return turka;
    }

    // The pack stands 0.4 above the turka; its edge is turned so that the tilted pack's ray goes straight down.
    CoffeePack MakePack(Vector3 turkaPosition, TurkaData turka = null)
    {
        GameObject go = Make("Пачка", turkaPosition + new Vector3(0f, 0.4f, 0f), new Vector3(0.12f, 0.2f, 0.08f));
        GameObject edge = Make("Край", new Vector3(0f, 0.1f, -0.1f), null, go);
        edge.transform.localRotation = Quaternion.Euler(-60f, 0f, 0f);
        // The effect child sits at the pack's origin, and the pouring tests check only whether it
        // is active.
        GameObject effect = Make("Струя", default, null, go);
        var pack = go.AddComponent<CoffeePack>();
        pack.raycastOrigin = edge.transform;
        pack.pourEffect = effect;
        pack.turka = turka;
        // Turned off so the pack does not print to the console during runs.
        pack.debugLogs = false;
        Activate(go);
        return pack;
    }

    [Fact]
    public void PackPoursIntoTheTurkaUnderItWhileHeld()
    {
        MainCamera();
        TurkaData turka = MakeTurka(Vector3.zero);
        CoffeePack pack = MakePack(Vector3.zero);
        PointAt(pack.gameObject);
        // A pour needs both a left-button grab that starts on the pack and a held E key.
        Mouse.current.leftButton.Press();
        Keyboard.current.eKey.Press();

        // Tilting takes time. After half a second the pack is tilted, but nothing flows yet.
        Run(0.5f);
        Assert.True(pack.IsTilted);
        Assert.False(pack.IsPouring);
        Assert.Equal(0f, turka.Liters);

        Run(1f);
        Assert.True(pack.IsPouring);
        Assert.True(pack.pourEffect.activeSelf);
        Assert.Equal("coffee", turka.Ingredient);
        // After another second the turka holds coffee. The 0.2 to 0.3 range allows for frame
        // timing in the pour rate.
        Assert.InRange(turka.Liters, 0.2f, 0.3f);

        Keyboard.current.eKey.Release();
        Run(0.5f);
        Assert.False(pack.IsPouring);
        Assert.False(pack.pourEffect.activeSelf);
        // Releasing E stops the flow and the effect, and within half a second the pack is back at
        // its rest rotation.
        Assert.Equal(Quaternion.identity, pack.transform.localRotation);
    }

    [Fact]
    public void PackPoursNothingWithoutAGrabOnItOrWithoutATurkaUnderIt()
    {
        MainCamera();
        GameObject elsewhere = Make("Стена", new Vector3(2f, 0f, 0f), Vector3.one);
        Activate(elsewhere);
        TurkaData turka = MakeTurka(Vector3.zero);
        CoffeePack pack = MakePack(Vector3.zero);
        PointAt(elsewhere);
        Mouse.current.leftButton.Press();
        Keyboard.current.eKey.Press();
        Run(2f);
        // The press began over the wall, so holding it never counts as a grab on the pack.
        Assert.False(pack.IsGrabOnPack);
        Assert.False(pack.IsTilted);

        // Held on the pack, but the turka is away: the pour runs and neither fills nor shows its effect.
        Mouse.current.leftButton.Release();
        // One frame with the button up ends the old press, so the next press starts a new grab.
        Host.Step(Frame);
        // Three units below is out of the pour ray's reach.
        turka.transform.position = new Vector3(0f, -3f, 0f);
        PointAt(pack.gameObject);
        Mouse.current.leftButton.Press();
        Run(2f);
        Assert.True(pack.IsPouring);
        Assert.False(pack.pourEffect.activeSelf);
        Assert.Equal(0f, turka.Liters);
    }

    [Fact]
    public void PackFillsOnlyUpToMaxAndRefusesABrewedTurkaUntilItIsEmpty()
    {
        MainCamera();
        TurkaData turka = MakeTurka(Vector3.zero, 0.9f, "coffee");
        CoffeePack pack = MakePack(Vector3.zero);
        PointAt(pack.gameObject);
        Mouse.current.leftButton.Press();
        Keyboard.current.eKey.Press();
        Run(2f);
        // From 0.9 L, two seconds of pouring stop at maxLiters instead of overflowing.
        Assert.Equal(turka.maxLiters, turka.Liters, 4);

        turka.Brew();
        // A brewed turka refuses fresh coffee. After half is taken out, the pour adds nothing and
        // it stays brewed.
        turka.TakeOutLiters(0.5f);
        Run(1f);
        Assert.Equal(0.5f, turka.Liters, 4);
        Assert.True(turka.IsBrewed);

        // Taking out more than it holds empties the brewed turka. It stops being brewed, so the
        // pack, still pouring, refills it with plain coffee.
        turka.TakeOutLiters(1f);
        Run(0.5f);
        Assert.False(turka.IsBrewed);
        Assert.Equal("coffee", turka.Ingredient);
        Assert.True(turka.Liters > 0f);
    }

    [Fact]
    public void TurkaJoinsNamesCountsCupsAndBrewsOnlyWhatTheRecipeFileKnows()
    {
        // The 1.2 L asked for is capped at the 1 L maximum.
        TurkaData turka = MakeTurka(Vector3.zero, 1.2f, "coffee");
        // Adding an ingredient that is already there changes nothing, and a new one is joined with
        // " + ".
        turka.AddIngredient("coffee");
        turka.AddIngredient("сахар");
        Assert.Equal("coffee + сахар", turka.Ingredient);
        Assert.Equal(1f, turka.Liters);
        // A full litre counts as two cups.
        Assert.Equal(2, turka.CupsAvailable);
        // The recipe file knows no such mix, so Brew keeps the name unchanged but still marks the
        // turka brewed. Compare the stove test, where "coffee" becomes "Кофе".
        turka.Brew();
        Assert.Equal("coffee + сахар", turka.Ingredient);
        Assert.True(turka.IsBrewed);

        turka.ClearTurka();
        Assert.True(turka.IsEmpty);
        // An empty turka gives back nothing, whatever amount is asked for.
        Assert.Equal(0f, turka.TakeOutLiters(0.1f));
    }

    Stove MakeStove(out GameObject spot)
    {
        GameObject go = Make("Плита", new Vector3(0f, -0.15f, 0f), new Vector3(0.4f, 0.1f, 0.4f));
        // The burner is a trigger child above the stove body, sized so that a turka at the origin
        // lies inside it.
        spot = Make("Конфорка", new Vector3(0f, 0.15f, 0f), new Vector3(0.2f, 0.16f, 0.2f), go);
        spot.GetComponent<BoxCollider>().isTrigger = true;
        var stove = go.AddComponent<Stove>();
        stove.brewSpot = spot.GetComponent<Collider>();
        // One second of waiting before brewing starts, then two seconds of brewing.
        stove.startDelay = 1f;
        stove.brewTime = 2f;
        Activate(go);
        return stove;
    }

    [Fact]
    public void StoveTurnedOnBrewsTheTurkaByTheRecipeFileAndSwitchesOff()
    {
        MainCamera();
        TurkaData turka = MakeTurka(Vector3.zero, 0.5f, "coffee");
        Stove stove = MakeStove(out _);

        Click(stove.gameObject);
        Assert.True(stove.IsOn);
        Assert.True(stove.IsWaitingForTurka);
        Assert.Same(turka, stove.CurrentTurka);
        // At 1.1 s, brewing has run for about 0.1 s of its 2 s, so the remaining time falls
        // between 1.5 and 2.
        Run(1.1f);
        Assert.True(stove.IsBrewing);
        Assert.InRange(stove.TimerRemaining, 1.5f, 2f);

        Run(2f);
        Assert.True(turka.IsBrewed);
        // The recipe file renames "coffee" to "Кофе", and the glass then recognises the result as
        // coffee.
        Assert.Equal("Кофе", turka.Ingredient);
        Assert.True(Glass.IngredientIsCoffee(turka.Ingredient));
        // The stove switches itself off when the brew ends.
        Assert.False(stove.IsOn);
    }

    [Fact]
    public void StoveWaitsAgainWhenTheTurkaIsTakenAwayAndTakesNoEmptyTurka()
    {
        MainCamera();
        TurkaData turka = MakeTurka(Vector3.zero);
        Stove stove = MakeStove(out _);
        Click(stove.gameObject);
        Run(2f);
        // An empty turka on the burner is not taken, and the stove keeps waiting.
        Assert.Null(stove.CurrentTurka);
        Assert.True(stove.IsWaitingForTurka);

        turka.AddLiters(0.5f);
        Run(1.5f);
        Assert.True(stove.IsBrewing);
        // Moving the turka off the burner stops brewing at once. The stove drops the turka and
        // goes back to waiting.
        turka.transform.position = new Vector3(3f, 0f, 0f);
        Host.Step(Frame);
        Assert.False(stove.IsBrewing);
        Assert.True(stove.IsWaitingForTurka);
        Assert.Null(stove.CurrentTurka);

        // A second click turns the stove off, and the turka, taken away mid-brew, is not brewed.
        Click(stove.gameObject);
        Assert.False(stove.IsOn);
        Assert.False(turka.IsBrewed);
    }

    (SkillBar, TurkaData, Glass, MilkCartonData) MakeSkills()
    {
        // The turka stands far from the scene objects and is brewed with 0.5 L, so key 1 may draw
        // coffee from it.
        TurkaData turka = MakeTurka(new Vector3(5f, 0f, 0f), 0.5f, "coffee");
        turka.Brew();
        GameObject go = Make("Скилы");
        var glass = go.AddComponent<Glass>();
        var milk = go.AddComponent<MilkCartonData>();
        var bar = go.AddComponent<SkillBar>();
        bar.turka = turka;
        bar.glass = glass;
        bar.milk = milk;
        Activate(go);
        return (bar, turka, glass, milk);
    }

    [Fact]
    public void SkillsPourCoffeeMilkAndIceIntoTheGlass()
    {
        var (bar, turka, glass, milk) = MakeSkills();
        var kb = Keyboard.current;
        // Half-second gaps let each pour finish, since a key pressed during a pour is ignored.
        Tap(kb.digit1Key);
        Run(0.5f);
        Tap(kb.digit2Key);
        Run(0.5f);
        Tap(kb.digit2Key);
        Run(0.5f);
        Tap(kb.digit3Key);

        Assert.Equal(0.1f, glass.CoffeeLiters, 3);
        Assert.Equal(0.2f, glass.MilkLiters, 3);
        Assert.True(glass.HasIce);
        // Ice is tracked by HasIce and does not appear in the ingredient name.
        Assert.Equal("Кофе + Молоко", glass.Ingredient);
        // Key 1 poured 0.1 L from the turka, and two presses of key 2 took 0.2 L from the milk
        // carton, which started at 1 L.
        Assert.Equal(0.4f, turka.Liters, 3);
        Assert.Equal(0.8f, milk.Liters, 3);
    }

    [Fact]
    public void SkillsPourNoUnbrewedCoffeeNothingPastTheRimAndOneAtATime()
    {
        var (bar, turka, glass, milk) = MakeSkills();
        var kb = Keyboard.current;
        Tap(kb.digit2Key);
        // This second tap comes while the first milk pour is still running, so only 0.1 L lands.
        Tap(kb.digit2Key);
        Run(0.5f);
        Assert.Equal(0.1f, glass.MilkLiters, 3);

        glass.Fill(0.35f, "Вода");
        // The 0.35 L of water plus 0.1 L of milk leave room for only 0.05 L more before the 0.5 L
        // rim: 0.1 + 0.05 = 0.15 L of milk.
        Tap(kb.digit2Key);
        Run(0.5f);
        Assert.Equal(0.5f, glass.Liters, 3);
        Assert.Equal(0.15f, glass.MilkLiters, 3);

        glass.Clear();
        turka.ClearTurka();
        turka.AddLiters(0.5f);
        // Fresh, unbrewed coffee is not poured, and the turka keeps all 0.5 L.
        Tap(kb.digit1Key);
        Run(0.5f);
        Assert.Equal(0f, glass.Liters);
        Assert.Equal(0.5f, turka.Liters);
    }

    [Fact]
    public void GlassSummaryListsContentsAndARightClickOnItEmptiesIt()
    {
        MainCamera();
        GameObject go = Make("Стакан", Vector3.zero, new Vector3(0.1f, 0.12f, 0.1f));
        var glass = go.AddComponent<Glass>();
        GameObject other = Make("Другое", new Vector3(1f, 0f, 0f), Vector3.one * 0.2f);
        Activate(go, other);

        Assert.Equal("(пусто)", glass.BuildContentsSummary());
        // Fill returns true and sums each ingredient, listed in the order it first appeared. The
        // last 0.3 L of milk finds only 0.1 L of room, so the total is 0.5 L and milk is 0.1 + 0.1
        // = 0.2. The line breaks may come as CR LF, hence the Replace.
        Assert.True(glass.Fill(0.2f, "Кофе"));
        glass.Fill(0.1f, "Молоко");
        glass.Fill(0.1f, "Кофе");
        glass.AddIce();
        Assert.True(glass.Fill(0.3f, "Молоко"));
        Assert.Equal(0.5f, glass.Liters, 4);
        Assert.Equal("Кофе 0.3л\nМолоко 0.2л\nлёд", glass.BuildContentsSummary().Replace("\r", ""));

        // A right click on another object leaves the glass alone. A right click on the glass
        // empties its liquid and its ice.
        Click(other, right: true);
        Assert.Equal(0.5f, glass.Liters, 4);
        Click(go, right: true);
        Assert.Equal(0f, glass.Liters);
        Assert.False(glass.HasIce);
        Assert.Equal("(пусто)", glass.BuildContentsSummary());
    }
}
