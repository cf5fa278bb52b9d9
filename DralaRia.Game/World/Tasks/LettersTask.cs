/*
 * Reads the task's word through LetterRules and lays out one numbered pad per letter along a
 * kerbed path. It then spawns physics letter cubes in two rows behind the path, each stored with
 * its letter and start position. Every frame, Update finds which unheld cube rests over which pad,
 * asks LetterRules whether the pads spell the word, and colours the pads. Once the word stays
 * spelled for RestSeconds with no cube held, Complete is called. If no spellable word comes back,
 * Build stops after the sign and Update completes the task RestSeconds after building.
 */
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World.Tasks
{
    // A word to spell: letter cubes are carried onto numbered pads along a
    // path, and the pads glow once the word is spelled and nothing is held.
    public sealed class LettersTask : WorldTaskDevice
    {
        /// <summary>
        /// Also sets the height limit in Update, where a cube above 1.2 × 0.56 = 0.672 is not read
        /// onto a pad.
        /// </summary>
        private const float Cube = 0.56f;
        /// <summary>
        /// Spacing of pad centres along x; half of it, 0.36, is both the z band and the x tolerance
        /// for reading a cube onto a pad.
        /// </summary>
        private const float PadGap = 0.72f;
        private const float RestSeconds = 1f;
        private const string Latin = "ABCDEFGHILMNOPRSTUVZ";
        private const string Cyrillic = "АБВГДЕИКЛМНОПРСТУ";

        private static readonly Color[] ToyColors =
        {
            new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.55f, 0.9f), new Color(0.35f, 0.75f, 0.4f),
            new Color(0.95f, 0.7f, 0.2f), new Color(0.65f, 0.4f, 0.85f), new Color(0.95f, 0.5f, 0.25f),
        };

        /// <summary>
        /// The stored start position is what ReturnIfLost is given in Update.
        /// </summary>
        private readonly System.Collections.Generic.List<(Rigidbody Rb, char Letter, Vector3 Home)> _cubes =
            new System.Collections.Generic.List<(Rigidbody, char, Vector3)>();
        private readonly System.Collections.Generic.List<Renderer> _pads = new System.Collections.Generic.List<Renderer>();
        /// <summary>
        /// One slot per pad holding the letter read there this frame, with '\0' for empty; Build
        /// adds one slot per pad, and Update clears them each frame.
        /// </summary>
        private readonly System.Collections.Generic.List<char> _read = new System.Collections.Generic.List<char>();
        private Material _padEmpty, _padFull, _padDone;
        private string _word;
        private float _restFor;
        private float _builtAt;

        protected override void Build()
        {
            _builtAt = Time.time;
            _word = DralaRia.Content.LetterRules.Spellable(Context.Text.Get(Task.Word));
            Sign(new Vector3(0f, 0f, 1.2f), 3.6f, Context.Text.Format("task.letters.sign", Context.Text.Get(Task.Word + ".hint")),
                new Color(0.5f, 0.3f, 0.7f), 0.2f);
            // Without a spellable word, no pads or cubes are built and the lists stay empty;
            // Update handles this case through its null check.
            if (_word == null) return;

            _padEmpty = Paint(new Color(0.85f, 0.85f, 0.9f));
            _padFull = Paint(new Color(1f, 0.85f, 0.35f));
            _padDone = Paint(new Color(0.4f, 0.95f, 0.5f), glow: true);
            var floor = Paint(new Color(0.62f, 0.6f, 0.58f));
            var curb = Paint(new Color(0.55f, 0.38f, 0.22f));

            // For four letters this is 3.18, reaching 0.19 past the outer pads' edges.
            var width = _word.Length * PadGap + 0.3f;
            // A path under the pads with a kerb on either side.
            Shapes.Visual(PrimitiveType.Cube, "Path", transform, new Vector3(0f, 0.01f, 0f), new Vector3(width, 0.02f, 0.92f), floor);
            for (var side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Kerb", transform, new Vector3(0f, 0.04f, side * 0.48f), new Vector3(width + 0.1f, 0.08f, 0.08f), curb);
            }

            for (var i = 0; i < _word.Length; i++)
            {
                // Pads are centred on the device at x = (i - (n - 1) / 2) × 0.72, so four pads sit
                // at -1.08, -0.36, 0.36 and 1.08; Update inverts this formula.
                var pad = Shapes.Visual(PrimitiveType.Cube, "Pad" + i, transform,
                    new Vector3((i - (_word.Length - 1) / 2f) * PadGap, 0.03f, 0f), new Vector3(0.64f, 0.04f, 0.64f), _padEmpty);
                _pads.Add(pad.GetComponent<Renderer>());
                var plate = Shapes.Label((i + 1).ToString(), transform, new Vector3((i - (_word.Length - 1) / 2f) * PadGap, 0.06f, -0.41f), 0.16f,
                    new Color(0.35f, 0.25f, 0.15f), false, Context.Fonts.Heavy);
                plate.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                _read.Add('\0');
            }

            // The letter cubes, in two rows, with the letter on every face.
            var cyrillic = _word[0] >= '\u0410' && _word[0] <= '\u044F';
            // Gives 1 up to chapter 2 and 2 after, shifted by Ease and never below 0; for example,
            // chapter 3 with Ease -3 gives 0.
            var safe = Mathf.Max(0, (Chapter <= 2 ? 1 : 2) + Ease);
            // The mask clears the sign bit so the seed is never negative.
            var lots = DralaRia.Content.LetterRules.Cubes(_word, safe, cyrillic ? Cyrillic : Latin, new System.Random(Task.Word.GetHashCode() & 0x7fffffff));

            for (var i = 0; i < lots.Count; i++)
            {
                // Cubes alternate between two rows, and i / 2 is the column; with 5 cubes, rows is
                // 3 and cube 4 lands in column 2 at x = 0.95 in row 0.
                int row = i % 2, rows = (lots.Count + 1) / 2;
                var home = new Vector3((i / 2 - (rows - 1) / 2f) * 0.95f, 0.3f, -1.6f - row * 0.95f);
                var cube = Shapes.Group("Letter" + lots[i], transform, home).transform;
                var body = ToyColors[i % ToyColors.Length];
                Shapes.Bevel("Cube", cube, Vector3.zero, Vector3.one * Cube, 0.13f, Paint(body));
                var face = Paint(Color.Lerp(body, Color.white, 0.35f));
                var fs = Cube * 0.72f;
                // Plates sit 0.002 and labels 0.01 outside the surface so neither shares a plane
                // with the cube; the bottom face gets neither.
                var off = Cube / 2f + 0.002f;
                Shapes.Visual(PrimitiveType.Cube, "Face", cube, new Vector3(0f, 0f, -off), new Vector3(fs, fs, 0.004f), face);
                Shapes.Visual(PrimitiveType.Cube, "Face", cube, new Vector3(0f, 0f, off), new Vector3(fs, fs, 0.004f), face);
                Shapes.Visual(PrimitiveType.Cube, "Face", cube, new Vector3(-off, 0f, 0f), new Vector3(0.004f, fs, fs), face);
                Shapes.Visual(PrimitiveType.Cube, "Face", cube, new Vector3(off, 0f, 0f), new Vector3(0.004f, fs, fs), face);
                Shapes.Visual(PrimitiveType.Cube, "Face", cube, new Vector3(0f, off, 0f), new Vector3(fs, 0.004f, fs), face);
                var ink = Color.Lerp(body, Color.black, 0.5f);
                var glyph = lots[i].ToString();
                var font = Context.Fonts.Heavy;
                var reach = Cube / 2f + 0.01f;
                Shapes.Label(glyph, cube, new Vector3(0f, 0f, -reach), 0.65f, ink, false, font);
                Shapes.Label(glyph, cube, new Vector3(0f, 0f, reach), 0.65f, ink, true, font);
                Shapes.Label(glyph, cube, new Vector3(-reach, 0f, 0f), 0.65f, ink, false, font).transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
                Shapes.Label(glyph, cube, new Vector3(reach, 0f, 0f), 0.65f, ink, false, font).transform.localRotation = Quaternion.Euler(0f, -90f, 0f);
                Shapes.Label(glyph, cube, new Vector3(0f, reach, 0f), 0.65f, ink, false, font).transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                _cubes.Add((MakeProp(cube.gameObject, Vector3.one * Cube, 2f, "task.letter"), lots[i], home));
            }
        }

        private void Update()
        {
            if (_word == null)
            {
                // No spellable word: the task completes after a short pause.
                if (Time.time - _builtAt > RestSeconds && !Done) Complete();
                return;
            }
            // Readings are rebuilt each frame, so lifting a cube off a pad empties that pad at
            // once.
            for (var i = 0; i < _read.Count; i++) _read[i] = '\0';
            var held = false;
            foreach (var (rb, letter, home) in _cubes)
            {
                if (ReturnIfLost(rb, home)) continue;
                // A held cube is never read, and any held cube stops the rest timer below.
                if (Held(rb)) { held = true; continue; }
                var local = transform.InverseTransformPoint(rb.position);
                if (Mathf.Abs(local.z) > PadGap / 2f || local.y > Cube * 1.2f) continue;
                // With four pads, local.x 0.5 gives round(0.69 + 1.5) = 2, whose centre 0.36 is
                // 0.14 away, so the cube reads on pad 2.
                var pad = Mathf.RoundToInt(local.x / PadGap + (_word.Length - 1) / 2f);
                if (pad < 0 || pad >= _read.Count) continue;
                // If two cubes rest on one pad, the later one in _cubes wins.
                if (Mathf.Abs(local.x - (pad - (_word.Length - 1) / 2f) * PadGap) < PadGap / 2f)
                    _read[pad] = letter;
            }
            var spelled = DralaRia.Content.LetterRules.Spelled(_word, _read);
            for (var i = 0; i < _pads.Count; i++)
                _pads[i].sharedMaterial = spelled ? _padDone : _read[i] != '\0' ? _padFull : _padEmpty;
            // Resets on any frame that is not spelled or has a held cube, so the finished word
            // must rest untouched for RestSeconds.
            _restFor = spelled && !held ? _restFor + Time.deltaTime : 0f;
            if (_restFor >= RestSeconds) Complete();
        }
    }
}
