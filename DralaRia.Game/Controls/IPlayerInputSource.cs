/*
 * Defines the input snapshot an input source exposes for each frame, along with a record
 * describing a tap action. Current returns a struct, so each read gives the caller its own copy.
 */
using UnityEngine;

namespace DralaRia.Game.Controls
{
    public interface IPlayerInputSource
    {
        /// <summary>
        /// A value copy of the frame; changing the result does not change the source.
        /// </summary>
        PlayerInputFrame Current { get; }
    }

    public struct PlayerInputFrame
    {
        public Vector3 MoveWorld;
        public Vector2 MoveRaw;
        public Vector2 Look;
        public float Zoom;
        public bool JumpPressed;
        public bool JumpHeld;
        public bool Sprint;
        public bool Crouch;
        public bool UsePressed;
        public bool GadgetPressed;
        public int MenuStep;
        /// <summary>-1 / 0 / +1 on the horizontal axis, whereas MenuStep is the vertical one.</summary>
        public int MenuStepX;
        public int ChoiceNumber;
        public int TapOption;
        public int SlideFrom;
        public int SlideTo;
        /// <summary>
        /// Nullable, so a frame without a map tap differs from a tap at the zero point.
        /// </summary>
        public Vector2? MapTap;
        public int TypedDigit;
        /// <summary>
        /// Tells whether TypedDigit holds a typed value, since 0 is itself a digit.
        /// </summary>
        public bool HasDigit;
        /// <summary>The characters typed this frame.</summary>
        public string Text;
        public bool PressKey;
        public bool BackPressed;
        public bool AltPressed;
        public bool HintPressed;
        public bool MenuPressed;
        public bool PausePressed;
        public bool MapPressed;
        public Vector2 Pan;
        public int ZoomStep;
        public int WheelStep;
        public float SwipeY;
        public bool GrabLeft;
        public bool GrabRight;
    }

    public struct TapAction
    {
        public int Choice;
        public int Option;
        public bool Slide;
        public bool Use;
        public bool MapPoint;
        public bool Hint;
        public string Text;
        /// <summary>
        /// An optional delegate attached to the tap.
        /// </summary>
        public System.Action Run;
    }
}
