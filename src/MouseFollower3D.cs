using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

// Плавающая плашка наведения: каждый кадр показывает Build() того ObjectInfo
// (на объекте под курсором или у его родителя) в точке попадания луча.
// Курсор ни на что не указывает — плашка скрыта.
public class MouseFollower3D : MonoBehaviour
{
    [Header("Текст")]
    [Tooltip("Общий плавающий текст наведения (TMP_Text).")]
    public TMP_Text text;

    [Header("Камера")]
    [Tooltip("Если пусто — берётся Camera.main.")]
    public Camera cam;

    static readonly List<MouseFollower3D> _enabled = new List<MouseFollower3D>();

    /// <summary>Ведёт ли этот текст сейчас включённый MouseFollower3D.</summary>
    public static bool IsDriven(TMP_Text target)
    {
        if (target == null)
            return false;
        foreach (var f in _enabled)
            if (f.text == target)
                return true;
        return false;
    }

    void OnEnable()
    {
        _enabled.Add(this);
    }

    void OnDisable()
    {
        _enabled.Remove(this);
    }

    void Update()
    {
        if (text == null)
            return;
        if (cam == null)
            cam = Camera.main;

        ObjectInfo info = null;
        RaycastHit hit = default;
        var mouse = Mouse.current;
        if (cam != null && mouse != null
            && Physics.Raycast(cam.ScreenPointToRay(mouse.position.ReadValue()), out hit, 1000f, ~0, QueryTriggerInteraction.Ignore))
            info = hit.collider.GetComponentInParent<ObjectInfo>();

        text.enabled = info != null;
        if (info == null)
            return;
        text.text = info.Build();
        text.transform.position = hit.point;
    }
}
