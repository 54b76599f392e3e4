// The host of the café scripts: it does the engine's part and no more. It builds the scene in code,
// as the editor's scene would hold it, runs frames at a fixed step and reads the player's devices
// and the editor's UI events from standard input, one command a line (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Length of one frame in seconds. A wait converts its seconds to whole frames of this length,
    /// so "wait 0.5" runs round(0.5 / (1/60)) = 30 frames and "wait 1.5" runs 90.
    /// </summary>
    const float FrameStep = 1f / 60f;
    /// <summary>
    /// Top-level objects made by Make during BuildScene. They stay inactive until the last line of
    /// BuildScene switches them all on in creation order.
    /// </summary>
    static readonly List<GameObject> Roots = new List<GameObject>();

    public static void Main() => Run(Console.In);

    /// <summary>
    /// Starts from an empty host, builds the scene, then handles one command per line until input
    /// ends or the scene quits. A failing command prints its error and the next line is still read.
    /// </summary>
    public static void Run(TextReader input)
    {
        // Host.Clear removes the objects of any earlier run and resets time and input. Roots must
        // be emptied as well, because Make appends to it and BuildScene activates everything in
        // the list.
        Host.Clear();
        Roots.Clear();
        // A fixed seed, so that a run of the same input goes the same way (visitors' orders included).
        UnityEngine.Random.InitState(4);
        BuildScene();

        // Remembered across commands. Every frame of a wait aims the mouse at this object again,
        // so the pointer keeps following its screen position while the camera turns.
        Transform pointed = null;
        string line;
        while (!Host.HasQuit && (line = input.ReadLine()) != null)
        {
            // Repeated spaces are dropped by RemoveEmptyEntries. Blank lines and lines whose first
            // word starts with # are skipped.
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            try
            {
                switch (w[0])
                {
                    case "wait":
                        // Seconds are parsed with the invariant culture, so a dot is the decimal
                        // mark. A negative or very small value rounds to zero or fewer frames and
                        // runs nothing. A quit during the loop ends the wait early.
                        int frames = (int)Math.Round(float.Parse(w[1], CultureInfo.InvariantCulture) / FrameStep);
                        for (int i = 0; i < frames && !Host.HasQuit; i++)
                        {
                            PointAt(pointed);
                            Host.Step(FrameStep);
                        }
                        break;
                    // "key e down" presses the key. Any state word other than "down" releases it.
                    case "key": Press(Key(w[1]), w[2]); break;
                    // Only "right" selects the right button; any other word selects the left one.
                    case "mouse": Press(w[1] == "right" ? Mouse.current.rightButton : Mouse.current.leftButton, w[2]); break;
                    case "point":
                        // The rest of the line is the name, since object names may contain spaces.
                        // The pointer is aimed at once, not only on the next wait.
                        pointed = FindObject(string.Join(" ", w.Skip(1))).transform;
                        PointAt(pointed);
                        break;
                    // Syntax: call object Component.Member [value]. The object name is a single
                    // word. The value is everything after the member joined with spaces, or null
                    // when absent, which selects a call with no arguments.
                    case "call": Call(FindObject(w[1]), w[2], w.Length > 3 ? string.Join(" ", w.Skip(3)) : null); break;
                    case "show": Show(); break;
                    // An unknown command is only reported; it does not stop the run.
                    default: Console.WriteLine("[Host] Неизвестная команда: " + line); break;
                }
            }
            catch (Exception e)
            {
                // Reflection's Invoke wraps a thrown exception, so the inner one is printed when
                // present. A command with too few words ends up here as an index error.
                Console.WriteLine("[Host] " + line + ": " + (e.InnerException ?? e).Message);
            }
        }
        Application.Quit();
    }

    // ---------- commands ----------

    static ButtonControl Key(string name)
    {
        var kb = Keyboard.current;
        // Only these five keys can be driven. Any other name throws, and Run prints the error.
        switch (name)
        {
            case "e": return kb.eKey;
            case "escape": return kb.escapeKey;
            case "1": return kb.digit1Key;
            case "2": return kb.digit2Key;
            case "3": return kb.digit3Key;
            default: throw new ArgumentException("нет клавиши " + name);
        }
    }

    static void Press(ButtonControl button, string state)
    {
        if (state == "down") button.Press();
        else button.Release();
    }

    // The pointer follows the object (its collider's centre) on the screen.
    static void PointAt(Transform target)
    {
        Camera cam = Camera.main;
        // With no target, or no camera tagged MainCamera, the pointer stays where it was.
        if (target == null || cam == null) return;
        Collider box = target.GetComponent<Collider>();
        // Aiming at the collider's bounds centre rather than the pivot keeps the ray inside the
        // object's box. The screen depth (z) is discarded.
        Vector3 screen = cam.WorldToScreenPoint(box != null ? box.bounds.center : target.position);
        Mouse.current.position.Set(new Vector2(screen.x, screen.y));
    }

    /// <summary>
    /// Builds the slash-separated path from the root down. For example, the stove's child gives
    /// "Плита/Конфорка".
    /// </summary>
    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    static GameObject FindObject(string name)
    {
        // Searches every object, inactive ones included, and takes the first whose own name or
        // full path matches. Names repeat: both "Скилы" and "Обучение" have a child "Подсказка".
        // Use the path in such cases, because a bare name picks whichever comes first.
        return Host.Objects.FirstOrDefault(o => o.name == name || PathOf(o.transform) == name)
            ?? throw new ArgumentException("нет объекта " + name);
    }

    // A UI button, slider, dropdown or context-menu call: a public method with its argument, or a
    // field or property to set.
    static void Call(GameObject go, string member, string value)
    {
        // The member must be written as Type.Member. Without a dot, parts[1] is missing, and the
        // error is printed by Run.
        string[] parts = member.Split('.');
        // Components are matched by their short type name. The first component of that type on the
        // object is used.
        Component c = go.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == parts[0])
            ?? throw new ArgumentException("нет компонента " + parts[0]);
        Type type = c.GetType();
        // The first public method with this name that fits the argument count is chosen. With no
        // value, every parameter must have a default. With a value, the method needs at least one
        // parameter and at most one without a default.
        MethodInfo method = type.GetMethods().FirstOrDefault(m => m.Name == parts[1]
            && m.GetParameters().Count(p => !p.HasDefaultValue) <= (value == null ? 0 : 1)
            && m.GetParameters().Length >= (value == null ? 0 : 1));
        // When no method fits, a public property is tried next and then a public field, each set
        // to the parsed value.
        if (method != null)
        {
            // Only the first parameter receives the parsed value; every other parameter gets its
            // declared default.
            object[] args = method.GetParameters()
                .Select((p, i) => i == 0 && value != null ? Parse(value, p.ParameterType) : p.DefaultValue).ToArray();
            method.Invoke(c, args);
        }
        else if (type.GetProperty(parts[1]) is PropertyInfo property) property.SetValue(c, Parse(value, property.PropertyType));
        else if (type.GetField(parts[1]) is FieldInfo field) field.SetValue(c, Parse(value, field.FieldType));
        else throw new ArgumentException("нет члена " + member);
    }

    /// <summary>
    /// Converts with Convert.ChangeType using the invariant culture, so "0.5" becomes a float and
    /// "true" a bool.
    /// </summary>
    static object Parse(string value, Type type) => Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

    static void Show()
    {
        // Prints the scene time to one decimal, then every active, enabled, non-empty TextMeshPro
        // text as "path: text". Continuation lines are indented by four spaces.
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "--- экран, {0:F1} с ---", Time.time));
        foreach (var go in Host.Objects)
            foreach (var text in go.GetComponents<TMP_Text>())
                if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
                    Console.WriteLine(PathOf(go.transform) + ": " + text.text.Replace("\n", "\n    "));
    }

    // ---------- the scene ----------

    static GameObject Make(string name, Vector3 position, GameObject parent = null, bool rect = false)
    {
        // UI objects get a RectTransform in place of the plain Transform.
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // A root starts inactive so that no Awake runs until the whole scene is wired. A child is
        // parented with worldPositionStays false, so its position is local to the parent.
        if (parent == null)
        {
            // Awake waits until the whole scene is wired, as when the engine loads a scene.
            go.SetActive(false);
            Roots.Add(go);
        }
        else go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// The setup action runs right after AddComponent. Because the root is still inactive at that
    /// point, the fields are set before the component's Awake.
    /// </summary>
    static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
    {
        T c = go.AddComponent<T>();
        setup?.Invoke(c);
        return c;
    }

    // A solid object: a box collider and a renderer.
    static GameObject Solid(string name, Vector3 position, Vector3 size, GameObject parent = null)
    {
        GameObject go = Make(name, position, parent);
        Add<BoxCollider>(go, b => b.size = size);
        // Each solid gets its own material, named after the object.
        Add<Renderer>(go, r => r.sharedMaterials = new[] { new Material { name = name } });
        return go;
    }

    static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
        => Add<TextMeshProUGUI>(Make(name, Vector3.zero, parent, true), t => t.text = text);

    /// <summary>
    /// Writes a private instance field by name. The field must be declared on the object's own
    /// type; otherwise GetField returns null and the call fails.
    /// </summary>
    static void SetPrivate(object target, string field, object value)
        => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static void BuildScene()
    {
        // The camera stands 1.7 up and 0.9 back, tilted down by 25°. The MainCamera tag lets
        // Camera.main find it, which every script here with an empty cam field falls back to.
        GameObject camObject = Make("Камера", new Vector3(0f, 1.7f, -0.9f));
        camObject.tag = "MainCamera";
        camObject.transform.localRotation = Quaternion.Euler(25f, 0f, 0f);
        Camera cam = Add<Camera>(camObject);
        Add<MouseLookCamera>(camObject);

        // Плита с местом для турки; турка стоит в нём, пачка кофе — над туркой.
        GameObject stoveObject = Solid("Плита", new Vector3(-0.5f, 0.95f, 0.5f), new Vector3(0.4f, 0.1f, 0.4f));
        // The spot is a trigger 0.13 above the stove centre, at world height 0.95 + 0.13 = 1.08.
        // That is exactly where the turka is placed, so the turka starts inside the spot.
        GameObject spot = Make("Конфорка", new Vector3(0f, 0.13f, 0f), stoveObject);
        Add<BoxCollider>(spot, b => { b.size = new Vector3(0.2f, 0.16f, 0.2f); b.isTrigger = true; });
        // A filled turka in the spot is brewed after 2 s of waiting plus 4 s of brewing, once the
        // stove is on.
        Stove stove = Add<Stove>(stoveObject, s => { s.brewSpot = spot.GetComponent<Collider>(); s.startDelay = 2f; s.brewTime = 4f; s.cam = cam; });
        Add<ObjectInfo>(stoveObject, i => i.plita = true);

        // The turka has no link to the stove. The stove finds it only by overlapping its brewSpot.
        GameObject turkaObject = Solid("Турка", new Vector3(-0.5f, 1.08f, 0.5f), new Vector3(0.12f, 0.15f, 0.12f));
        TurkaData turka = Add<TurkaData>(turkaObject);
        Add<ObjectInfo>(turkaObject, i => i.turka = true);

        // The pack hangs 0.40 above the turka, so its pour ray has a clear drop into the turka.
        GameObject packObject = Solid("Пачка", new Vector3(-0.5f, 1.48f, 0.5f), new Vector3(0.12f, 0.2f, 0.08f));
        GameObject pourEffect = Make("Струя", new Vector3(0f, 0.15f, -0.1f), packObject);
        // Край пачки развёрнут на −60°: при наклоне пачки на pourRotation (60°) луч идёт прямо вниз, в турку.
        GameObject edge = Make("Край", new Vector3(0f, 0.1f, -0.1f), packObject);
        edge.transform.localRotation = Quaternion.Euler(-60f, 0f, 0f);
        CoffeePack pack = Add<CoffeePack>(packObject, p => { p.turka = turka; p.pourEffect = pourEffect; p.raycastOrigin = edge.transform; p.cam = cam; p.debugLogs = false; });

        GameObject glassObject = Solid("Стакан", new Vector3(0f, 1.06f, 0.4f), new Vector3(0.08f, 0.12f, 0.08f));
        Glass glass = Add<Glass>(glassObject, g => g.cam = cam);
        Add<GlassInfoPlate>(glassObject);

        GameObject milkObject = Solid("Молоко", new Vector3(0.3f, 1.1f, 0.5f), new Vector3(0.08f, 0.2f, 0.08f));
        GameObject spout = Make("Носик", new Vector3(0f, 0.1f, 0f), milkObject);
        MilkCartonData milk = Add<MilkCartonData>(milkObject, m => m.Spout = spout.transform);

        GameObject jar = Solid("Банка", new Vector3(0.6f, 1.06f, 0.4f), new Vector3(0.1f, 0.12f, 0.1f));
        Add<ObjectInfo>(jar, i => i.banka = true);
        Add<MoneySystem>(jar);

        // A rating bar of five star graphics placed 40 units apart: x = 0, 40, 80, 120, 160.
        GameObject ratingObject = Make("Рейтинг", Vector3.zero, null, true);
        var stars = new GameObject[5];
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i] = Make("Звезда" + (i + 1), new Vector3(40f * i, 0f, 0f), ratingObject, true);
            Add<Graphic>(stars[i]);
        }
        Add<CafeRating>(ratingObject, r => r.stars = stars);

        // Посетитель-образец: пул делает из него копии.
        GameObject point1 = Make("Точка1", new Vector3(0f, 1f, 1.2f));
        // The two queue points. The visitor template is given both, and copies made from it keep
        // these references because the points lie outside the template.
        GameObject point2 = Make("Точка2", new Vector3(0.6f, 1f, 1.6f));
        GameObject visitor = Make("Посетитель", new Vector3(2.5f, 1f, 2f));
        Add<Renderer>(visitor, r => r.sharedMaterials = new[] { new Material { name = "Посетитель" } });
        GameObject bubble = Make("Бабл", new Vector3(0f, 0f, 0f), visitor, true);
        TextMeshProUGUI orderText = Text("Текст", bubble);
        // The visitor gets two arrays of three jacket materials.
        Add<NPC>(visitor, n =>
        {
            n.materials1 = new[] { new Material { name = "Куртка1" }, new Material { name = "Куртка2" }, new Material { name = "Куртка3" } };
            n.materials2 = new[] { new Material { name = "Куртка1б" }, new Material { name = "Куртка2б" }, new Material { name = "Куртка3б" } };
            n.point1 = point1.transform;
            n.point2 = point2.transform;
        });
        Add<NPCOrder>(visitor, o => { o.orderText = orderText; o.TextMenu = (RectTransform)bubble.transform; });
        Add<PatienceTimer>(visitor);

        GameObject visitors = Make("Посетители", Vector3.zero);
        // The visitor object above is the template the pool copies.
        Add<VisitorPool>(visitors, p => p.prefab = visitor);
        Add<VisitorQueue>(visitors);

        GameObject plate = Make("Плашка", Vector3.zero, null, true);
        TextMeshProUGUI plateText = Add<TextMeshProUGUI>(plate);
        Add<MouseFollower3D>(plate, f => { f.text = plateText; f.cam = cam; });

        GameObject debug = Make("Отладка", Vector3.zero, null, true);
        TextMeshProUGUI debugText = Add<TextMeshProUGUI>(debug);
        Add<DebugTurkaInfo>(debug, d => { d.text = debugText; d.turka = turka; d.stove = stove; d.pack = pack; d.glass = glass; d.cam = cam; d.consoleLogInterval = 0f; });

        GameObject skills = Make("Скилы", Vector3.zero, null, true);
        // The key hint shown on the skill panel.
        Text("Подсказка", skills, "1 — кофе, 2 — молоко, 3 — лёд");
        Add<SkillBar>(skills, s => { s.turka = turka; s.milk = milk; s.glass = glass; });

        GameObject serve = Solid("Выдача", new Vector3(0f, 1f, 0.1f), new Vector3(0.4f, 0.02f, 0.2f));
        Add<ServeZone>(serve, z => { z.glass = glass; z.cam = cam; });

        GameObject tablet = Make("Планшет", Vector3.zero, null, true);
        // The recipe text is built once, from the coffee database, when the scene is made. Each
        // entry is one line with litres to one decimal, such as "name: кофе 0.2 л, молоко 0.1 л".
        Text("Рецепты", tablet, string.Join("\n", CoffeeDatabaseLoader.Database.coffees.Select(c =>
            string.Format(CultureInfo.InvariantCulture, "{0}: кофе {1:F1} л, молоко {2:F1} л", c.displayName, c.coffeeLiters, c.milkLiters))));
        GameObject tutorial = Make("Обучение", Vector3.zero, null, true);
        TextMeshProUGUI hint = Text("Подсказка", tutorial);
        Add<TutorialManager>(tutorial, t =>
        {
            t.tutorialText = hint;
            t.recipesTablet = tablet;
            t.skillsPanel = skills;
            t.coffeePack = packObject;
            t.turka = turkaObject;
            t.stove = stoveObject;
            t.serveZone = serve;
            t.coffeePackScript = pack;
            t.turkaData = turka;
            t.stoveScript = stove;
            t.highlightMaterial = new Material { name = "Подсветка" };
            t.cam = cam;
        });

        GameObject settings = Make("Настройки", Vector3.zero, null, true);
        // This builds the nested path Настройки/Меню/Панель/Громкость, with a Scrollbar child
        // "Ползунок" and a text "Значение" under Громкость.
        GameObject volume = Make("Громкость", Vector3.zero, Make("Панель", Vector3.zero, Make("Меню", Vector3.zero, settings, true), true), true);
        Add<Scrollbar>(Make("Ползунок", Vector3.zero, volume, true));
        Text("Значение", volume);
        Add<SettingsMenu>(settings);

        GameObject sample = Make("Пример", Vector3.zero, null, true);
        DropdownSample dropdowns = Add<DropdownSample>(sample);
        // DropdownSample keeps these references in private fields, so they are set by name. Each
        // name must match a field declared on DropdownSample.
        SetPrivate(dropdowns, "text", Text("Итог", sample));
        SetPrivate(dropdowns, "dropdownWithoutPlaceholder", Add<TMP_Dropdown>(Make("Список1", Vector3.zero, sample, true)));
        // The second dropdown starts with value −1.
        SetPrivate(dropdowns, "dropdownWithPlaceholder", Add<TMP_Dropdown>(Make("Список2", Vector3.zero, sample, true), d => d.value = -1));

        Add<TestDelNPC>(Make("Тест", Vector3.zero));

        // Roots are activated in the order they were made, camera first. Every reference is
        // already assigned before any Awake or OnEnable runs.
        foreach (var root in Roots) root.SetActive(true);
    }
}
