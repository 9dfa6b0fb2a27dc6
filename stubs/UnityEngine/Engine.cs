// Stand-in for the Unity engine (UnityEngine.dll): the frame loop, game time, key input, screen,
// Mathf and Application. Engine is the driver surface the host example uses in place of the
// player's hands and eyes. Not Unity's code; written from what the plugin and the host call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, Insert = 277, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15
    }

    public static class Time
    {
        internal const float FrameSeconds = 0.1f;
        private static double _now;

        public static int frameCount { get; private set; }
        public static float unscaledTime { get { return (float)_now; } }
        public static double unscaledTimeAsDouble { get { return _now; } }
        public static double realtimeSinceStartupAsDouble { get { return _now; } }

        internal static void Advance() { _now += FrameSeconds; frameCount++; }
        internal static void Reset() { _now = 0; frameCount = 0; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return Pressed.Contains(key); }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Min(float a, float b) { return a < b ? a : b; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
    }

    public static class Application
    {
        // There is no browser or file viewer here: the URL is printed for the user.
        public static void OpenURL(string url) { Console.WriteLine("[Application.OpenURL] " + url); }
    }

    /// <summary>
    /// The engine's frame loop, driven by the host: each Frame advances game time by 0.1 s and
    /// runs Start, Update, LateUpdate and OnGUI on every active behaviour, recording what IMGUI
    /// draws into the frame's screen.
    /// </summary>
    public static class Engine
    {
        public static List<string> LastScreen { get; private set; } = new List<string>();

        /// <summary>A new game: every object is destroyed, time and input start over.</summary>
        public static void Reset()
        {
            World.Clear();
            Time.Reset();
            Input.Pressed.Clear();
            Imgui.Reset();
            GUIUtility.systemCopyBuffer = "";
            GUI.Reset();
            LastScreen = new List<string>();
        }

        public static void PressKey(KeyCode key) { Input.Pressed.Add(key); }

        /// <summary>Clicks the n-th (1-based) enabled button or toggle showing text in the next frame.</summary>
        public static void Click(string text, int n) { Imgui.Click(text, n); }

        /// <summary>Types text into the n-th (1-based) text field of the next frame.</summary>
        public static void Type(int n, string text) { Imgui.Type(n, text); }

        /// <summary>Runs one frame. Returns false when a click was asked for and nothing took it.</summary>
        public static bool Frame()
        {
            Time.Advance();
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in World.Objects())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb) behaviours.Add(mb);

            foreach (MonoBehaviour mb in behaviours)
                if (Live(mb) && !mb.started) { mb.started = true; mb.Call("Start"); }
            foreach (MonoBehaviour mb in behaviours) if (Live(mb)) mb.Call("Update");
            foreach (MonoBehaviour mb in behaviours) if (Live(mb)) mb.Call("LateUpdate");

            // As in Unity, OnGUI runs for the input event first (clicks and typing land there),
            // then for the repaint, which is what the screen shows.
            Imgui.BeginFrame();
            foreach (MonoBehaviour mb in behaviours) if (Live(mb)) mb.Call("OnGUI");
            bool ok = Imgui.EndFrame();
            Imgui.BeginFrame();
            foreach (MonoBehaviour mb in behaviours) if (Live(mb)) mb.Call("OnGUI");
            Imgui.EndFrame();
            LastScreen = Imgui.Screen;
            Input.Pressed.Clear();
            return ok;
        }

        /// <summary>The texts of every active UnityEngine.UI.Text, in creation order.</summary>
        public static List<string> ActiveTexts()
        {
            List<string> texts = new List<string>();
            foreach (Object o in Object.FindObjectsOfType(typeof(UI.Text)))
                if (((UI.Text)o).isActiveAndEnabled) texts.Add(((UI.Text)o).text);
            return texts;
        }

        private static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.isActiveAndEnabled;
        }
    }
}
