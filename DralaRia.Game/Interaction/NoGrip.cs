/*
 * An empty component, whose only effect is being attached to an object.
 */
using UnityEngine;

namespace DralaRia.Game.Interaction
{
    public sealed class NoGrip : MonoBehaviour
    {
    }
}
