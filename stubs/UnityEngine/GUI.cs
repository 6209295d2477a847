// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin): nothing is drawn.
namespace UnityEngine
{
    public sealed class GUIStyle
    {
        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle GetStyle(string styleName) { return new GUIStyle(); }
    }

    public sealed class GUILayoutOption { }

    public class GUI
    {
        static readonly GUISkin s_Skin = new GUISkin();

        public static GUISkin skin { get { return s_Skin; } }

        public static void Box(Rect position, string text) { }
    }

    public class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
    }
}
