using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>A famous building a skills window stands outside, named for the work inside it.</summary>
    public sealed class SkillBuilding
    {
        /// <summary>Gets the stable identifier, which opens the building's window.</summary>
        public string Id { get; set; }

        /// <summary>Gets the building's own name.</summary>
        public string Name { get; set; }

        /// <summary>Gets the localisation key of the name.</summary>
        public string NameKey { get; set; }

        /// <summary>Gets the key of the skill the building is a subject of.</summary>
        public string SkillKey { get; set; }

        /// <summary>Gets the group the building is filed under.</summary>
        public string Group { get; set; }

        /// <summary>Gets the angle clockwise from north, in degrees.</summary>
        public float Angle { get; set; }

        /// <summary>Gets the width, in metres.</summary>
        public float Width { get; set; }

        /// <summary>Gets the height, in metres.</summary>
        public float Height { get; set; }

        /// <summary>Gets the depth, in metres.</summary>
        public float Depth { get; set; }

        /// <summary>Gets the roof.</summary>
        public string Roof { get; set; }

        /// <summary>Gets the walls.</summary>
        public string Wall { get; set; }

        /// <summary>Gets the trim.</summary>
        public string Trim { get; set; }

        /// <summary>Gets the roof's colour.</summary>
        public string RoofColor { get; set; }

        /// <summary>Gets the second colour.</summary>
        public string Accent { get; set; }

        /// <summary>Gets the emblem on the gable, by name.</summary>
        public string Emblem { get; set; }

        /// <summary>Gets the look the building is drawn in.</summary>
        public string Look { get; set; }

        /// <summary>Gets the names of this building's stations.</summary>
        public List<string> Stations { get; set; } = new List<string>();

        /// <summary>Gets the worker who keeps the building — a person the player talks to first.</summary>
        public SkillBuildingGiver Giver { get; set; }

        /// <summary>Gets half the diagonal of the building's footprint, in metres.</summary>
        public double Reach => Math.Sqrt(Width * Width + Depth * Depth) / 2.0;
    }

    /// <summary>The worker who keeps a building.</summary>
    public sealed class SkillBuildingGiver
    {
        /// <summary>Gets the stable identifier.</summary>
        public string Id { get; set; }

        /// <summary>Gets the localisation key of the name.</summary>
        public string NameKey { get; set; }

        /// <summary>Gets the compiled conversation the worker speaks first of all.</summary>
        public string Dialogue { get; set; }

        /// <summary>Gets the worker's body.</summary>
        public string Body { get; set; }

        /// <summary>Gets how tall the worker is built, in the figures' own proportions.</summary>
        public float Height { get; set; } = 1f;

        /// <summary>Gets the skin.</summary>
        public string Skin { get; set; }

        /// <summary>Gets the hair.</summary>
        public string Hair { get; set; }

        /// <summary>Gets the trousers.</summary>
        public string Trousers { get; set; }

        /// <summary>Gets the hat, or none.</summary>
        public string Hat { get; set; }

        /// <summary>Gets the glasses, or none.</summary>
        public string Glasses { get; set; }

        /// <summary>Gets what is worn round the neck, or none.</summary>
        public string Neck { get; set; }
    }

    /// <summary>A group a building is filed under, with the key of its heading.</summary>
    public sealed class SkillBuildingGroup
    {
        /// <summary>Gets the group's name, as the buildings file says it.</summary>
        public string Id { get; set; }

        /// <summary>Gets the localisation key of the heading.</summary>
        public string LabelKey { get; set; }
    }
}
