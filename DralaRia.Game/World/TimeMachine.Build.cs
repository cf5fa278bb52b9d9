/*
 * Plain data holders: one gives the colours for a time machine's parts, and the other holds
 * references to a built machine's pieces.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed class TimeMachineStyle
    {
        public Color Platform;
        public Color Frame;
        public Color Accent;
        public Color Portal;
        public Color Swirl;
        public Color Console;
    }

    public sealed class TimeMachineParts
    {
        public Transform Root;
        public GameObject Console;
        public TimeTravelShow Show;
        public GameObject[] Portal;
        public Behaviour[] Spinners;
    }
}
