// Stand-in of TextMesh Pro's UI text, for running the game's scripts here: keeps its text.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = string.Empty;
    }
}
