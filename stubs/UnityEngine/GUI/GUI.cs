// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUIUtility, Event). OnGUI runs each
// frame once per input event of the frame and then for Repaint; every text, button, style box
// and texture drawn during Repaint is recorded (UnityStandIn.Gui.LastFrame), with its rectangle
// on the screen, so the player can print the screen as text.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandIn;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Used = 12, TouchDown = 30, TouchUp = 31, TouchMove = 32,
    }

    public sealed class Event
    {
        EventType m_Type;
        internal Vector2 m_ScreenPosition;
        internal Vector2 m_Delta;
        internal int m_Button;

        internal Event(EventType type, Vector2 screenPosition, int button, Vector2 delta)
        {
            m_Type = type;
            m_ScreenPosition = screenPosition;
            m_Button = button;
            m_Delta = delta;
        }

        /// <summary>The event OnGUI is handling; null outside OnGUI.</summary>
        public static Event current { get; internal set; }

        public EventType type => m_Type;
        public int button => m_Button;
        public Vector2 delta => m_Delta;

        /// <summary>The mouse in the GUI's own space: the screen point through the inverse of GUI.matrix, less the groups' offsets.</summary>
        public Vector2 mousePosition
        {
            get
            {
                Vector3 p = Gui.Matrix.inverse.MultiplyPoint3x4(new Vector3(m_ScreenPosition.x, m_ScreenPosition.y, 0f));
                Vector2 offset = Gui.Offset;
                return new Vector2(p.x - offset.x, p.y - offset.y);
            }
        }

        public void Use()
        {
            if (m_Type != EventType.Repaint && m_Type != EventType.Layout) m_Type = EventType.Used;
        }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        /// <summary>
        /// depth is only stored and nothing here reads it, while Unity uses it to order the OnGUI
        /// drawing of different scripts.
        /// </summary>
        public static int depth { get; set; }
        /// <summary>
        /// The skin has no setter here and is always one shared default holding only a label style,
        /// while Unity's GUI.skin can be assigned and carries a full set of styles.
        /// </summary>
        public static GUISkin skin => GUISkin.Default;

        public static Matrix4x4 matrix
        {
            get => Gui.Matrix;
            set => Gui.Matrix = value;
        }

        /// <summary>
        /// Groups and clips here only offset the rectangles drawn after them, and nothing is cut
        /// off at the group's edges as it is in Unity; BeginClip behaves exactly like BeginGroup.
        /// </summary>
        public static void BeginGroup(Rect position) => Gui.PushGroup(position);
        public static void EndGroup() => Gui.PopGroup();
        public static void BeginClip(Rect position) => Gui.PushGroup(position);
        public static void EndClip() => Gui.PopGroup();

        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);

        public static void Label(Rect position, GUIContent content, GUIStyle style) =>
            Gui.Record("label", position, content?.text, style);

        /// <summary>True when the mouse (or a tap) went down and came up again on the button.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = Gui.NextControlId();
            Event e = Event.current;
            if (e == null) return false;
            Gui.Record("button", position, content?.text, style);
            switch (e.type)
            {
                case EventType.MouseDown:
                case EventType.TouchDown:
                    if (position.Contains(e.mousePosition)) { Gui.HotControl = id; e.Use(); }
                    return false;
                case EventType.MouseUp:
                case EventType.TouchUp:
                    if (Gui.HotControl == id)
                    {
                        Gui.HotControl = 0;
                        e.Use();
                        return position.Contains(e.mousePosition);
                    }
                    return false;
                default:
                    return false;
            }
        }

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill, true);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => DrawTexture(position, image, scaleMode, true);

        /// <summary>
        /// scaleMode and alphaBlend are ignored, so the whole position rectangle is recorded with
        /// GUI.color, whereas Unity fits the image into the rectangle by scaleMode.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) =>
            Gui.RecordTexture(position, image, color);

        /// <summary>
        /// Of the extra arguments only color is used; imageAspect, borderWidth and borderRadius are
        /// ignored here.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) =>
            Gui.RecordTexture(position, image, color);

        /// <summary>
        /// texCoords is ignored, so the texture is recorded over the full rectangle, while Unity
        /// draws only that part of the image.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => Gui.RecordTexture(position, image, color);
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) => Gui.RecordTexture(position, image, color);
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector2 p = pivotPoint + Gui.Offset;
            GUI.matrix = Matrix4x4.Translate(new Vector3(p.x, p.y, 0f)) * Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, angle))
                * Matrix4x4.Translate(new Vector3(-p.x, -p.y, 0f)) * GUI.matrix;
        }

        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            Vector2 p = pivotPoint + Gui.Offset;
            GUI.matrix = Matrix4x4.Translate(new Vector3(p.x, p.y, 0f)) * Matrix4x4.Scale(new Vector3(scale.x, scale.y, 1f))
                * Matrix4x4.Translate(new Vector3(-p.x, -p.y, 0f)) * GUI.matrix;
        }
    }
}

