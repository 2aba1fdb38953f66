// Stand-in for TextMeshPro (TMPro): a text on an object.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }
}
