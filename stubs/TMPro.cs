// Stand-in for TextMeshPro (TMPro): a text on an object. TMP_Text is abstract, as in TextMeshPro;
// TextMeshProUGUI is the UI text that is added to objects.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : Behaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
