// Stands in for Unity's immediate-mode GUI: buttons answer the host's click, labels and button texts are kept for the host to print.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal static Vector2 scale = new Vector2(1, 1), pivot = Vector2.zero;
        public static Color color = Color.white;

        internal static void BeginCall()
        {
            scale = new Vector2(1, 1);
            pivot = Vector2.zero;
            GUILayout.y = 0;
        }

        internal static bool Hit(Rect r)
        {
            if (Host.GuiClick == null) return false;
            Rect s = new Rect(pivot.x + (r.x - pivot.x) * scale.x, pivot.y + (r.y - pivot.y) * scale.y, r.width * scale.x, r.height * scale.y);
            return s.Contains(Host.GuiClick.Value);
        }

        public static bool Button(Rect position, string text)
        {
            Host.GuiText.Add("[" + text + "]");
            return Hit(position);
        }

        public static void Label(Rect position, string text) { Host.GuiText.Add(text); }
        public static void DrawTexture(Rect position, Texture image) { }
        /// <summary>
        /// Does nothing; Unity offsets a group's controls by its position, while here they are
        /// hit-tested at their own coordinates.
        /// </summary>
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
    }

    public static class GUIUtility
    {
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            GUI.scale = scale;
            GUI.pivot = pivotPoint;
        }
    }

    public sealed class GUILayoutOption
    {
        internal float? width, height;
    }

    public static class GUILayout
    {
        internal static float y;

        public static GUILayoutOption Width(float width) { return new GUILayoutOption { width = width }; }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption { height = height }; }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            // Unity fits a layout button to its text; here it is 100 by 20 unless set.
            float w = 100, h = 20;
            foreach (GUILayoutOption o in options)
            {
                if (o.width.HasValue) w = o.width.Value;
                if (o.height.HasValue) h = o.height.Value;
            }
            Rect r = new Rect(0, y, w, h);
            y += h;
            return GUI.Button(r, text);
        }
    }
}
