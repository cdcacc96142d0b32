// Stand-in for Unity's legacy GUI types GUIElement, GUIText, GUITexture, GUI and GUISkin (plain
// stand-in, nothing is drawn): values are kept; GUI.Button is never pressed; HitTest always misses.
namespace UnityEngine
{
    public class GUIElement : Behaviour
    {
        public bool HitTest(Vector3 screenPosition)
        {
            return false;
        }
    }

    public sealed class GUIText : GUIElement
    {
        public string text = "";
        public int fontSize;
        public Vector2 pixelOffset;
    }

    public sealed class GUITexture : GUIElement
    {
        public Color color = Color.gray;
        public Texture texture;
        public Rect pixelInset;
    }

    public sealed class GUISkin : ScriptableObject
    {
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; }
        public static Matrix4x4 matrix { get; set; }

        public static bool Button(Rect position, string text)
        {
            return false;
        }
    }
}
