// Stand-in of Unity's Input System package (not the package): the devices that src/ reads. A host
// presses and releases buttons and sets positions between frames; a press or release shows in the
// next frame's wasPressedThisFrame / wasReleasedThisFrame.
namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        int _pressedFrame = -1, _releasedFrame = -1;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => _pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => _releasedFrame == Time.frameCount;

        public void Press()
        {
            if (isPressed) return;
            isPressed = true;
            _pressedFrame = Time.frameCount + 1;
        }

        public void Release()
        {
            if (!isPressed) return;
            isPressed = false;
            _releasedFrame = Time.frameCount + 1;
        }
    }

    public class Vector2Control
    {
        Vector2 _value;
        public Vector2 ReadValue() => _value;
        public void Set(Vector2 value) => _value = value;
    }

    public class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();
        public readonly ButtonControl eKey = new ButtonControl(), escapeKey = new ButtonControl(),
            digit1Key = new ButtonControl(), digit2Key = new ButtonControl(), digit3Key = new ButtonControl();
    }

    public class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();
        public readonly ButtonControl leftButton = new ButtonControl(), rightButton = new ButtonControl();
        public readonly Vector2Control position = new Vector2Control();
    }

    public class TouchControl
    {
        public readonly ButtonControl press = new ButtonControl();
        public readonly Vector2Control position = new Vector2Control();
    }

    /// <summary>Null unless a host sets one.</summary>
    public class Touchscreen
    {
        public static Touchscreen current { get; set; }
        public readonly TouchControl primaryTouch = new TouchControl();
    }
}
