/*
 * Collects references to one character's transforms and renderers (limbs, head and its radius,
 * neck, face, torso and clothing details) in one object.
 */
using System.Collections.Generic;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    /// <summary>Named references into a rig built by <see cref="CharacterRigBuilder"/>.</summary>
    public sealed class CharacterRig
    {
        public Transform Visual;
        public Transform Head, HeadCentre;
        public float HeadRadius;
        public Transform LeftArm, RightArm;
        public LegRig LeftLeg, RightLeg;

        public Renderer Torso;
        public Transform Belt, Pocket, CollarL, CollarR;
        public Transform Face;
        public Transform Neck;

        public Transform Back;
        /// <summary>
        /// The renderer lists are readonly, so each starts empty and can be filled but never
        /// swapped for a different list.
        /// </summary>
        public readonly List<Renderer> Skin = new List<Renderer>();
        public readonly List<Renderer> Sleeves = new List<Renderer>();
        public readonly List<Renderer> Trousers = new List<Renderer>();
        public readonly List<Renderer> Shoes = new List<Renderer>();
        public readonly List<Renderer> Trim = new List<Renderer>();
    }
}
