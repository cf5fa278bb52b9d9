using System;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.Player
{
    /// <summary>The body as the rest of the game sees it: where it is and what it is doing.</summary>
    public interface IBodyMotion
    {
        Vector3 Velocity { get; }
        bool IsGrounded { get; }
        bool IsCrouching { get; }
        bool IsPushing { get; }
        bool IsHanging { get; }
        bool IsSwimming { get; }
        bool IsKnockedOut { get; }
        /// <summary>How a seat poses this body; bodies that never sit stay None.</summary>
        SeatPose Pose { get; }
        event Action Jumped;
        event Action<float> Landed;
    }

    public enum Emote
    {
        None = 0,
        Wave = 1,
        Cheer = 2,
        Shrug = 3,
        Clap = 4,
        Photo = 5
    }
}
