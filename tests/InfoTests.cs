/*
 * Each test builds a small scene with the SceneTest helpers (Make, Activate, PointAt, Host.Step),
 * then checks the text that a plate component produces, either by calling Build directly or by
 * reading a TextMeshProUGUI after a frame. Components are wired by setting their public fields
 * before Activate. The last two tests cover how a MouseFollower3D claims a text, so that
 * ObjectInfo and DebugTurkaInfo stop writing to it.
 */
using TMPro;
using UnityEngine;
using Xunit;

// The info plates, the hover plate and the debug overlay.
public class InfoTests : SceneTest
{
    [Fact]
    public void PlatesDescribeTheTurkaTheStoveTheGlassAndTheTipJar()
    {
        GameObject turkaObject = Make("Турка");
        var turka = turkaObject.AddComponent<TurkaData>();
        var turkaInfo = turkaObject.AddComponent<ObjectInfo>();
        turkaInfo.turka = true;
        GameObject stoveObject = Make("Плита");
        stoveObject.AddComponent<Stove>();
        var stoveInfo = stoveObject.AddComponent<ObjectInfo>();
        stoveInfo.plita = true;
        GameObject glassObject = Make("Стакан");
        var glass = glassObject.AddComponent<Glass>();
        var glassInfo = glassObject.AddComponent<GlassInfoPlate>();
        GameObject jar = Make("Банка");
        var jarInfo = jar.AddComponent<ObjectInfo>();
        jarInfo.banka = true;
        Activate(turkaObject, stoveObject, glassObject, jar);

        // With nothing added, the turka plate shows the "(пусто)" placeholder and a 0.0 of 1.0
        // litre capacity, so this turka's maxLiters starts at 1.
        Assert.Equal("турка:\nнаполнено: (пусто)\nсостояние: пуста\nколичество: 0.0л (мах 1.0)", turkaInfo.Build());
        turka.AddIngredient("coffee");
        turka.AddLiters(0.5f);
        // Brew is never called here, yet a turka holding coffee and water already reads "варится".
        Assert.Contains("состояние: варится", turkaInfo.Build());
        // A stove with no turka on it reduces to the bare placeholder, with no heading line.
        Assert.Equal("(пусто)", stoveInfo.Build());
        Assert.Equal("банка чаевых\nнакоплено: 0", jarInfo.Build());

        // The MoneySystem is added after the plate exists and Build still finds it. The sum 1234.4
        // prints as a whole number with a comma thousands separator.
        jar.AddComponent<MoneySystem>().Add(1234.4f);
        Assert.Equal("банка чаевых\nнакоплено: 1,234", jarInfo.Build());
        glass.Fill(0.1f, "Кофе");
        // The glass plate lists the object name, each content with its litres, and then the
        // right-click hint.
        Assert.Equal("Стакан\nКофе 0.1л\nПКМ — вылить содержимое", glassInfo.Build());
    }

    [Fact]
    public void HoverPlateShowsThePlateUnderThePointerAndHidesOverNothing()
    {
        MainCamera();
        GameObject glassObject = Make("Стакан", Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f));
        glassObject.AddComponent<Glass>().Fill(0.2f, "Кофе");
        glassObject.AddComponent<GlassInfoPlate>();
        GameObject wall = Make("Стена", new Vector3(2f, 0f, 0f), Vector3.one * 0.5f);
        GameObject plate = Make("Плашка");
        var text = plate.AddComponent<TextMeshProUGUI>();
        var follower = plate.AddComponent<MouseFollower3D>();
        follower.text = text;
        var ownInfo = plate.AddComponent<ObjectInfo>();
        ownInfo.text = text;
        ownInfo.updateTextEachFrame = true;
        ownInfo.banka = true;
        Activate(glassObject, wall, plate);

        PointAt(glassObject);
        // One frame lets the follower find the glass under the pointer, enable the text and write
        // that glass's plate into it.
        Host.Step(Frame);
        Assert.True(text.isActiveAndEnabled);
        Assert.True(MouseFollower3D.IsDriven(text));
        // The plate's own ObjectInfo is set to rewrite the jar text every frame, but the driven
        // text still holds the glass summary.
        Assert.StartsWith("Стакан\nКофе 0.2л", text.text);
        Assert.Equal(0f, text.transform.position.x, 3);

        PointAt(wall);
        Host.Step(Frame);
        // Over an object with no plate, the follower disables the text instead of leaving the old
        // content.
        Assert.False(text.enabled);

        follower.enabled = false;
        // Disabling the follower releases its claim on the text.
        Assert.False(MouseFollower3D.IsDriven(text));
    }

    [Fact]
    public void DebugOverlayReportsTheKitchenAndLeavesADrivenTextAlone()
    {
        MainCamera();
        GameObject go = Make("Отладка");
        var text = go.AddComponent<TextMeshProUGUI>();
        var turka = go.AddComponent<TurkaData>();
        var debug = go.AddComponent<DebugTurkaInfo>();
        debug.text = text;
        debug.turka = turka;
        debug.consoleLogInterval = 0f;
        Activate(go);
        Host.Step(Frame);
        Assert.Contains("Плита: не назначена", text.text);
        // The turka line's format: ingredient, brewed yes/no, litres with two decimals over the
        // one-decimal maximum, cups, and whether it is empty.
        Assert.Contains("Турка: ингредиент=(пусто), сварено=нет, литры=0.00/1.0, чашек=0, пустая=да", text.text);
        Assert.Contains("Стакан: НЕ НАЗНАЧЕН!", text.text);

        var follower = go.AddComponent<MouseFollower3D>();
        follower.text = text;
        text.text = "чужой";
        Host.Step(Frame);
        // Once a follower drives the text, the overlay no longer overwrites it, so the foreign
        // value survives a frame.
        Assert.Equal("чужой", text.text);
    }
}
