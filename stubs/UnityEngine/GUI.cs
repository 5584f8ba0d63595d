// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI whose buttons the host presses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        private static GUISkin skinValue;
        private static HashSet<string> pending = new HashSet<string>();
        internal static HashSet<string> pressed = new HashSet<string>();

        public static GUISkin skin
        {
            get { return skinValue ?? (skinValue = new GUISkin()); }
            set { skinValue = value; }
        }

        /// <summary>Host only: GUILayout.Button(label) returns true in the next frame's OnGUI pass.</summary>
        public static void Press(string label)
        {
            pending.Add(label);
        }

        /// <summary>Called once a frame before OnGUI (from Camera.RenderAll): last frame's presses end, pending ones start.</summary>
        internal static void BeginFrame()
        {
            pressed = pending;
            pending = new HashSet<string>();
        }

        /// <summary>For Player.Reset (through Graphics.ResetStatics): forgets the skin and all presses.</summary>
        internal static void Reset()
        {
            skinValue = null;
            pending = new HashSet<string>();
            pressed = new HashSet<string>();
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float height;

        internal GUILayoutOption(float height)
        {
            this.height = height;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return text != null && GUI.pressed.Contains(text);
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption(height);
        }
    }
}
