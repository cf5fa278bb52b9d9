using DralaRia.Game.Controls;
using DralaRia.MiniGames.Mines;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        // Where the last backdrop was laid, and the body it was laid for: SceneY reads
        // heights in the picture from it.
        private Rect _backdropBody, _backdropRect;

        /// <summary>Draws the picture stretched over the rect, tinted. Draws on
        /// repaint only, and nothing for a missing picture.</summary>
        private static void ArtSprite(Rect rect, Texture2D picture)
        {
            ArtSprite(rect, picture, Color.white);
        }

        private static void ArtSprite(Rect rect, Texture2D picture, Color tint)
        {
            if (picture == null || Event.current.type != EventType.Repaint)
            {
                return;
            }
            // The tint is multiplied into the current GUI colour, so a fade the caller has
            // already set still holds; the colour is put back afterwards.
            Color saved = GUI.color;
            GUI.color = new Color(saved.r * tint.r, saved.g * tint.g, saved.b * tint.b, saved.a * tint.a);
            GUI.DrawTexture(rect, picture, ScaleMode.StretchToFill, true);
            GUI.color = saved;
        }

        /// <summary>ArtSprite turned by degrees (clockwise on screen) about the
        /// pivot.</summary>
        private static void ArtSpriteTurned(Rect rect, Texture2D picture, Vector2 pivot, float degrees)
        {
            ArtSpriteTurned(rect, picture, pivot, degrees, Color.white);
        }

        private static void ArtSpriteTurned(Rect rect, Texture2D picture, Vector2 pivot, float degrees, Color tint)
        {
            if (picture == null || Event.current.type != EventType.Repaint)
            {
                return;
            }
            Matrix4x4 saved = GUI.matrix;
            GUI.matrix = saved * Matrix4x4.Translate(pivot) * Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, degrees)) * Matrix4x4.Translate(-pivot);
            ArtSprite(rect, picture, tint);
            GUI.matrix = saved;
        }

        /// <summary>Draws only part of the picture: crop is in fractions of the
        /// picture, measured from its top left, as the source rects are.</summary>
        private static void ArtCropped(Rect rect, Texture2D picture, Rect crop, Color tint)
        {
            if (picture == null || Event.current.type != EventType.Repaint)
            {
                return;
            }
            Color saved = GUI.color;
            GUI.color = new Color(saved.r * tint.r, saved.g * tint.g, saved.b * tint.b, saved.a * tint.a);
            // Texture coordinates start at the bottom, so the band is flipped: a crop from the top
            // down to 0.88 reads v from 0.12 to 1.
            GUI.DrawTextureWithTexCoords(rect, picture, new Rect(crop.x, 1f - crop.yMax, crop.width, crop.height), true);
            GUI.color = saved;
        }

        /// <summary>A clock hand picture, drawn pointing up from the centre and
        /// turned by degrees: 0 is twelve o'clock, 90 is three.</summary>
        private static void ArtHand(Vector2 centre, Texture2D hand, float length, float degrees, Color tint)
        {
            if (hand == null)
            {
                return;
            }
            // The width follows the picture's shape; the foot of the hand sits on the centre.
            float width = length * hand.width / hand.height;
            ArtSpriteTurned(new Rect(centre.x - width / 2f, centre.y - length, width, length), hand, centre, degrees, tint);
        }

        /// <summary>Nine-slice of the whole picture: the corners take edge of the
        /// picture's shorter side and are drawn border units wide; only the middle
        /// stretches.</summary>
        private static void ArtNineSlice(Rect rect, Texture2D picture, float edge, float border, Color tint)
        {
            if (picture == null)
            {
                return;
            }
            float cut = Mathf.Max(1f, Mathf.Min(picture.width, picture.height) * edge);
            Color saved = GUI.color;
            GUI.color = new Color(saved.r * tint.r, saved.g * tint.g, saved.b * tint.b, saved.a * tint.a);
            ArtSliceSource(rect, picture, new Rect(0f, 0f, picture.width, picture.height), cut, cut, cut, cut, border / cut);
            GUI.color = saved;
        }

        /// <summary>The set's backdrop, filling the body with its shape kept: the
        /// overflow is cut evenly from both sides. False when the set has no such
        /// picture, so the caller draws its plain version.</summary>
        private bool MiniBackdrop(Rect body, string set, string name)
        {
            Texture2D picture = MiniArt.Get(set, name);
            if (picture == null)
            {
                return false;
            }
            // The picture is scaled to cover the body and centred on it; what reaches past the
            // body is clipped by the group.
            float scale = Mathf.Max(body.width / picture.width, body.height / picture.height);
            _backdropBody = body;
            _backdropRect = new Rect(body.center.x - picture.width * scale / 2f, body.center.y - picture.height * scale / 2f,
                picture.width * scale, picture.height * scale);
            if (Event.current.type == EventType.Repaint)
            {
                GUI.BeginGroup(body);
                GUI.DrawTexture(new Rect(_backdropRect.x - body.x, _backdropRect.y - body.y, _backdropRect.width, _backdropRect.height),
                    picture, ScaleMode.StretchToFill, false);
                GUI.EndGroup();
            }
            return true;
        }

        /// <summary>The screen height of a line in the backdrop, given as a share
        /// of the picture's height (0 top, 1 bottom). It can lie below the body when
        /// the picture is cut there; without a backdrop for this body, the share of
        /// the body.</summary>
        private float SceneY(Rect body, float share)
        {
            Rect scene = _backdropBody == body ? _backdropRect : body;
            return scene.y + scene.height * share;
        }

        /// <summary>One line of text in the given colour with a dark outline, so
        /// it reads over any backdrop. The font shrinks until the line fits.</summary>
        private void OutlinedLabel(Rect rect, string text, int fontSize, Color color)
        {
            var style = new GUIStyle(_resultTitle) { fontSize = fontSize, wordWrap = false, alignment = TextAnchor.MiddleCenter };
            style = FitStyle(style, text, rect);
            // The outline fades with the text, so a fading label leaves no dark ghost.
            style.normal.textColor = new Color(0.1f, 0.06f, 0.12f, 0.85f * color.a);
            float off = Mathf.Max(2f, style.fontSize * 0.07f);
            foreach (var d in new Vector2[] { new Vector2(-off, 0f), new Vector2(off, 0f),
                new Vector2(0f, -off), new Vector2(0f, off) })
            {
                UiText.Label(new Rect(rect.x + d.x, rect.y + d.y, rect.width, rect.height), text, style);
            }
            style.normal.textColor = color;
            UiText.Label(rect, text, style);
        }

        /// <summary>The ask on a wooden sign: a wood rim round a paper face, the
        /// text in dark ink, fitted to the sign. Needs no art.</summary>
        private void WoodSign(Rect sign, string text, int fontSize)
        {
            if (_signText == null)
            {
                _signText = new GUIStyle(_resultTitle) { wordWrap = true, alignment = TextAnchor.MiddleCenter };
                _signText.normal.textColor = SignInk;
            }
            Panel(new Rect(sign.x - 7f, sign.y - 7f, sign.width + 14f, sign.height + 14f), SignWood, true);
            Panel(sign, SignPaper);
            var inner = new Rect(sign.x + 16f, sign.y + 4f, sign.width - 32f, sign.height - 8f);
            UiText.Label(inner, text, FitStyle(new GUIStyle(_signText) { fontSize = fontSize }, text, inner));
        }

        // A text answer drawn as one of the cartoon fish, bobbing and facing the
        // way it swims, the answer written on its body.
        private void DrawFishArt(Rect at, int index, bool toRight, string label)
        {
            Texture2D fish = MiniArt.Get(CatchArt, CatchFish[index % CatchFish.Length]) ?? MiniArt.Get(CatchArt, "fish_orange");
            float phase = Time.unscaledTime * 6f + index * 1.9f;
            float bob = 0.05f * Mathf.Sin(phase);
            // The same breathing squash as the colour fish, kept to the picture's shape.
            float height = at.height * CatchTallScale * (1f - bob);
            float width = Mathf.Min(at.width * CatchArtSlimMax * 1.25f, height * fish.width / fish.height) * (1f + bob);
            Rect body = new(at.center.x - width / 2f, at.center.y - height / 2f, width, height);
            // The pictures face right; one swimming left is mirrored.
            if (toRight)
            {
                ArtSprite(body, fish, Color.white);
            }
            else
            {
                ArtMirrored(body, fish);
            }
            // The label sits on the fish's oval; mirrored, the oval is mirrored too.
            float ovalX = toRight ? FishOval.x : 1f - FishOval.xMax;
            Rect inner = new(body.x + body.width * ovalX, body.y + body.height * FishOval.y,
                body.width * FishOval.width, body.height * FishOval.height);
            if (string.IsNullOrEmpty(label))
            {
                return;
            }
            _cellText ??= new GUIStyle(_resultTitle) { fontSize = 34 };
            GUIStyle style = new(FitStyle(_cellText, label, inner)) { normal = { textColor = CellInk } };
            UiText.Label(inner, label, style);
        }

        /// <summary>
        /// The hidden-trap field: the ask on a sign, the flags left, the grid of squares (opened
        /// ones with their count in its ink, flags, and the traps once the square is answered)
        /// and the open/flag switch under it.
        /// </summary>
        private void DrawMines(Rect body, MinesGame game, ActivityController activity)
        {
            bool art = MiniBackdrop(body, MinesArt, "background");
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == MinesGame.Step.Waiting || game.Current == MinesGame.Step.Done || game.Size == 0)
            {
                return;
            }
            if (_minesNumber == null)
            {
                _minesNumber = new GUIStyle(_resultTitle) { fontSize = 40, alignment = TextAnchor.MiddleCenter };
            }
            float now = Time.unscaledTime;
            int size = game.Size;
            int count = size * size;
            // The seen arrays are rebuilt for a new field, with every square taken as already
            // seen, so a resumed field does not pop all at once.
            if (_minesOpenSeen == null || _minesOpenSeen.Length != count || game.Current != _minesStep && game.Current == MinesGame.Step.Solving)
            {
                _minesOpenSeen = (bool[])game.Opened.Clone();
                _minesFlagSeen = (bool[])game.Flag.Clone();
                _minesOpenedAt = new float[count];
                _minesFlaggedAt = new float[count];
                _minesFlags = game.Flags;
                _minesFlagMode = game.FlagMode;
            }
            if (game.Current != _minesStep)
            {
                if (game.Current == MinesGame.Step.Right) ArtSound.Play("fx.collect");
                else if (game.Current == MinesGame.Step.Wrong) ArtSound.Play(game.Sprung >= 0 ? "fx.burst" : "fx.thud");
                _minesStep = game.Current;
                _minesStepAt = now;
            }
            // New openings and flags are timed for their pop, and heard once, on repaint only.
            if (Event.current.type == EventType.Repaint)
            {
                bool opened = false;
                for (int i = 0; i < count; i++)
                {
                    if (game.Opened[i] && !_minesOpenSeen[i]) { _minesOpenedAt[i] = now; opened = true; }
                    if (game.Flag[i] && !_minesFlagSeen[i]) _minesFlaggedAt[i] = now;
                    _minesOpenSeen[i] = game.Opened[i];
                    _minesFlagSeen[i] = game.Flag[i];
                }
                if (opened) ArtSound.Play("fx.swish", 0.4f, 1.2f, 0.06f);
                else if (game.Flags != _minesFlags) ArtSound.Play("fx.stamp", 0.5f, 1f, 0.06f);
                if (game.FlagMode != _minesFlagMode) ArtSound.Play("fx.pop", 0.5f, 1f, 0.06f);
                _minesFlags = game.Flags;
                _minesFlagMode = game.FlagMode;
            }
            bool solving = game.Current == MinesGame.Step.Solving;
            bool answered = game.Current == MinesGame.Step.Right || game.Current == MinesGame.Step.Wrong;

            float y = body.y + 70f;
            float signWidth = Mathf.Min(1000f, body.width - 60f);
            Rect ask = new Rect(body.center.x - signWidth / 2f, y, signWidth, _upright ? 110f : 72f);
            WoodSign(ask, _text.Get("mines.ask"), 34);
            y = ask.yMax + 8f;
            string flags = _text.Format("mines.count", game.Flags.ToString(), game.Traps.ToString());
            OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight), flags, 24, Color.white);
            y += 40f;
            if (game.TimeLimit > 0d)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect track = new Rect(ask.x + 60f, y, ask.width - 120f, 12f);
                Panel(new Rect(track.x - 3f, track.y - 3f, track.width + 6f, track.height + 6f), new Color(0.2f, 0.12f, 0.08f, 0.6f), false);
                if (left > 0f)
                    Panel(new Rect(track.x, track.y, Mathf.Max(12f, track.width * left), track.height), left < 0.3f ? Wrong : Sun, false);
                y += 20f;
            }

            float bottomBlock = _upright ? 110f : 76f;
            float gridSpace = Mathf.Max(220f, Mathf.Min(body.width - 40f, body.yMax - y - bottomBlock - 20f));
            float unit = gridSpace / size;
            Rect grid = new Rect(body.center.x - gridSpace / 2f, y, gridSpace, gridSpace);
            Rect frame = new Rect(grid.x - 9f, grid.y - 9f, grid.width + 18f, grid.height + 18f);
            if (answered)
                Panel(new Rect(frame.x - 5f, frame.y - 5f, frame.width + 10f, frame.height + 10f),
                    game.Current == MinesGame.Step.Right ? Done : Wrong, true);
            Panel(frame, art ? SignWood : Ink, true);

            Texture2D closed = MiniArt.Get(MinesArt, "cell_closed");
            Texture2D open = MiniArt.Get(MinesArt, "cell_open");
            Texture2D flag = MiniArt.Get(MinesArt, "flag");
            Texture2D trap = MiniArt.Get(MinesArt, "trap");
            for (int i = 0; i < count; i++)
            {
                Rect cell = new Rect(grid.x + (i % size) * unit + 2f, grid.y + (i / size) * unit + 2f, unit - 4f, unit - 4f);
                if (i == game.Sprung)
                    cell.x += Shake(now - _minesStepAt, 6f, 0.45f);
                if (game.Opened[i])
                {
                    // A new opening swells a little and settles back within 0.25 s.
                    float since = now - _minesOpenedAt[i];
                    float pop = since < 0.25f ? 1f + 0.12f * Mathf.Sin(since / 0.25f * Mathf.PI) : 1f;
                    Rect shown = new Rect(cell.center.x - cell.width * pop / 2f, cell.center.y - cell.height * pop / 2f, cell.width * pop, cell.height * pop);
                    if (open != null) ArtSprite(shown, open, Color.white);
                    else Panel(shown, Paper, false);
                    int clue = MinesGame.Clue(size, game.Trap, i);
                    if (clue > 0)
                    {
                        // Every number is fitted to "8", so all share one size.
                        var style = new GUIStyle(FitStyle(_minesNumber, "8", new Rect(cell.x + 3f, cell.y + 1f, cell.width - 6f, cell.height - 2f)));
                        style.normal.textColor = MinesInk[(clue - 1) % MinesInk.Length];
                        UiText.Label(cell, clue.ToString(), style);
                    }
                    continue;
                }
                bool shownTrap = game.Trap[i] && (answered || i == game.Sprung);
                Color cover = i == game.Sprung ? Wrong : shownTrap && game.Current == MinesGame.Step.Right ? Done : Color.white;
                if (closed != null) ArtSprite(cell, closed, cover);
                else Panel(cell, i == game.Sprung ? Wrong : new Color(0.55f, 0.62f, 0.72f), false);
                if (shownTrap)
                {
                    if (trap != null) ArtSprite(cell, trap, Color.white);
                    else Dot(new Rect(cell.x + cell.width * 0.25f, cell.y + cell.height * 0.25f, cell.width * 0.5f, cell.height * 0.5f), CellInk);
                }
                else if (game.Flag[i])
                {
                    // A new flag drops in from above over 0.2 s.
                    float drop = Mathf.Clamp01((now - _minesFlaggedAt[i]) / 0.2f);
                    Rect pin = new Rect(cell.x + cell.width * 0.15f, cell.y + cell.height * (0.15f - 0.3f * (1f - Ease(drop))), cell.width * 0.7f, cell.height * 0.7f);
                    if (flag != null) ArtSprite(pin, flag, Color.white);
                    else Panel(pin, Wrong, false);
                }
                if (solving)
                    Tap(cell, new TapAction { Option = i + 1 });
                // The keyboard cursor outline is hidden while touch controls are live.
                if (solving && !TouchControls.Live && i == game.Cursor)
                {
                    Bar(new Rect(cell.x - 2f, cell.y - 2f, cell.width + 4f, 4f), Sun);
                    Bar(new Rect(cell.x - 2f, cell.yMax - 2f, cell.width + 4f, 4f), Sun);
                    Bar(new Rect(cell.x - 2f, cell.y - 2f, 4f, cell.height + 4f), Sun);
                    Bar(new Rect(cell.xMax - 2f, cell.y - 2f, 4f, cell.height + 4f), Sun);
                }
            }
            if (!solving)
                return;
            // The open/flag switch: a tap on it sends MinesModeTap, which the controller reads as
            // its tray tap.
            float modeWidth = _upright ? gridSpace : Mathf.Min(gridSpace, 440f);
            Rect mode = new Rect(body.center.x - modeWidth / 2f, grid.yMax + 14f, modeWidth, bottomBlock - 8f);
            Panel(new Rect(mode.x - 4f, mode.y - 4f, mode.width + 8f, mode.height + 8f), game.FlagMode ? Wrong : Sun, true);
            Panel(mode, Ink, false);
            string words = _text.Get(game.FlagMode ? "mines.mode.flag" : "mines.mode.open");
            Rect wordsRect = new Rect(mode.x + 10f, mode.y + 2f, mode.width - 20f, mode.height - 4f);
            UiText.Label(wordsRect, words, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = _upright ? 32 : 26, wordWrap = _upright }, words, wordsRect));
            Tap(mode, new TapAction { Option = MinesModeTap });
        }
    }
}
