using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    /// <summary>
    /// Handling numbers for the boats: top speed, acceleration, turn rate, how deep the hull
    /// sits, and whether it is paddled or sailed.
    /// </summary>
    public struct BoatTuning
    {
        /// <summary>
        /// Metres a second, going by the other per-second rates here.
        /// </summary>
        public float TopSpeed;
        public float Acceleration;
        // Degrees a second.
        public float TurnRate;
        // How deep the hull sits in the water — a caravel sits lower than a kayak.
        public float Draft;
        /// <summary>
        /// Paddled and Sailed default to false, so the motorboat is neither.
        /// </summary>
        public bool Paddled;
        public bool Sailed;

        /// <summary>
        /// Each preset returns a fresh copy, so changing one leaves the others alone.
        /// </summary>
        public static BoatTuning Motorboat => new BoatTuning { TopSpeed = 13f, Acceleration = 5f, TurnRate = 70f, Draft = 0.30f };
        public static BoatTuning Kayak => new BoatTuning { TopSpeed = 4.5f, Acceleration = 2.2f, TurnRate = 85f, Draft = 0.14f, Paddled = true };
        public static BoatTuning Caravel => new BoatTuning { TopSpeed = 7f, Acceleration = 1.5f, TurnRate = 25f, Draft = 0.9f, Sailed = true };
        public static BoatTuning Dugout => new BoatTuning { TopSpeed = 3.5f, Acceleration = 1.8f, TurnRate = 70f, Draft = 0.16f, Paddled = true };
        public static BoatTuning Papyrus => new BoatTuning { TopSpeed = 3f, Acceleration = 1.4f, TurnRate = 55f, Draft = 0.20f, Paddled = true };
    }
}
