using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// One sighting through the telescope - the picture, name and fact shown, and for
    /// how long it holds.
    /// </summary>
    public sealed class SkyView
    {
        /// <summary>
        /// The point the sighting is shown at.
        /// </summary>
        public Vector3 At { get; private set; }
        public Texture Eyepiece { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// One fact about the body shown with its name, or null when there is none.
        /// </summary>
        public string Fact { get; private set; }
        /// <summary>
        /// Whether this is the first sighting of a body.
        /// </summary>
        public bool New { get; private set; }
        public float ShownAt { get; private set; }
        public float Until { get; private set; }

        public bool IsShowing(float now)
        {
            // Hiding needs no texture; a sighting shown with a null texture counts as not showing.
            return Eyepiece != null && now < Until;
        }

        public void Show(Texture eyepiece, string name, string fact, bool isNew, float now,
            float seconds, Vector3 at)
        {
            At = at;
            Eyepiece = eyepiece;
            Name = name;
            Fact = fact;
            New = isNew;
            ShownAt = now;
            Until = now + seconds;
        }

        /// <summary>
        /// Ends the sighting within half a second.
        /// </summary>
        public void Hide(float now)
        {
            // Never lengthens a sighting: one with under half a second left keeps its own end.
            Until = Mathf.Min(Until, now + 0.5f);
        }
    }
}
