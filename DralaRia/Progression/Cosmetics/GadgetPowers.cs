using System;

namespace DralaRia.Progression.Cosmetics
{
    /// <summary>The powers a gadget can give, by the id a cosmetic names them with.</summary>
    public static class GadgetPowers
    {
        public const string Glide = "glide";
        public const string FeatherJump = "feather_jump";
        public const string Titan = "titan";
        public const string SeeSecrets = "see_secrets";
        public const string AirSpin = "air_spin";
        public const string Pathfinder = "pathfinder";
        public const string Dolphin = "dolphin";
        public const string Rewind = "rewind";
        public const string Portal = "portal";
        public const string FrostWalk = "frost_walk";
        public const string Pocket = "pocket";
        public const string Regroup = "regroup";

        public static bool IsKnown(string power) => Array.IndexOf(All, power) >= 0;

        /// <summary>The text key that says how to use the power.</summary>
        public static string HowKey(string power) => "gadget." + power + ".how";

        public static readonly string[] All =
        {
            Glide, FeatherJump, Titan, SeeSecrets, AirSpin, Pathfinder,
            Dolphin, Rewind, Portal, FrostWalk, Pocket, Regroup,
        };

        /// <summary>The powers that are used by pressing a button rather than always at work.</summary>
        public static readonly string[] Pressed = { Pocket, Portal, Regroup, Rewind };
    }
}
