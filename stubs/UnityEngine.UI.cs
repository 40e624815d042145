// Stand-in for Unity's UI (namespace UnityEngine.UI), so that the scripts in src/ run outside the
// engine. Nothing is drawn: the start prints the value.
namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        float current;

        public float value
        {
            get => current;
            set => current = Mathf.Clamp(value, 0f, 1f);
        }
    }
}
