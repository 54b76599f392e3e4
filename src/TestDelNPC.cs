using UnityEngine;

/// <summary>
/// Тестовые команды на удаление посетителей из очереди.
/// Висит на любом объекте в сцене.
/// </summary>
public class TestDelNPC : MonoBehaviour
{
    [ContextMenu("dell0 — убрать из очереди (точка 2)")]
    public void Dell0()
    {
        if (VisitorQueue.Instance == null)
        {
            Debug.LogWarning("[TestDelNPC] VisitorQueue не найден.");
            return;
        }
        // Index 0 is the visitor being served at point1; the menu labels refer to points
        // differently.
        VisitorQueue.Instance.DelNPC(0);
    }

    [ContextMenu("dell1 — убрать с точки 1 (обслуживается)")]
    public void Dell1()
    {
        if (VisitorQueue.Instance == null)
        {
            Debug.LogWarning("[TestDelNPC] VisitorQueue не найден.");
            return;
        }
        VisitorQueue.Instance.DelNPC(1);
    }
}
