// Plain stand-in for the Unity engine's UI: a bar, a button, a text and a text field, printed by the frame loop.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public float fillAmount = 1;
    }

    public class Button : Component
    {
        public Action onClick;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.Component
    {
        public string text = "";
    }
}
