// Stand-in of Unity's UI and TextMeshPro (not the packages): the members that src/ uses, no drawing.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Scrollbar : MonoBehaviour
    {
        [SerializeField] float _value;
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
        public void SetValueWithoutNotify(float input) => value = input;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : UnityEngine.MonoBehaviour
    {
        public int value;
    }
}
