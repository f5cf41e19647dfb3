// TMPro TMP_Text, TextMeshPro, TextMeshProUGUI: plain stand-in for the text renderer. It keeps the text; colour and
// RectTransform come from the UI Graphic it derives from, so Graphic colour tweens reach it. Nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text;
    }

    // Text in the world.
    public class TextMeshPro : TMP_Text
    {
    }

    // Text on a UI canvas.
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
