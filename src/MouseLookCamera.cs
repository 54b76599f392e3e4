/*
 * The camera follows the mouse cursor. Each frame the cursor is mapped to -1..1 per axis and
 * scaled into a target yaw, pitch and small offset. The current values ease toward those targets
 * and are applied on top of the rest pose recorded in Awake.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class MouseLookCamera : MonoBehaviour
{
    [Header("Rotation")]
    [SerializeField] private float yawAmount = 8f;
    [SerializeField] private float pitchAmount = 4f;

    [Header("Position")]
    [SerializeField] private float moveAmount = 0.15f;

    [Header("Smoothing")]
    [SerializeField] private float smoothSpeed = 6f;

    [Header("Invert")]
    [SerializeField] private bool invertYaw = false;
    [SerializeField] private bool invertPitch = false;
    [SerializeField] private bool invertMove = false;

    /// <summary>
    /// Rest pose; all offsets are added to it rather than accumulated on the transform.
    /// </summary>
    Quaternion baseRotation;
    Vector3 basePosition;

    float currentYaw;
    float currentPitch;
    float currentMoveX;
    float currentMoveY;

    void Awake()
    {
        baseRotation = transform.localRotation;
        basePosition = transform.localPosition;
    }

    void LateUpdate()
    {
        float mouseX = 0f;
        float mouseY = 0f;

        // With no mouse, every target stays zero, so the camera eases back to rest.
        if (Mouse.current != null)
        {
            Vector2 pos = Mouse.current.position.ReadValue();

            // Example: x=1440 on a 1920-wide screen gives 0.75*2-1=0.5, so the yaw target is
            // 0.5*8=4 degrees.
            mouseX = (pos.x / Screen.width) * 2f - 1f;
            mouseY = (pos.y / Screen.height) * 2f - 1f;
        }

        float targetYaw =
            mouseX *
            yawAmount *
            (invertYaw ? -1f : 1f);

        // Negated so a cursor near the top gives a negative X angle and tilts the view up.
        float targetPitch =
            -mouseY *
            pitchAmount *
            (invertPitch ? -1f : 1f);

        float targetMoveX =
            mouseX *
            moveAmount *
            (invertMove ? -1f : 1f);

        float targetMoveY =
            -mouseY *
            moveAmount *
            (invertMove ? -1f : 1f);

        // Mathf.Lerp clamps this to 1, so a large deltaTime*smoothSpeed snaps straight to the
        // target.
        float lerp =
            Time.deltaTime *
            smoothSpeed;

        currentYaw =
            Mathf.Lerp(
                currentYaw,
                targetYaw,
                lerp
            );

        currentPitch =
            Mathf.Lerp(
                currentPitch,
                targetPitch,
                lerp
            );

        currentMoveX =
            Mathf.Lerp(
                currentMoveX,
                targetMoveX,
                lerp
            );

        currentMoveY =
            Mathf.Lerp(
                currentMoveY,
                targetMoveY,
                lerp
            );

        // Multiplying on the right applies the offset in the base rotation's local frame.
        transform.localRotation =
            baseRotation *
            Quaternion.Euler(
                currentPitch,
                currentYaw,
                0f
            );

        transform.localPosition =
            basePosition +
            new Vector3(
                currentMoveX,
                currentMoveY,
                0f
            );
    }
}
