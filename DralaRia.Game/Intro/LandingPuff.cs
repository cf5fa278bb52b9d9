/*
 * Waits for the player motor's first landing, then spawns a ring of dust spheres at that spot and
 * animates them outward for 0.9 s before removing them and itself. Init must be called to hook the
 * motor's Landed event. The handler unhooks itself after its first call, and OnDestroy unhooks it
 * too if no landing came.
 */
using System.Collections.Generic;
using UnityEngine;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.World;

namespace DralaRia.Game.Intro
{
    /// <summary>
    /// The first footfall of the trip: a wide puff of dust kicked up where
    /// the spawning player lands, rolling outward and gone in under a
    /// second.
    /// </summary>
    public sealed class LandingPuff : MonoBehaviour
    {
        private const int Puffs = 14;
        private const float Seconds = 0.9f;

        private PlayerMotor _motor;
        private GameContext _context;
        private Transform _ring;
        private readonly List<Transform> _puffs = new List<Transform>();
        private readonly List<Vector3> _directions = new List<Vector3>();
        /// <summary>
        /// Time of the landing, or -1 before it; Update does nothing until this is set.
        /// </summary>
        private float _landedAt = -1f;

        public void Init(PlayerMotor motor, GameContext context)
        {
            _motor = motor;
            _context = context;
            _motor.Landed += OnLanded;
        }

        private void OnLanded(float speed)
        {
            if (_landedAt >= 0f) return; // the first ground, and no other
            _landedAt = Time.time;
            _motor.Landed -= OnLanded;

            // The ring has no parent, so it stays where the player landed instead of following
            // them.
            _ring = Shapes.Group("LandingPuff", null, transform.position + Vector3.up * 0.15f).transform;
            Material dust = _context.Palette.Get(new Color(0.98f, 0.93f, 0.82f));
            for (int i = 0; i < Puffs; i++)
            {
                // Fourteen spheres spaced 2π/14 apart, about 25.7 degrees.
                float angle = i * Mathf.PI * 2f / Puffs;
                var direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                _directions.Add(direction);
                _puffs.Add(Shapes.Visual(PrimitiveType.Sphere, "Puff", _ring, direction * 0.4f,
                                         Vector3.one * 0.3f, dust).transform);
            }

            // The toast is skipped when the soul has no name yet.
            string name = _context.Story.Progress.Soul.CharacterName;
            if (!string.IsNullOrEmpty(name))
                _context.Players.ToastAll(_context.Text.Format("intro.landed", name));
        }

        private void Update()
        {
            if (_landedAt < 0f) return;
            float progress = (Time.time - _landedAt) / Seconds;
            if (progress >= 1f)
            {
                if (_ring != null) Destroy(_ring.gameObject);
                Destroy(this);
                return;
            }
            // Ease-out curve: at progress 0.5, eased is 0.75, so the puffs cover most of their 0.4
            // to 2.2 radius early.
            float eased = 1f - (1f - progress) * (1f - progress);
            // Peaks at 0.8 when progress is 1/2.4, then falls back to 0.05 at progress 0.83 and
            // stays there until removal.
            float swell = Mathf.Sin(Mathf.PI * Mathf.Min(1f, progress * 1.2f)) * 0.75f + 0.05f;
            for (int i = 0; i < _puffs.Count; i++)
            {
                _puffs[i].localPosition = _directions[i] * (0.4f + eased * 1.8f) +
                                          Vector3.up * eased * 0.35f;
                _puffs[i].localScale = Vector3.one * swell;
            }
        }

        private void OnDestroy()
        {
            if (_motor != null) _motor.Landed -= OnLanded;
            if (_ring != null) Destroy(_ring.gameObject);
        }
    }
}
