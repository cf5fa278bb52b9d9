/*
 * Shared base for the hands-on task devices. Setup stores the context, task step, clamped chapter,
 * accent colour and ease, then calls the subclass's Build, which uses them to make its props.
 * Helpers build struts, signs with word-wrapped text and grabbable rigidbody props. While running,
 * a subclass calls ReturnIfLost and Held on its props. Complete sets Done once, plays two sounds,
 * adds a green point light and publishes an InteractedEvent carrying the task id; WorldTaskHall
 * also reads Done to decide when to clear the device.
 */
using System;
using System.Text;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.World.Tasks
{
    /// <summary>
    /// Base for a hands-on mission device: builds its props, brings lost ones back, and tells
    /// the world once the task is done.
    /// </summary>
    public abstract class WorldTaskDevice : MonoBehaviour
    {
        protected GameContext Context { get; private set; }
        protected DralaRia.Content.TaskStep Task { get; private set; }
        protected int Chapter { get; private set; }
        protected Color Accent { get; private set; }
        protected int Ease { get; private set; }

        protected abstract void Build();
        private string _taskId;
        /// <summary>
        /// Set only by Complete and never cleared on this instance; starting over means building a
        /// new device.
        /// </summary>
        public bool Done { get; private set; }

        /// <summary>How far below or away a prop may stray before it is brought back.</summary>
        protected const float LostBelow = -3f;
        /// <summary>
        /// Horizontal radius, in local units, beyond which a prop counts as lost; only x and z are
        /// measured.
        /// </summary>
        protected const float LostAway = 14f;

        public void Setup(GameContext context, string taskId, DralaRia.Content.TaskStep task, int chapter, Color accent, int ease = 0)
        {
            Ease = ease;
            Context = context; Accent = accent; _taskId = taskId; Task = task;
            // The chapter is clamped to 1–4, so 0 becomes 1 and 7 becomes 4.
            Chapter = Mathf.Clamp(chapter, 1, 4);
            // Build runs last because subclasses read Context, Task and Accent while building.
            Build();
        }

        protected void Complete()
        {
            // This guard makes Complete run its effects only once per device, however often a
            // subclass calls it.
            if (Done)
            {
                return;
            }
            Done = true;
            // A sound, a glow, and the event the mission listens for.
            Context.Sound.Play("ui.mission_complete", transform.position + Vector3.up);
            Context.Sound.Play("world.sparkle", transform.position + Vector3.up * 2f);
            var glow = new GameObject("DoneGlow").AddComponent<Light>();
            glow.transform.SetParent(transform, false);
            glow.transform.localPosition = new Vector3(0f, 2.5f, 0f);
            glow.type = LightType.Point;
            glow.color = new Color(0.55f, 1f, 0.6f);
            glow.range = 8f;
            glow.intensity = 2.5f;
            // The event carries the task id given to Setup, with the verb interact.
            Context.Events.Publish(new InteractedEvent(_taskId, "interact"));
        }

        /// <summary>
        /// Materials come from the shared palette, looked up by colour and glow flag.
        /// </summary>
        protected Material Paint(Color color, bool glow = false) => Context.Palette.Get(color, glow);

        /// <summary>A straight visible spar from one point to another.</summary>
        protected static void Strut(Transform parent, Vector3 from, Vector3 to, float thickness, Material material)
        {
            var delta = to - from;
            // A near-zero span is skipped because it gives no direction to align the cube with.
            if (delta.sqrMagnitude < 0.0001f)
            {
                return;
            }
            // A cube is stood at the midpoint, stretched along y to the span's length, then turned
            // so its y axis points from one end to the other.
            Shapes.Visual(PrimitiveType.Cube, "Strut", parent, (from + to) / 2f,
                new Vector3(thickness, delta.magnitude, thickness), material,
                Quaternion.FromToRotation(Vector3.up, delta.normalized));
        }

        protected TextMesh Sign(Vector3 local, float width, string text, Color board, float textSize = 0.2f)
        {
            var frame = Shapes.Group("Sign", transform, local).transform;
            var posts = Paint(GreyboxPalette.Wood);
            // The legs sit 0.1 in from each edge and rise 1.8, carrying a board centred at 1.75.
            Shapes.Solid(PrimitiveType.Cube, "LegL", frame, new Vector3(-width / 2f + 0.1f, 0.9f, 0f),
                new Vector3(0.1f, 1.8f, 0.1f), posts);
            Shapes.Solid(PrimitiveType.Cube, "LegR", frame, new Vector3(width / 2f - 0.1f, 0.9f, 0f),
                new Vector3(0.1f, 1.8f, 0.1f), posts);
            Shapes.Bevel("Board", frame, new Vector3(0f, 1.75f, 0f), new Vector3(width, 0.9f, 0.08f),
                0.03f, Paint(board), true);
            // Characters per line are the width divided by an estimated glyph width of 0.42 ×
            // textSize, never fewer than 12. The truck sign's width of 2.2 at size 0.17 gives
            // floor(30.8) = 30. The label sits 0.06 in front of the board's centre.
            return Shapes.Label(Wrap(text, Mathf.Max(12, Mathf.FloorToInt(width / (textSize * 0.42f)))),
                frame, new Vector3(0f, 1.75f, -0.06f), textSize, Color.white, font: Context.Fonts.Heavy);
        }

        protected static string Wrap(string text, int max)
        {
            // Null, empty or already short text is returned unchanged.
            if (string.IsNullOrEmpty(text) || text.Length <= max)
            {
                return text;
            }
            var result = new StringBuilder();
            var line = 0;
            foreach (var word in text.Split(' '))
            {
                // Greedy wrap: a word stays on the current line if it fits after one space,
                // otherwise it starts a new line. The first word on a line is always taken, so a
                // word longer than max is left unbroken. For "aa bb cc" with max 5, "aa bb" fills
                // exactly 5, so "cc" moves down, giving "aa bb\ncc".
                if (line > 0 && line + 1 + word.Length > max)
                {
                    result.Append('\n');
                    line = 0;
                }
                else if (line > 0)
                {
                    result.Append(' ');
                    line++;
                }
                result.Append(word);
                line += word.Length;
            }
            return result.ToString();
        }

        /// <summary>A small dynamic body a child can carry off.</summary>
        protected static Rigidbody MakeProp(GameObject prop, Vector3 size, float mass, string id)
        {
            prop.AddComponent<BoxCollider>().size = size;
            var body = prop.AddComponent<Rigidbody>();
            body.mass = mass;
            // Interpolation smooths the drawn motion between physics steps.
            body.interpolation = RigidbodyInterpolation.Interpolate;
            PhysicsCompat.SetDamping(body, 0.05f, 0.5f);
            prop.AddComponent<Grabbable>().Init(id, true);
            return body;
        }

        /// <summary>
        /// A placed prop that has gone astray is carried back into the task quietly — but a held
        /// one stays where the child is holding it.
        /// </summary>
        protected bool ReturnIfLost(Rigidbody body, Vector3 home)
        {
            if (body == null)
            {
                return false;
            }
            // The test runs in the device's local space, so the limits move with the device.
            var local = transform.InverseTransformPoint(body.position);
            // A prop is lost when it is at or below y -3 or at least 14 units out horizontally
            // from the device origin.
            var away = local.y <= LostBelow || new Vector2(local.x, local.z).magnitude >= LostAway;
            if (!away)
            {
                return false;
            }
            var grab = body.GetComponent<Grabbable>();
            // A held prop is left where it is, even when it is far away.
            if (grab != null && grab.IsHeld)
            {
                return false;
            }
            // home is local, so it is turned into world space. The rotation is reset to the
            // device's own, and both velocities are zeroed so the prop does not keep moving.
            body.position = transform.TransformPoint(home);
            body.rotation = transform.rotation;
            PhysicsCompat.SetVelocity(body, Vector3.zero);
            body.angularVelocity = Vector3.zero;
            // Returns true only when the prop was moved, which lets callers skip it for this step.
            return true;
        }

        protected static bool Held(Rigidbody body)
        {
            // A null body counts as not held.
            var grab = body != null ? body.GetComponent<Grabbable>() : null;
            return grab != null && grab.IsHeld;
        }
    }
}
