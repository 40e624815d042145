// Stand-in for TextMeshPro (namespace TMPro), so that the scripts in src/ run outside the engine.
// Nothing is drawn: the start prints the text.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