namespace UnityStandIn
{
    /// <summary>One thing OnGUI drew in a Repaint: what it was, its text (if any) and its rectangle on the screen.</summary>
    public sealed class GuiDraw
    {
        public string Kind;
        public string Text;
        public Rect ScreenRect;
        public Color Color;
        public override string ToString() =>
            $"{Kind} [{ScreenRect.x:0},{ScreenRect.y:0} {ScreenRect.width:0}x{ScreenRect.height:0}] {Text}";
    }

    /// <summary>The IMGUI host: the frame's events, the GUI matrix and groups, and what was drawn.</summary>
    public static class Gui
    {
        static readonly List<Event> s_Queued = new List<Event>();
        static List<GuiDraw> s_Drawing = new List<GuiDraw>();
        static readonly Stack<Vector2> s_Groups = new Stack<Vector2>();
        static bool s_Recording;
        static int s_ControlId;

        internal static Matrix4x4 Matrix = Matrix4x4.identity;
        internal static Vector2 Offset => s_Groups.Count > 0 ? s_Groups.Peek() : Vector2.zero;
        internal static int HotControl;

        /// <summary>Everything drawn in the last frame's Repaint, in drawing order.</summary>
        public static IReadOnlyList<GuiDraw> LastFrame { get; private set; } = new List<GuiDraw>();

        /// <summary>Queues a mouse or touch event (screen pixels, origin top left) for the next frame's OnGUI.</summary>
        public static void QueueEvent(EventType type, Vector2 screenPosition, int button = 0, Vector2 delta = default)
        {
            lock (s_Queued) s_Queued.Add(new Event(type, screenPosition, button, delta));
        }

        internal static void PushGroup(Rect r) => s_Groups.Push(Offset + r.position);

        internal static void PopGroup()
        {
            if (s_Groups.Count > 0) s_Groups.Pop();
        }

        internal static int NextControlId() => ++s_ControlId;

        internal static void Record(string kind, Rect rect, string text, GUIStyle style)
        {
            if (!s_Recording) return;
            s_Drawing.Add(new GuiDraw { Kind = kind, Text = text ?? "", ScreenRect = ToScreen(rect), Color = GUI.color * GUI.contentColor });
        }

        internal static void RecordTexture(Rect rect, Texture image, Color color)
        {
            if (!s_Recording) return;
            s_Drawing.Add(new GuiDraw { Kind = "texture", Text = image != null ? image.name : "", ScreenRect = ToScreen(rect), Color = color });
        }

        static Rect ToScreen(Rect r)
        {
            Vector2 o = Offset;
            Vector3 a = Matrix.MultiplyPoint3x4(new Vector3(r.x + o.x, r.y + o.y, 0f));
            Vector3 b = Matrix.MultiplyPoint3x4(new Vector3(r.xMax + o.x, r.yMax + o.y, 0f));
            Vector3 c = Matrix.MultiplyPoint3x4(new Vector3(r.x + o.x, r.yMax + o.y, 0f));
            Vector3 d = Matrix.MultiplyPoint3x4(new Vector3(r.xMax + o.x, r.y + o.y, 0f));
            float minX = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), maxX = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x));
            float minY = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y)), maxY = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
            return Rect.MinMaxRect(minX, minY, maxX, maxY);
        }

        /// <summary>Runs OnGUI on every script that has it: once per queued event, then for Repaint.</summary>
        internal static void RunFrame(List<MonoBehaviour> behaviours)
        {
            var guiScripts = new List<MonoBehaviour>();
            foreach (var mb in behaviours)
                if (!mb.m_Destroyed && mb.m_Messages.OnGUI != null && mb.m_Started && mb.isActiveAndEnabled) guiScripts.Add(mb);
            guiScripts.Sort((a, b) => a.m_Messages.ExecutionOrder.CompareTo(b.m_Messages.ExecutionOrder));

            List<Event> events;
            lock (s_Queued)
            {
                events = new List<Event>(s_Queued);
                s_Queued.Clear();
            }
            // Only the queued input events and one Repaint reach OnGUI, and no Layout event is
            // ever sent, whereas Unity calls OnGUI with Layout before each event.
            events.Add(new Event(EventType.Repaint, LastMouse, 0, Vector2.zero));
            foreach (var e in events)
                if (e.type != EventType.Repaint) LastMouse = e.m_ScreenPosition;

            s_Drawing = new List<GuiDraw>();
            foreach (var e in events)
            {
                s_Recording = e.type == EventType.Repaint;
                s_ControlId = 0;
                foreach (var mb in guiScripts)
                {
                    if (mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                    Matrix = Matrix4x4.identity;
                    s_Groups.Clear();
                    GUI.color = Color.white;
                    GUI.contentColor = Color.white;
                    GUI.backgroundColor = Color.white;
                    Event.current = e;
                    Engine.Invoke(mb, mb.m_Messages.OnGUI);
                }
            }
            Event.current = null;
            s_Recording = false;
            Matrix = Matrix4x4.identity;
            s_Groups.Clear();
            LastFrame = s_Drawing;
        }

        internal static Vector2 LastMouse;
    }
}
