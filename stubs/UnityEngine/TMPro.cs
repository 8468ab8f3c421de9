// Stand-in for TextMesh Pro's UI text, part of the Unity engine: it holds the text for the host to show.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
