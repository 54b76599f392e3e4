/*
 * Base class for the scene tests. Its constructor and Dispose both call Host.Clear, so every test
 * starts and ends on an empty scene. Its helpers build objects and step fixed frames. They also
 * drive the mouse and keyboard, and MakeVisitors wires a complete visitor setup. Root objects from
 * Make start inactive so a test can set their fields before Activate. Click and Tap press and
 * release, then step one frame.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The engine stand-in is static: tests run one at a time, each on an empty scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// One fixed frame of 1/60 s; Run, RunUntil, Click and Tap all advance by exactly this step.
    /// </summary>
    protected const float Frame = 1f / 60f;

    protected SceneTest() => Host.Clear();
    public void Dispose() => Host.Clear();

    /// <summary>An inactive object: its components wake on Activate, after their fields are set, as in a loaded scene.</summary>
    protected static GameObject Make(string name, Vector3 position = default, Vector3? box = null, GameObject parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Only a root is deactivated; a child keeps its parent's state, so it wakes together with
        // that parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        else go.SetActive(false);
        go.transform.localPosition = position;
        // The collider is what PointAt aims at, so anything passed to Click needs a box here.
        if (box.HasValue) go.AddComponent<BoxCollider>().size = box.Value;
        return go;
    }

    protected static void Activate(params GameObject[] objects)
    {
        foreach (var go in objects) go.SetActive(true);
    }

    protected static void Run(float seconds)
    {
        // Rounds to a whole frame count: Run(3f) steps 180 frames, and anything under half a frame
        // steps none.
        for (int i = 0, n = (int)Math.Round(seconds / Frame); i < n; i++) Host.Step(Frame);
    }

    /// <summary>Runs frames until the condition holds; false if it never did within the time.</summary>
    protected static bool RunUntil(Func<bool> condition, float maxSeconds = 10f)
    {
        // With the default 10 s this checks and steps about 600 times.
        for (int i = 0; i < maxSeconds / Frame; i++)
        {
            if (condition()) return true;
            Host.Step(Frame);
        }
        // One last check after the loop, so a condition that became true on the final step still
        // counts.
        return condition();
    }

    /// <summary>The main camera at z = -5, looking along +z at the origin.</summary>
    protected static Camera MainCamera()
    {
        // Placed at z = -5, the camera sees the counter objects at z = 0 and the queue points at z
        // = 5 and 6 in front of it.
        var go = Make("Камера", new Vector3(0f, 0f, -5f));
        go.tag = "MainCamera";
        var cam = go.AddComponent<Camera>();
        Activate(go);
        return cam;
    }

    protected static void PointAt(GameObject target)
    {
        // Aims at the collider bounds centre in screen pixels; only x and y go to the mouse.
        Vector3 p = Camera.main.WorldToScreenPoint(target.GetComponent<Collider>().bounds.center);
        Mouse.current.position.Set(new Vector2(p.x, p.y));
    }

    protected static void Click(GameObject target, bool right = false)
    {
        PointAt(target);
        var button = right ? Mouse.current.rightButton : Mouse.current.leftButton;
        // Press and release both happen before the single frame step.
        button.Press();
        button.Release();
        Host.Step(Frame);
    }

    protected static void Tap(ButtonControl key)
    {
        key.Press();
        key.Release();
        Host.Step(Frame);
    }

    protected static TMP_Text Text(string name, GameObject parent = null)
    {
        GameObject go = Make(name, default, null, parent);
        var text = go.AddComponent<TextMeshProUGUI>();
        // Only a root text is activated here; a child text wakes when its parent does.
        if (parent == null) Activate(go);
        return text;
    }

    /// <summary>Visitors: a pool of visitor copies beside the queue, with the two queue points.</summary>
    protected sealed class Visitors
    {
        public VisitorQueue queue;
        public VisitorPool pool;
        public NPC prefab;
        public GameObject point1, point2;
    }

    protected static Visitors MakeVisitors(int poolSize, int maxConcurrent, float patience = 30f)
    {
        // The visitor tests expect the queue head to stand at point1 and the next visitor at
        // point2.
        var v = new Visitors
        {
            point1 = Make("Точка1", new Vector3(0f, 0f, 5f)),
            point2 = Make("Точка2", new Vector3(1f, 0f, 6f)),
        };
        // This object is the pool's prefab, and the pool hands out the prefab itself as one of its
        // members.
        GameObject visitor = Make("Посетитель", new Vector3(1f, 0f, 5f));
        visitor.AddComponent<Renderer>();
        GameObject bubble = Make("Бабл", default, null, visitor);
        bubble.AddComponent<TextMeshProUGUI>();
        v.prefab = visitor.AddComponent<NPC>();
        v.prefab.point1 = v.point1.transform;
        v.prefab.point2 = v.point2.transform;
        var order = visitor.AddComponent<NPCOrder>();
        order.TextMenu = (RectTransform)bubble.transform;
        // Zero delays and 1000 letters a second keep the greeting and order dialogue to a few
        // frames.
        order.greetDelay = order.betweenMessagesPause = order.hideDelay = 0f;
        order.greetingHold = 0.1f;
        order.lettersPerSecond = 1000f;
        visitor.AddComponent<PatienceTimer>().maxPatience = patience;

        GameObject manager = Make("Посетители");
        v.pool = manager.AddComponent<VisitorPool>();
        v.pool.prefab = visitor;
        v.pool.size = poolSize;
        v.queue = manager.AddComponent<VisitorQueue>();
        v.queue.maxConcurrent = maxConcurrent;
        // The manager goes last, after the prefab and points that its pool and queue refer to.
        Activate(v.point1, v.point2, visitor, manager);
        return v;
    }
}
