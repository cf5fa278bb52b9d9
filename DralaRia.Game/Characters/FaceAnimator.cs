/*
 * Animates a character's face from its child objects. Init stores the face transform, head radius
 * and palette and schedules the first blink. Scan sorts the face's children by name into eyes,
 * other eye pieces, mouth pieces and brows, keeping each one's rest scale or pose so it can be put
 * back later. Each Update rescans when the child count changes, ends an expired expression, then
 * blinks, spins the dazed stars and flaps the talking mouth, but only for faces within range.
 * Express adds a temporary "Expression" child and hides the resting pieces it replaces, and
 * ClearExpression undoes this.
 */
using System.Collections.Generic;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    /// <summary>The cheap face brain: a timed eyelid blink, a few quick expressions and lip-move talking.</summary>
    public sealed class FaceAnimator : MonoBehaviour
    {
        /// <summary>
        /// Scan matches these names against the face's direct children. Eye parts are both squashed
        /// when blinking and hidden by expressions that draw their own eyes.
        /// </summary>
        static readonly HashSet<string> EyeParts = new HashSet<string> { "Eye", "Iris", "Pupil", "Glint" };
        static readonly HashSet<string> MouthParts = new HashSet<string> { "Smile", "Grin", "Teeth", "Oh", "Tongue" };
        /// <summary>
        /// FarSqr is compared with a squared distance, so faces farther than 30 units skip
        /// blinking, talking and star spin.
        /// </summary>
        const float BlinkSeconds = 0.13f, FarSqr = 900f;

        /// <summary>
        /// Scales are captured at rest, so each blink frame multiplies the original scale rather
        /// than an already squashed one.
        /// </summary>
        readonly List<(Transform eye, Vector3 scale)> _eyes = new List<(Transform, Vector3)>();
        readonly List<GameObject> _mouth = new List<GameObject>(), _eyeObjects = new List<GameObject>();
        readonly List<(Transform brow, Vector3 pos, Quaternion rot)> _brows = new List<(Transform, Vector3, Quaternion)>();
        Transform _face;
        float _radius;
        GreyboxPalette _palette;
        /// <summary>
        /// A child count is never -1, so the first Update always runs Scan.
        /// </summary>
        int _seenChildren = -1;
        /// <summary>
        /// _blink below zero means no blink is running; otherwise it holds the seconds since the
        /// current blink began.
        /// </summary>
        float _nextBlink, _blink = -1f;
        GameObject _expression, _talkMouth;
        Transform _stars;
        float _expressionUntil, _talkUntil, _talkFlip;
        bool _talkOpen;

        public void Init(Transform face, float radius, GreyboxPalette palette)
        {
            _face = face;
            _radius = radius;
            _palette = palette;
            // A random first delay of 1–4 s keeps characters built together from blinking in
            // unison.
            _nextBlink = Time.time + Random.Range(1f, 4f);
        }

        /// <summary>A timed expression — happy, surprised, dazed or sad — overriding the resting face.</summary>
        public void Express(string feeling, float seconds)
        {
            // Calls made before Init do nothing.
            if (_face == null) return;
            ClearExpression();
            // Scan runs before the Expression child is added; the count is then re-recorded so
            // Update does not rescan and undo the brow pose.
            Scan();
            _expression = new GameObject("Expression");
            _expression.transform.SetParent(_face, false);
            _seenChildren = _face.childCount;
            // Every listed feeling hides the resting mouth. Only "happy" and "dazed" also hide the
            // resting eyes, because they draw their own.
            switch (feeling)
            {
                case "happy":
                    MoveBrows(0.015f, 0f);
                    Hide(_mouth);
                    Hide(_eyeObjects);
                    CartoonHead.BuildMouth(_expression.transform, _radius, "grin", _palette);
                    CartoonHead.BuildHappyEyes(_expression.transform, _radius, _palette);
                    break;
                case "surprised":
                    MoveBrows(0.04f, -4f);
                    Hide(_mouth);
                    CartoonHead.BuildMouth(_expression.transform, _radius, "open", _palette);
                    break;
                case "dazed":
                    MoveBrows(-0.01f, 10f);
                    Hide(_mouth);
                    Hide(_eyeObjects);
                    CartoonHead.BuildMouth(_expression.transform, _radius, "open", _palette);
                    CartoonHead.BuildHappyEyes(_expression.transform, _radius, _palette);
                    BuildStars();
                    break;
                case "sad":
                    MoveBrows(0.01f, 18f);
                    Hide(_mouth);
                    CartoonHead.BuildMouth(_expression.transform, _radius, "frown", _palette);
                    break;
                default:
                    // An unknown feeling leaves the resting face that ClearExpression has already
                    // restored.
                    Destroy(_expression);
                    _expression = null;
                    return;
            }
            // A zero or negative duration is cleared on the next Update.
            _expressionUntil = Time.time + seconds;
        }

        void BuildStars()
        {
            // The stars form a ring above and behind the head, scaled by the radius.
            _stars = Shapes.Group("Stars", _expression.transform,
                new Vector3(0f, _radius * 1.25f, -_radius * 0.9f)).transform;
            var gold = _palette.Get(new Color(1f, 0.85f, 0.2f));
            for (int i = 0; i < 3; i++)
            {
                // Three stars 120° apart. Each is two overlapping cubes turned differently.
                float angle = i * Mathf.PI * 2f / 3f;
                var dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                var star = dir * _radius * 0.9f;
                var size = Vector3.one * _radius * 0.22f;
                Shapes.Visual(PrimitiveType.Cube, "Star", _stars, star, size, gold, Quaternion.Euler(45f, 0f, 45f));
                Shapes.Visual(PrimitiveType.Cube, "Star", _stars, star, size, gold, Quaternion.Euler(0f, 45f, 0f));
            }
        }

        /// <summary>Keeps the mouth moving for about <paramref name="seconds"/> (a line is being said).</summary>
        public void Talk(float seconds) => _talkUntil = Mathf.Max(_talkUntil, Time.time + seconds);

        void Update()
        {
            if (_face == null) return;
            if (_face.childCount != _seenChildren) Scan();
            // Expiry is checked before the distance cut-off, so expressions still end on faces out
            // of range.
            if (_expression != null && Time.time >= _expressionUntil) ClearExpression();
            if (ViewPoints.SqrDistance(_face.position) > FarSqr) return;
            // The stars turn at 240 degrees per second.
            if (_stars != null) _stars.localRotation = Quaternion.Euler(0f, Time.time * 240f, 0f);
            UpdateBlink();
            UpdateTalk();
        }

        void UpdateBlink()
        {
            if (_blink < 0f && Time.time >= _nextBlink)
            {
                _blink = 0f;
                // There is a 15% chance of a quick second blink 0.35 s after this one starts.
                // Otherwise the next blink comes 2.2–5.5 s later.
                _nextBlink = Time.time + (Random.value < 0.15f ? 0.35f : Random.Range(2.2f, 5.5f));
            }
            if (_blink < 0f) return;
            _blink += Time.deltaTime;
            float phase = Mathf.Clamp01(_blink / BlinkSeconds);
            // closed forms a triangle over the blink. Phase 0 gives 0, phase 0.5 gives 1 and phase
            // 1 gives 0. At 0.065 s the eyes reach 8% of their rest height.
            float closed = 1f - Mathf.Abs(phase * 2f - 1f);
            foreach (var (eye, scale) in _eyes)
                if (eye != null)
                    eye.localScale = new Vector3(scale.x, scale.y * Mathf.Lerp(1f, 0.08f, closed), scale.z);
            if (phase >= 1f) _blink = -1f;
        }

        void UpdateTalk()
        {
            // An active expression stops the talking. When talking ends, an open mouth is closed
            // once.
            bool talking = Time.time < _talkUntil && _expression == null;
            if (!talking)
            {
                if (_talkOpen) SetTalkOpen(false);
                return;
            }
            _talkFlip -= Time.deltaTime;
            if (_talkFlip > 0f) return;
            // The mouth toggles every 0.07–0.14 s, so each open or closed state lasts a different
            // time.
            _talkFlip = Random.Range(0.07f, 0.14f);
            SetTalkOpen(!_talkOpen);
        }

        void SetTalkOpen(bool open)
        {
            _talkOpen = open;
            if (open)
            {
                if (_talkMouth == null)
                {
                    _talkMouth = new GameObject("TalkMouth");
                    _talkMouth.transform.SetParent(_face, false);
                    CartoonHead.BuildMouth(_talkMouth.transform, _radius, "open", _palette);
                    // Scan records the new child count so Update does not rescan. TalkMouth itself
                    // is skipped by name.
                    Scan();
                }
                _talkMouth.SetActive(true);
                foreach (var part in _mouth)
                    if (part != null) part.SetActive(false);
            }
            else
            {
                if (_talkMouth != null) _talkMouth.SetActive(false);
                // While an expression is showing, the resting mouth stays hidden when the talk
                // mouth closes.
                if (_expression == null)
                    foreach (var part in _mouth)
                        if (part != null) part.SetActive(true);
            }
        }

        void MoveBrows(float raise, float innerUp)
        {
            // The raise is scaled relative to a 0.31 radius. For example, 0.04 at radius 0.62
            // lifts the brows by 0.08.
            float shift = raise * _radius / 0.31f;
            foreach (var (brow, pos, rot) in _brows)
            {
                if (brow == null) continue;
                float side = Mathf.Sign(pos.x);
                brow.localPosition = pos + new Vector3(0f, shift, 0f);
                // The tilt turns about the axis through the brow's rest position. The side sign
                // mirrors it, so the left and right brows tilt symmetrically.
                brow.localRotation = Quaternion.AngleAxis(-side * innerUp, pos.normalized) * rot;
            }
        }

        void ClearExpression()
        {
            foreach (var (brow, pos, rot) in _brows)
                if (brow != null) brow.SetLocalPositionAndRotation(pos, rot);
            if (_expression != null)
            {
                // Taken off the face first, so the child count drops now rather than at the end
                // of the frame, after a new expression has recorded it.
                _expression.transform.SetParent(null, false);
                Destroy(_expression);
            }
            _expression = null;
            foreach (var part in _mouth) if (part != null) part.SetActive(true);
            foreach (var part in _eyeObjects) if (part != null) part.SetActive(true);
        }

        static void Hide(List<GameObject> parts)
        {
            foreach (var part in parts) if (part != null) part.SetActive(false);
        }

        /// <summary>Records the face's eyes, mouth and brows — re-run whenever the face's children change.</summary>
        void Scan()
        {
            // Eye scales are restored before the lists are cleared, so a half-closed eye is never
            // recorded as its rest scale.
            foreach (var (eye, scale) in _eyes) if (eye != null) eye.localScale = scale;
            _eyes.Clear();
            _mouth.Clear();
            _eyeObjects.Clear();
            foreach (var (brow, pos, rot) in _brows)
                if (brow != null) brow.SetLocalPositionAndRotation(pos, rot);
            _brows.Clear();
            // Any running blink is cancelled, since the eye list has been rebuilt.
            _blink = -1f;
            foreach (Transform child in _face)
            {
                // The overlay groups are skipped, so their mouths and eyes are never treated as
                // resting features to hide or restore.
                if (child.name == "Expression" || child.name == "TalkMouth") continue;
                if (EyeParts.Contains(child.name))
                {
                    _eyes.Add((child, child.localScale));
                    _eyeObjects.Add(child.gameObject);
                }
                else if (child.name == "Lid" || child.name == "EyeArch")
                    _eyeObjects.Add(child.gameObject);
                else if (MouthParts.Contains(child.name))
                    _mouth.Add(child.gameObject);
                else if (child.name == "Brow")
                    _brows.Add((child, child.localPosition, child.localRotation));
            }
            _seenChildren = _face.childCount;
        }
    }
}
