/*
 * Declares a single-method check interface, a record of how a building looks (name, size, colours,
 * roof, lighting, door, window rows, sign offset and an area kept clear), and the two roof shapes.
 */
using DralaRia.Game.Activities;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.World
{
    public interface ISlowCheck { void Check(); }

    /// <summary>How a building looks and what it stands for.</summary>
    public struct LandmarkStyle
    {
        public string Name, NameKey;
        public Vector3 Size;
        public Color Wall, Trim, Roof, Accent;
        public RoofShape RoofShape;
        public bool Lit;
        public bool Door;
        public int WindowRows;
        public float SignForward;
        public Rect KeepClear;
    }

    public enum RoofShape
    {
        Flat,
        Gable
    }
}
