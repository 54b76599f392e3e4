/*
 * These tests cover the tutorial, which advances from scene events and from Notify calls; the
 * settings menu, which pauses the game and keeps the volume in PlayerPrefs; and the whole program,
 * run from a command script while console output is captured. Scenes are built with the SceneTest
 * helpers. The settings test tears the scene down with Host.Clear and builds a fresh menu, so the
 * reading of the saved volume is checked as a new start would do it.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// The tutorial, the settings menu and the start.
public class MenuTests : SceneTest
{
    [Fact]
    public void TutorialGoesStepByStepAndHighlightsTheObjectOfEachStep()
    {
        MainCamera();
        GameObject pack = Make("Пачка", new Vector3(0f, 0.5f, 0f), Vector3.one * 0.2f);
        var packRenderer = pack.AddComponent<Renderer>();
        var packLook = new Material();
        packRenderer.sharedMaterials = new[] { packLook };
        GameObject stoveObject = Make("Плита", new Vector3(1f, -0.15f, 0f), new Vector3(0.4f, 0.1f, 0.4f));
        GameObject spot = Make("Конфорка", new Vector3(0f, 0.15f, 0f), new Vector3(0.2f, 0.16f, 0.2f), stoveObject);
        spot.GetComponent<BoxCollider>().isTrigger = true;
        var stove = stoveObject.AddComponent<Stove>();
        stove.brewSpot = spot.GetComponent<Collider>();
        stove.brewTime = 1f;
        GameObject turkaObject = Make("Турка", new Vector3(-1f, 0f, 0f), Vector3.one * 0.1f);
        var turka = turkaObject.AddComponent<TurkaData>();
        GameObject skills = Make("Скилы"), tablet = Make("Планшет"), serve = Make("Выдача");
        GameObject go = Make("Обучение");
        var tutorial = go.AddComponent<TutorialManager>();
        tutorial.tutorialText = (TextMeshProUGUI)Text("Подсказка");
        tutorial.coffeePack = pack;
        tutorial.turka = turkaObject;
        tutorial.stove = stoveObject;
        tutorial.serveZone = serve;
        tutorial.skillsPanel = skills;
        tutorial.recipesTablet = tablet;
        tutorial.turkaData = turka;
        tutorial.stoveScript = stove;
        tutorial.highlightMaterial = new Material();
        Activate(pack, stoveObject, turkaObject, skills, tablet, serve, go);
        // The skills panel, the recipes tablet and the serving zone all start hidden. The tutorial
        // reveals them at later steps.
        Assert.False(skills.activeSelf || tablet.activeSelf || serve.activeSelf);

        Host.Step(Frame);
        Assert.Equal(TutorialManager.Step.GrabCoffeePack, tutorial.CurrentStep);
        Assert.StartsWith("Наполните турку кофе.", tutorial.tutorialText.text);
        // The current step's object has its first shared material replaced by the highlight
        // material.
        Assert.Same(tutorial.highlightMaterial, packRenderer.sharedMaterials[0]);
        PointAt(pack);
        Mouse.current.leftButton.Press();
        // A grab held for one second is not yet enough to advance, but 1.6 seconds is. Leaving the
        // step puts the pack's own material back.
        Run(1f);
        Assert.Equal(TutorialManager.Step.GrabCoffeePack, tutorial.CurrentStep);
        Run(0.6f);
        Assert.Equal(TutorialManager.Step.HoldEOverTurka, tutorial.CurrentStep);
        Assert.Same(packLook, packRenderer.sharedMaterials[0]);
        Mouse.current.leftButton.Release();

        // Filling the turka completes the HoldEOverTurka step, even though no pour happened.
        turka.AddIngredient("coffee");
        turka.AddLiters(0.3f);
        Host.Step(Frame);
        Assert.Equal(TutorialManager.Step.PutTurkaOnStove, tutorial.CurrentStep);
        // Placing the turka on the burner's trigger advances the step.
        turkaObject.transform.position = spot.transform.position;
        Host.Step(Frame);
        Assert.Equal(TutorialManager.Step.TurnOnStove, tutorial.CurrentStep);
        Click(stoveObject);
        Host.Step(Frame);
        Assert.Equal(TutorialManager.Step.WaitBrewing, tutorial.CurrentStep);
        // This notice arrives during WaitBrewing. After brewing ends, the step is MakeRecipe, not
        // further ahead.
        tutorial.NotifyRecipeMade();
        Run(4.5f);
        Assert.Equal(TutorialManager.Step.MakeRecipe, tutorial.CurrentStep);
        Assert.True(skills.activeSelf && tablet.activeSelf);

        // A served notice during MakeRecipe does not advance. Only NotifyRecipeMade moves on and
        // reveals the serving zone.
        tutorial.NotifyCoffeeServed();
        tutorial.NotifyRecipeMade();
        Assert.Equal(TutorialManager.Step.ServeCoffee, tutorial.CurrentStep);
        Assert.True(serve.activeSelf);
        tutorial.NotifyCoffeeServed();
        Assert.Equal(TutorialManager.Step.Done, tutorial.CurrentStep);
        Assert.Equal("Обучение завершено! Удачи!", tutorial.tutorialText.text);
    }

    static (SettingsMenu, Scrollbar, TMP_Text, GameObject) MakeMenu()
    {
        GameObject go = Make("Настройки");
        GameObject menu = Make("Меню", default, null, go);
        GameObject volume = Make("Громкость", default, null, Make("Панель", default, null, menu));
        var bar = Make("Ползунок", default, null, volume).AddComponent<Scrollbar>();
        TMP_Text label = Text("Значение", volume);
        var settings = go.AddComponent<SettingsMenu>();
        Activate(go);
        return (settings, bar, label, menu);
    }

    [Fact]
    public void SettingsMenuPausesTheGameAndSavesTheVolumeForTheNextStart()
    {
        // Deleting the prefs file first means that no saved volume exists.
        File.Delete(Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt"));
        GameObject game = Make("Камера");
        var look = game.AddComponent<MouseLookCamera>();
        var skills = game.AddComponent<SkillBar>();
        Activate(game);
        var (settings, bar, label, menu) = MakeMenu();
        // With nothing saved, the volume defaults to 0.8, shown on the bar and as "80%", and the
        // menu starts closed.
        Assert.Equal(0.8f, AudioListener.volume, 3);
        Assert.Equal(0.8f, bar.value, 3);
        Assert.Equal("80%", label.text);
        Assert.False(menu.activeSelf);

        Tap(Keyboard.current.escapeKey);
        Assert.True(SettingsMenu.IsOpen);
        Assert.True(menu.activeSelf);
        // Opening the menu stops time and disables the camera look and the skill bar. Closing it
        // undoes both.
        Assert.Equal(0f, Time.timeScale);
        Assert.False(look.enabled || skills.enabled);
        settings.OnVolumeChanged(0.3f);
        Assert.Equal("30%", label.text);
        Tap(Keyboard.current.escapeKey);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(look.enabled && skills.enabled);

        // Exiting quits through Host, which writes PlayerPrefs. The rebuilt menu then reads 0.3
        // back.
        settings.OnExitClick();
        Assert.True(Host.HasQuit);
        Host.Clear();
        (settings, bar, label, menu) = MakeMenu();
        Assert.Equal(0.3f, AudioListener.volume, 3);
        Assert.Equal("30%", label.text);
    }

    [Fact]
    public void SettingsMenuWithoutItsObjectsSwitchesItselfOff()
    {
        GameObject go = Make("Настройки");
        var settings = go.AddComponent<SettingsMenu>();
        Activate(go);
        // Without its child objects the menu disables itself, so Escape no longer pauses the game.
        Assert.False(settings.enabled);
        Tap(Keyboard.current.escapeKey);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TheStartPlaysTheTutorialThroughAndPaysIntoTheTipJar()
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is swapped for a buffer so the log can be searched. The finally block
        // restores it even if Run throws.
        Console.SetOut(output);
        try
        {
            // The program runs the tutorial.txt command script from beside the binaries to its
            // end, where it quits.
            Program.Run(new StringReader(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tutorial.txt"))));
        }
        finally { Console.SetOut(console); }
        string log = output.ToString();
        Assert.Contains("[Stove] Готово: Кофе.", log);
        Assert.Contains("совпадение: 1-в-1", log);
        Assert.Contains("Обучение/Подсказка: Обучение завершено! Удачи!", log);
        Assert.Contains("Плашка: банка чаевых\n    накоплено: 180", log);
        Assert.True(Host.HasQuit);
    }
}
