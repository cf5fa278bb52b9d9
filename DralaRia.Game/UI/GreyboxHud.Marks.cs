/*
 * Private data shapes for the HUD: an immutable Mark pairs a mark kind with a 2D position, a
 * player number and an away flag, while a mutable Bit holds one particle's motion, timing, size,
 * spin, colour and kind.
 */
using UnityEngine;

namespace DralaRia.Game.UI;

public sealed partial class GreyboxHud : MonoBehaviour
{
    private readonly struct Mark
    {
        public readonly MarkKind Kind;
        public readonly Vector2 At;
        public readonly int Player;
        public readonly bool Away;
        public Mark(MarkKind kind, Vector2 at, int player = 0, bool away = false)
        { Kind = kind; At = at; Player = player; Away = away; }
    }

    private enum MarkKind { NewMission, MissionStep, Beacon, Player }

    private enum Bits { Dust, Drops, Sparkles, Crumbs, Confetti, Smoke }
    private struct Bit
    {
        public Vector2 At, Speed; public float Born, Life, Size, Spin;
        public Color Colour; public Bits Kind;
    }
}
