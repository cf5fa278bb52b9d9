/*
 * Declares the seat control contract (Enter, Drive each frame with input and delta time, Exit, and
 * Jump returning a bool) and the pose a seat gives a body.
 */
using DralaRia.Game.Controls;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    public interface ISeatControl
    {
        void Enter();
        void Drive(PlayerInputFrame frame, float dt);
        void Exit();
        bool Jump();
    }

    /// <summary>How a seat poses the body.</summary>
    public enum SeatPose
    {
        None = 0,
        Sitting = 1,
        Standing = 2,
        Hidden = 3
    }
}
