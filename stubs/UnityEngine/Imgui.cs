// Stand-in for the Unity engine (UnityEngine.dll): IMGUI (GUI, GUILayout, styles, skin) and the
// value types it uses. Each call records what it draws (kind + final text, a horizontal group on
// one line) into the frame's screen; a button or toggle returns true when the host clicked its
// text, a text field returns what the host typed, and nothing can be clicked or typed into while
// GUI.enabled is false. Every overload whose string the plugin translates names it "text" and is
// kept from inlining so that a Harmony prefix takes. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;
        private readonly int _width;

        public Texture2D(int width, int height) { _width = width; _pixels = new Color[width * height]; }
        /// <summary>
        /// An x or y outside the texture throws here, or lands on another row when only x is too
        /// large (x 4 on width 4 writes the first pixel of the next row), unlike Unity, which
        /// clamps or repeats the coordinate according to the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { _pixels[y * _width + x] = color; }
        /// <summary>
        /// Apply does nothing in this stub, while Unity's Texture2D.Apply uploads the pixels set so
        /// far to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Font : Object
    {
        public string[] fontNames { get; private set; } = new string[0];
        public int fontSize { get; private set; }

        // There is no font rasteriser here: the font keeps the names asked for, in order.
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            return new Font { name = fontnames.Length > 0 ? fontnames[0] : "", fontNames = (string[])fontnames.Clone(), fontSize = size };
        }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
        internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
    }

    public class GUIStyle
    {
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; } = true;
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public TextAnchor alignment { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            richText = other.richText; wordWrap = other.wordWrap; clipping = other.clipping; alignment = other.alignment;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); onNormal = other.onNormal.Copy();
        }
    }

    public class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };
    }

    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent(string text) { this.text = text; }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string Kind;
        internal readonly float Value;
        internal GUILayoutOption(string kind, float value) { Kind = kind; Value = value; }
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard, kept in memory.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin _skin;
        public static GUISkin skin { get { return _skin ?? (_skin = new GUISkin { name = "DefaultSkin" }); } set { _skin = value; } }
        public static bool enabled { get; set; } = true;
        public static Color contentColor { get; set; } = Color.white;

        internal static void Reset() { _skin = null; enabled = true; contentColor = Color.white; }

        [MethodImpl(MethodImplOptions.NoInlining)] public static void Label(Rect position, string text) { Imgui.Emit(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static void Label(Rect position, string text, GUIStyle style) { Imgui.Emit(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static void Label(Rect position, GUIContent content) { Imgui.Emit(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static void Label(Rect position, GUIContent content, GUIStyle style) { Imgui.Emit(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static void Box(Rect position, string text, GUIStyle style) { Imgui.Emit(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static void Box(Rect position, GUIContent content, GUIStyle style) { Imgui.Emit(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Button(Rect position, string text) { return Imgui.Button(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Button(Rect position, GUIContent content) { return Imgui.Button(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Imgui.Button(content.text); }
        /// <summary>
        /// RepeatButton answers only a scripted click, once, just as Button does, unlike Unity,
        /// which returns true on every frame that the button is held down.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool RepeatButton(Rect position, string text) { return Imgui.Button(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool RepeatButton(Rect position, string text, GUIStyle style) { return Imgui.Button(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool RepeatButton(Rect position, GUIContent content) { return Imgui.Button(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style) { return Imgui.Button(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Toggle(Rect position, bool value, string text) { return Imgui.Toggle(value, text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Imgui.Toggle(value, text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Toggle(Rect position, bool value, GUIContent content) { return Imgui.Toggle(value, content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return Imgui.Toggle(value, content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return Imgui.Window(id, clientRect, func, text, null); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return Imgui.Window(id, clientRect, func, text, style); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style) { return Imgui.Window(id, clientRect, func, content.text, style); }

        /// <summary>
        /// DragWindow is empty in this stub, so a window never moves, unlike Unity, where it lets
        /// the user drag the window.
        /// </summary>
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        [MethodImpl(MethodImplOptions.NoInlining)] public static void Label(string text, params GUILayoutOption[] options) { Imgui.Emit(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Imgui.Emit(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static void Label(GUIContent content, params GUILayoutOption[] options) { Imgui.Emit(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { Imgui.Emit(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Button(string text, params GUILayoutOption[] options) { return Imgui.Button(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Imgui.Button(text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Button(GUIContent content, params GUILayoutOption[] options) { return Imgui.Button(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return Imgui.Button(content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Imgui.Toggle(value, text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return Imgui.Toggle(value, text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return Imgui.Toggle(value, content.text); }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return Imgui.Toggle(value, content.text); }
        /// <summary>
        /// The window keeps the rect it was given and its layout options are ignored, unlike
        /// Unity's GUILayout.Window, which resizes the window to fit what is drawn inside it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) { return Imgui.Window(id, screenRect, func, text, style); }

        public static string TextField(string text, params GUILayoutOption[] options) { return Imgui.Field(text); }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return Imgui.Field(text); }
        /// <summary>
        /// Space and FlexibleSpace add no gap here, unlike Unity, because this stub does no layout
        /// at all.
        /// </summary>
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { Imgui.BeginRow(); }
        public static void EndHorizontal() { Imgui.EndRow(); }
        /// <summary>
        /// The scroll position always comes back unchanged and nothing is clipped, unlike Unity,
        /// which returns the position after the user has scrolled.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        /// <summary>
        /// Width and Height options are built, but no call here reads them, so sizes have no
        /// effect, unlike Unity's layout.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("height", height); }
    }

    /// <summary>Records one frame of IMGUI and answers the host's pending click and typing.</summary>
    internal static class Imgui
    {
        internal static List<string> Screen = new List<string>();
        private static List<string> _row;
        private static int _depth;
        private static string _clickText;
        private static int _clickN, _clickSeen;
        private static bool _clickTaken;
        private static string _typeText;
        private static int _typeN, _fieldsSeen;

        internal static void Reset() { Screen = new List<string>(); _row = null; _depth = 0; _clickText = null; _typeText = null; _typeN = 0; }
        internal static void Click(string text, int n) { _clickText = text; _clickN = Math.Max(1, n); _clickTaken = false; }
        internal static void Type(int n, string text) { _typeN = n; _typeText = text; }

        internal static void BeginFrame()
        {
            Screen = new List<string>();
            _row = null;
            _depth = 0;
            _clickSeen = 0;
            _fieldsSeen = 0;
        }

        internal static bool EndFrame()
        {
            while (_depth > 0) EndRow();
            bool ok = _clickText == null || _clickTaken;
            _clickText = null;
            _typeText = null;
            _typeN = 0;
            return ok;
        }

        internal static void Emit(string item)
        {
            if (string.IsNullOrEmpty(item)) return;
            if (_depth > 0) _row.Add(item);
            else Screen.Add(item);
        }

        internal static void BeginRow() { if (_depth++ == 0) _row = new List<string>(); }

        internal static void EndRow()
        {
            if (_depth == 0 || --_depth > 0) return;
            if (_row.Count > 0) Screen.Add(string.Join(" | ", _row));
            _row = null;
        }

        private static bool Clicked(string text)
        {
            if (!GUI.enabled || _clickText == null || _clickTaken || text != _clickText) return false;
            if (++_clickSeen != _clickN) return false;
            _clickTaken = true;
            return true;
        }

        internal static bool Button(string text)
        {
            Emit("[" + text + "]" + (GUI.enabled ? "" : "(disabled)"));
            return Clicked(text);
        }

        internal static bool Toggle(bool value, string text)
        {
            Emit((value ? "[x] " : "[ ] ") + text + (GUI.enabled ? "" : "(disabled)"));
            return Clicked(text) ? !value : value;
        }

        internal static string Field(string text)
        {
            _fieldsSeen++;
            string value = text ?? "";
            if (_fieldsSeen == _typeN && GUI.enabled) { value = _typeText; _typeN = 0; }
            Emit("{" + _fieldsSeen + ":" + value + "}");
            return value;
        }

        internal static Rect Window(int id, Rect rect, GUI.WindowFunction func, string title, GUIStyle style)
        {
            while (_depth > 0) EndRow();
            Font font = style != null && style.font != null ? style.font : GUI.skin.font;
            Screen.Add("== " + title + " == (" + rect.width + "x" + rect.height + (font != null ? ", " + font.name : "") + ")");
            if (func != null) func(id);
            while (_depth > 0) EndRow();
            return rect;
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A uGUI text element: its text is what the screen shows.</summary>
    public class Text : MonoBehaviour
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
    }
}

namespace UnityEngine
{
    /// <summary>A uGUI canvas: the root that a window's texts hang under.</summary>
    public class Canvas : Behaviour { }
}
