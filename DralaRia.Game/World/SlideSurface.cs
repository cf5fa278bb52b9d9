using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Marks a slope a figure cannot stand on: a plain marker component.
    /// </summary>
    public sealed class SlideSurface : MonoBehaviour
    {
    }
}
