/*
 * Draws three mini-games inside the HUD's immediate-mode GUI pass: a grid robot board, a rope game
 * in art and plain forms, and a plain safe keypad. Each method reads the game's current step and
 * round, lays a stage rectangle out of the given area, paints panels and sprites in back-to-front
 * order, and registers tap regions whose Option number goes back to the controller. DrawRope
 * checks for its dino, candy and backdrop art and otherwise hands the frame to DrawRopePlain. Rope
 * fields kept across frames (_ropeStep, _ropeStepAt, _ropeWhole, _ropeSpin, _ropeSpinSpeed) are
 * updated while drawing, with cut checks and spin integration limited to Repaint events. One-off
 * effects are gated by Once with a name and a step timestamp.
 */
using System.Collections.Generic;

using DralaRia.Content;
using DralaRia.Dialogue;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Robot;
using DralaRia.MiniGames.Rope;
using DralaRia.MiniGames.Safe;
using DralaRia.MiniGames.Tower;

using UnityEngine;

namespace DralaRia.Game.UI
{
    //	The mini-games keep the playable greybox beneath their art, as the fallback when the art is missing.
    public sealed partial class GreyboxHud : MonoBehaviour
    {
		#region Robot

		//	The board of floor and wall tiles, the star on its goal cell, the robot and the arrow showing where it faces.
		private void DrawRobotBoardArt(Rect area, RobotGame game, float now)
		{
			// Maps a facing code to a unit vector in GUI space, where y grows downward: 2 gives
			// down, 1 right, 0 up and any other code left.
			Vector2 Look(int cm)
			{
				switch (cm)
				{
					case 2:
						return new Vector2(0f, 1f);

					case 1:
						return new Vector2(1f, 0f);

					case 0:
						return new Vector2(0f, -1f);

					default:
						return new Vector2(-1f, 0f);
				}
			}
			RobotRound round = game.Round;

			//	The grid is columns cells of cell + gap with no gap past the last.

			float cell = Mathf.Min((area.width - CardPad - 2f * (round.Columns - 1)) / round.Columns, (area.height - CardPad - 2f * (round.Rows - 1)) / round.Rows);
			// Cell is the smaller of the horizontal and vertical fits, so cells stay square and
			// the board fits its tighter side; with 5 columns and a 40px cell the board is 5 * 42
			// - 2 = 208px wide.
			float width = round.Columns * (cell + 2f) - 2f;
			float height = round.Rows * (cell + 2f) - 2f;
			float x0 = area.center.x - width / 2f;
			float y0 = area.center.y - height / 2f;
			// Cells are numbered row by row: on a 5-column board index 7 is column 2, row 1, so
			// its rect starts at x0 + 2 * (cell + 2), y0 + (cell + 2).
			Rect At(int index) { return new Rect(x0 + index % round.Columns * (cell + 2f), y0 + index / round.Columns * (cell + 2f), cell, cell); }

			//	A dark backing behind the tiles shows between them.

			Panel(new Rect(x0 - 12f, y0 - 12f, width + CardPad, height + CardPad), new Color(MergeSlideTime, MoleDizzy, 0.3f, 0.85f), true);
			Texture2D floor = MiniArt.Get(RobotArt, "tile_floor");
			Texture2D wall = MiniArt.Get(RobotArt, "tile_wall");
			// Every cell index from 0 to Cells - 1 gets a tile, a wall when Walls contains it and
			// a floor otherwise.
			for (int cell0 = 0; cell0 < round.Cells; cell0++)
			{
				ArtSprite(At(cell0), round.Walls.Contains(cell0) ? wall : floor, Color.white);
			}
			bool win = game.Current == RobotGame.Step.Right;

			//	The star stays on its goal cell until the round is won.
			if (!win)
			{
				Rect star = At(round.Star);
				// The star's scale pulses between 0.67 and 0.77 of a cell and it rocks by up to 6
				// degrees; its height is 0.94 of its width and the 0.47 offset keeps it centred on
				// the cell.
				float starScale = 0.72f + Mathf.Sin(now * 4f) * 0.05f;
				Texture2D starArt = MiniArt.Get(RobotArt, "star");
				ArtSpriteTurned(new Rect(star.center.x - cell * starScale / 2f, star.center.y - cell * starScale * 0.47f, cell * starScale, cell * starScale * 0.94f), starArt, star.center, Mathf.Sin(now * 2f) * 6f, Color.white);
			}

			//	A step is shown sliding from the old cell to the new one.
			float step = (float) game.BlockProgress;
			bool stepping = game.Current == RobotGame.Step.Running;
			// While Running the sprite slides from FromCell to Cell, eased by SmoothStep; in any
			// other step it rests on Cell.
			Rect from = At(stepping ? game.FromCell : game.Cell);
			Rect to = At(game.Cell);
			Vector2 pos = stepping
				? Vector2.Lerp(from.center, to.center, Mathf.SmoothStep(0f, 1f, step))
				: to.center;
			// The arrow keeps the old facing for the first half of a step and shows the new one
			// from the midpoint.
			int facing = stepping && step < 0.5f ? game.FromFacing : game.Facing;
			// A bumped step pushes the robot along its facing and back, peaking at step 0.5 with
			// sin(π/2) = 1, that is 0.18 of a cell, and returning to zero at the end.
			if (stepping && game.Bumped) pos += Look(game.Facing) * Mathf.Sin(step * Mathf.PI) * cell * 0.18f;

			//	A hop while stepping, a bigger one on a win.

			float hop = win ? Mathf.Abs(Mathf.Sin(now * 9f)) * cell * MergeSlideTime : stepping ? Mathf.Abs(Mathf.Sin(now * 14f)) * cell * 0.03f : 0f;
			// Subtracting lifts the sprite, because GUI y grows downward.
			pos.y -= hop;
			float size = cell * 0.84f;
			// The thunk and sparkles fire only while the bump is near its peak, between step 0.4
			// and 0.6, and Once keyed by the name and _robotBumpAt gates them.
			if (stepping && game.Bumped && step > 0.4f && step < 0.6f && Once("robot.bump", _robotBumpAt))
			{
				ArtSound.Play("fx.thunk", LinkBurstLife, 1f, 0.06f);
				Burst(Bits.Sparkles, pos + Look(game.Facing) * size * 0.5f, 6, cell * 0.15f, Sun, LinkBurstLife);
			}
			Texture2D hog = MiniArt.Get(RobotArt, "robot");
			bool flop = game.Current == RobotGame.Step.Wrong;
			// On a Wrong step the side-to-side shake fades linearly to nothing over LinkBurstLife
			// seconds after _robotStepAt.
			float shake = flop ? Mathf.Sin(now * 40f) * cell * 0.04f * Mathf.Clamp01(1f - (now - _robotStepAt) / LinkBurstLife) : 0f;

			//	A lean into the turn while the facing changes.
			float roll = stepping && game.FromFacing != game.Facing ? Mathf.Sin(step * Mathf.PI) * ((game.Facing - game.FromFacing + 4) % 4 == 1 ? 12f : -12f) : 0f;
			Rect sprite = new Rect(pos.x - size / 2f + shake, pos.y - size * 0.5f, size, size * 247f / 256f);
			// Squash and stretch per state: a double pulse while stepping, a fast bounce on a win,
			// a decaying wobble on a miss and a slow breathing otherwise.
			float bump = stepping ? Mathf.Sin(step * Mathf.PI * 2f) * 0.05f : win ? MergeSlideTime * Mathf.Sin(now * 18f) : flop ? -0.15f * Wobble(now - _robotStepAt, 6f, 5f) : Mathf.Sin(now * 2.5f) * 0.02f;
			// The pivot is the bottom centre, so stretching keeps the feet in place; roll leans 12
			// degrees one way when (Facing - FromFacing + 4) % 4 is 1 and the other way for any
			// other turn, where the +4 keeps the remainder non-negative, as in 3 to 0 giving 1.
			ArtStretch(sprite, hog, new Vector2(sprite.center.x, sprite.yMax), bump, roll, flop ? new Color(0.75f, 0.75f, 0.85f) : Color.white);
			// Smoke on a miss and confetti on a win are each gated by Once on _robotStepAt.
			if (flop && Once("robot.wrong", _robotStepAt)) Burst(Bits.Smoke, new Vector2(sprite.center.x, sprite.y), 8, cell * 0.25f, new Color (0.5f, 0.5f, CardPopSeconds, 0.7f), LinkBurstLife);
			if (win && Once("robot.right", _robotStepAt)) Burst(Bits.Confetti, pos, 26, cell * MergeSlideTime, Sun, TouchTextBoost);
			Vector2 look = Look(facing);
			float arrow = cell * DuelFlip;
			Vector2 centre = pos + look * size * 0.5f;
			Rect head = new Rect(centre.x - arrow / 2f + look.x * arrow * 0.1f, centre.y - arrow / 2f + look.y * arrow * 0.1f, arrow, arrow);
			// Codes 0 to 2 pass through unchanged and any other code folds into 3, the same split
			// that Look uses.
			int main;
			switch (facing)
			{
				case 2:
					main = 2;
					break;

				case 1:
					main = 1;
					break;

				case 0:
					main = 0;
					break;

				default:
					main = 3;
					break;
			}
			// A dark copy 2px larger on each side is drawn first so the Sun arrow on top gets an
			// outline.
			RobotArrow(new Rect(head.x - 2f, head.y - 2f, head.width + 4f, head.height + 4f), main, new Color(0.25f, 0.15f, 0.05f, RightPopTime));
			RobotArrow(head, main, Sun);

			if (win) StarBurst(pos, cell * 1.1f, now - _robotStepAt, 1f, Sun);
			// The particles are drawn after the robot and arrows, so they appear on top.
			DrawBits();
		}

		#endregion

		#region Rope

		//	The greybox original of DrawRope, still the fallback when either candy image or the backdrop is missing.

		private void DrawRopePlain(Rect body, RopeGame game, ActivityController activity)
		{
			// A 56px status strip across the top of the body.
			DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
			DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
			RopeRound round = game.Round;
			// With no round, or in Waiting or Done, only the status and progress are shown.
			if (round == null || game.Current == RopeGame.Step.Waiting || game.Current == RopeGame.Step.Done) return;
			bool holding = game.Current == RopeGame.Step.Swinging;
			bool wrong = game.Current == RopeGame.Step.Missed;
			bool done = game.Current == RopeGame.Step.Right;
			float swallow = body.y + 74f;
			// The stage starts 74px below the body top and stays at least 260px tall even when
			// that reaches past the body's bottom.
			Rect stage = new Rect(body.x + 16f, swallow, body.width - 32f, Mathf.Max(260f, body.yMax - swallow - 8f));
			float aspect = 0.75f;
			float width = Mathf.Min(stage.width, stage.height / aspect);
			// The yard is 4:3 and as wide as fits both the stage width and the stage height /
			// 0.75; a 800 by 450 stage gives a 600 by 450 yard.
			Rect yard = new Rect(stage.center.x - width / 2f, stage.y, width, width * aspect);
			// Round coordinates are fractions of the yard width on both axes, so y runs from 0 to
			// 0.75; (0.5, 0.375) is the yard centre.
			Vector2 At(double x, double y) { return new Vector2(yard.x + (float) x * width, yard.y + (float) y * width); }

			void Disc(Vector2 centre, float radius, Color colour) { Dot(new Rect(centre.x - radius, centre.y - radius, radius * 2f, radius * 2f), colour); }

			//	The frame flashes on a miss or a feed and stays faint otherwise.
			Panel(new Rect(yard.x - 5f, yard.y - 5f, yard.width + 10f, yard.height + 10f), wrong ? Wrong : done ? Done : new Color(1f, 1f, 1f, 0.22f), true);
			Panel(yard, RopeYard, false);
			Vector2 mouth = At(round.MouthX, round.MouthY);
			float r = (float) round.MouthRadius * width;

			//	The creature: a head around the open mouth, with two eyes above it.
			float jawR = Mathf.Max(r * 1.12f, Mathf.Min(r * 1.5f, Mathf.Min(yard.xMax - mouth.x, yard.yMax - mouth.y) - 4f));
			// The head radius starts from 1.5r but shrinks to stay 4px inside the yard's right and
			// bottom edges, and never goes below 1.12r even when that overflows.
			Disc(mouth, jawR, done ? Done : RopeCreature);
			Disc(mouth, r, new Color (MoleDizzy, 0.07f, 0.1f));
			Disc(new Vector2(mouth.x - r * 0.75f, mouth.y - r * 1.05f), r * DuelFlip, Color.white);
			Disc(new Vector2(mouth.x + r * 0.75f, mouth.y - r * 1.05f), r * DuelFlip, Color.white);
			Disc(new Vector2(mouth.x - r * 0.75f, mouth.y - r * 1.05f), r * MergeSlideTime, CellInk);
			Disc(new Vector2(mouth.x + r * 0.75f, mouth.y - r * 1.05f), r * MergeSlideTime, CellInk);

			//	The faint guide dots along the path.
			if (round.Guide && holding)
			{
				// Guide dots come from the game's own Path with 14 points and show only while
				// swinging on rounds that have Guide set.
				foreach ((double X, double Y) in game.Path(14))
				{
					Disc(At(X, Y), 4f, new Color (1f, 1f, 1f, CardPopSeconds));
				}
			}

			//	Each whole rope runs from its nail to the candy.
			Vector2 candy = At(game.X, game.Y);
			// The selected rope is picked out only without live touch controls and only when a
			// round has several ropes and more than one is still held.
			bool choosing = holding && !DralaRia.Game.Controls.TouchControls.Live && round.Ropes > 1 && game.Holding > 1;
			for (int rope = 0; rope < round.Ropes; rope++)
			{
				Vector2 pinned = At(round.NailX[rope], round.NailY[rope]);
				// A cut rope draws no beads, but its nail is still drawn.
				if (game.Whole(rope))
				{
					if (holding || game.Current == RopeGame.Step.Flying)
					{
						Color colour = choosing && rope == game.Selected ? Sun : RopeBead;
						// Fifteen beads sit at 1/16 to 15/16 of the way, so neither end covers the
						// nail or the candy.
						for (int dot = 1; dot < 16; dot++) Disc(Vector2.Lerp(pinned, candy, dot / 16f), choosing && rope == game.Selected ? 5f : 3.5f, colour);
					}
				}

				//	The nail at the rope's kept end.
				Disc(pinned, 9f, new Color (0.7f, 0.72f, 0.78f));
			}

			//	The candy with a highlight, until it is eaten.
			if (!done)
			{
				float sweet = 0.03f * width;
				Disc(candy, sweet, RopeSweet);
				Disc(new Vector2(candy.x - sweet * 0.3f, candy.y - sweet * 0.3f), sweet * 0.3f, new Color (1f, 1f, 1f, 0.7f));
			}

			// The miss text is formatted from the miss count with 3 as its second argument.
			if (game.Misses > 0)
			{
				string missed = _text.Format("rope.missed", game.Misses.ToString(), 3.ToString());
				Rect place = new Rect(yard.x + 12f, yard.yMax - 38f, yard.width * 0.4f, 30f);
				UiText.Label(place, missed, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleLeft, fontSize = 20 }, missed, place));
			}
			// Taps are registered only while swinging.
			if (!holding) return;

			//	With more than one rope held, the left half of the yard and the right half are the two choices.
			if (game.Holding > 1)
			{
				// Option 1 is the left half of the yard and option 2 the right half.
				Tap(new Rect(yard.x, yard.y, yard.width / 2f, yard.height), new TapAction { Option = 1 });
				Tap(new Rect(yard.center.x, yard.y, yard.width / 2f, yard.height), new TapAction { Option = 2 });
				return;
			}

			// A tap anywhere sends 1 when rope 0 is still whole and 2 otherwise.
			Tap(yard, new TapAction { Option = game.Whole(0) ? 1 : 2 });
		}

		//	The art version: the creature sprite, pegs and a swinging candy over the backdrop.
		private void DrawRope(Rect body, RopeGame game, ActivityController activity)
		{
			// The dino and candy checks come first, so MiniBackdrop is only called when both
			// images exist; a false result from it also falls back to the plain drawing.
			if (MiniArt.Get(RopeArt, "dino") == null || MiniArt.Get(RopeArt, "candy") == null || !MiniBackdrop(body, RopeArt, "background"))
			{
				DrawRopePlain(body, game, activity);
				return;
			}
			DrawStatusArt(body, activity);
			DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
			RopeRound round = game.Round;
			if (round == null || game.Current == RopeGame.Step.Waiting || game.Current == RopeGame.Step.Done) return;
			float now = Time.unscaledTime;

			//	Each new step plays its sound once.
			if (game.Current != _ropeStep)
			{
				if (game.Current == RopeGame.Step.Right)
				{
					ArtSound.Play("fx.crunch", 1f, 1f, 0.06f);
					ArtSound.Play("fx.collect", LinkBurstLife, 1f, 0.06f);
				}
				else if (game.Current == RopeGame.Step.Missed)
				{
					ArtSound.Play("fx.thud", 1f, 1f, 0.06f);
				}
				else if (game.Current == RopeGame.Step.Flying)
				{
					ArtSound.Play("fx.fall", 0.7f, 1f, 0.06f);
				}
				// The step and its start time are recorded here; since, shake, squash and the Once
				// gates below are all timed from _ropeStepAt.
				_ropeStep = game.Current;
				_ropeStepAt = now;
			}
			bool holding = game.Current == RopeGame.Step.Swinging;
			bool wrong = game.Current == RopeGame.Step.Missed;
			bool done = game.Current == RopeGame.Step.Right;
			float swallow = body.y + 74f;
			// StatusBelowSign may move the stage top further down.
			swallow = StatusBelowSign(body, swallow);
			Rect stage = new Rect(body.x + 16f, swallow, body.width - 32f, Mathf.Max(260f, body.yMax - swallow - 8f));
			float aspect = 0.75f;
			float width = Mathf.Min(stage.width * 0.84f, stage.height / aspect);
			// The yard is at most 84% of the stage width and sits 45% of the way down any spare
			// vertical space.
			Rect yard = new Rect(stage.center.x - width / 2f, stage.y + Mathf.Max(0f, (stage.height - width * aspect) * 0.45f), width, width * aspect);
			Vector2 At(double x, double y) { return new Vector2(yard.x + (float) x * width, yard.y + (float) y * width); }

			void Disc(Vector2 centre, float radius, Color colour) { Dot(new Rect(centre.x - radius, centre.y - radius, radius * 2f, radius * 2f), colour); }

			if (done || wrong) Panel(new Rect(yard.x - 6f, yard.y - 6f, yard.width + 12f, yard.height + 12f), done ? Done : Wrong, true);
			Panel(yard, new Color(1f, 1f, 1f, 0.18f), false);
			Vector2 mouth = At(round.MouthX, round.MouthY);
			float r = (float) round.MouthRadius * width;

			//	The creature bounces when it eats, shakes on a miss and leans toward the candy as it comes near.
			Texture2D dino = MiniArt.Get(RopeArt, "dino");
			// The sprite is scaled so that the mouth's diameter is 27% of its width; r = 30 gives
			// about 222px, with the height taken from the texture's aspect.
			float dinoW = r * 2f / 0.27f;
			float dinoH = dinoW * dino.height / dino.width;
			float since = now - _ropeStepAt;
			float hop = done ? Mathf.Abs(Mathf.Sin(since * 8f)) * dinoH * 0.05f : Mathf.Sin(now * 2.5f) * dinoH * 0.01f;
			float shake = wrong ? Mathf.Sin(now * 35f) * 4f * Mathf.Clamp01(1f - since / LinkBurstLife) : 0f;
			Vector2 sweet = At(game.X, game.Y);
			// Near is 1 with the candy at the mouth and 0 at half a yard width or farther; a
			// quarter width away gives 0.5, a lean of 0.04.
			float near = Mathf.Clamp01(1f - Vector2.Distance(sweet, mouth) / (width * 0.5f));
			float squash = done ? -0.2f * Wobble(since, 5f, 4f) : wrong ? -0.1f * Mathf.Clamp01(since * 3f) : near * 0.08f + Mathf.Sin(now * 2.5f) * 0.015f;
			// The sprite is placed so the mouth falls 45% across and 40% down it.
			Rect sprite = new Rect(mouth.x - dinoW * 0.45f + shake, mouth.y - dinoH * 0.4f - hop, dinoW, dinoH);
			ArtStretch(sprite, dino, new Vector2(sprite.center.x, sprite.yMax), squash, 0f, Color.white);
			if (done && Once("rope.eat", _ropeStepAt))
			{
				Burst(Bits.Crumbs, mouth, 10, r * 0.3f, new Color (1f, CardPopSeconds, 0.75f), LinkBurstLife);
				Burst(Bits.Confetti, mouth, 26, r * 0.25f, Sun, 1.3f);
			}
			if (done) StarBurst(mouth, r * 2.5f, since, 1f, Sun);
			if (round.Guide && holding)
			{
				foreach ((double X, double Y) in game.Path(14))
				{
					Disc(At(X, Y), 4f, new Color (1f, 1f, 1f, 0.75f));
				}
			}
			Vector2 candy = At(game.X, game.Y);
			bool choosing = holding && !DralaRia.Game.Controls.TouchControls.Live && round.Ropes > 1 && game.Holding > 1;

			//	Cut ropes are compared with their last value so a crumb puff and its sound are played once at the cut instead of every frame afterwards.
			{
				// The bound on _ropeWhole.Length stops ropes past the array from being tracked.
				if (Event.current.type == EventType.Repaint)
				{
					for (int rope = 0; rope < round.Ropes && rope < _ropeWhole.Length; rope++)
					{
						bool whole = game.Whole(rope);

						//	Repaint only, so a cut is handled once per frame.
						if (_ropeWhole[rope] && !whole && (holding || game.Current == RopeGame.Step.Swinging))
						{
							ArtSound.Play("fx.pop", LinkBurstLife, 1.3f, 0.06f);
							ArtSound.Play("fx.swish", 0.6f, 1f, 0.06f);
							Burst(Bits.Crumbs, Vector2.Lerp(At(round.NailX[rope], round.NailY[rope]), candy, 0.5f), 8, 7f, new Color (0.88f, 0.75f, 0.52f), 0.7f);
							// Each cut kicks the candy's spin by ScoreWidth, positive for rope 0
							// and negative for the others.
							_ropeSpinSpeed += (rope == 0 ? 1f : -1f) * ScoreWidth;
						}
						_ropeWhole[rope] = whole;
					}
				}
			}

			//	The intact ropes: beads drawn from the nail to the candy.
			for (int rope = 0; rope < round.Ropes; rope++)
			{
				if (!game.Whole(rope)) continue;

				// Beads are drawn only while swinging or flying.
				if (!holding && game.Current != RopeGame.Step.Flying) continue;
				Vector2 pinned = At(round.NailX[rope], round.NailY[rope]);
				bool lit = choosing && rope == game.Selected;

				// Nineteen beads, each a dark disc under a lighter one, with the selected rope
				// larger and in Sun.
				for (int dot = 1; dot < 20; dot++)
				{
					Vector2 place = Vector2.Lerp(pinned, candy, dot / 20f);
					Disc(place, lit ? 5.5f : 4.5f, new Color (0.35f, 0.22f, 0.1f));
					Disc(place, lit ? 4f : 3f, lit ? Sun : new Color (0.88f, 0.75f, 0.52f));
				}
			}

			//	The peg at the kept end of each rope.
			Texture2D pegImage = MiniArt.Get(RopeArt, "peg");
			// Peg size follows the yard width but stays between 26 and 60px, and its width is
			// 77/96 of that.
			float pegSize = Mathf.Clamp(width * 0.09f, 26f, 60f);
			for (int rope = 0; rope < round.Ropes; rope++)
			{
				Vector2 pinned = At(round.NailX[rope], round.NailY[rope]);

				float nailH = pegSize * 77f / 96f;
				ArtSprite(new Rect(pinned.x - nailH / 2f, pinned.y - pegSize * 0.2f, nailH, pegSize), pegImage, Color.white);
			}
			if (!done)
			{
				Texture2D candyImage = MiniArt.Get(RopeArt, "candy");

				// The candy width makes 0.06 of the yard width, the plain version's candy
				// diameter, 42% of the sprite.
				float candyW = 0.03f * width * 2f / 0.42f;
				float candyH = candyW * candyImage.height / candyImage.width;
				Rect swing = new Rect(candy.x - candyW / 2f, candy.y - candyH * 0.5f, candyW, candyH);

				//	Spin integrated at the frame's own pace instead of read off the clock.

				if (Event.current.type == EventType.Repaint)
				{
					// The step is capped at 0.05 seconds so one long frame cannot jump the spin.
					float dialFrame = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
					// Holding of 0 means no rope holds the candy.
					if (game.Holding == 0)
					{
						//	Free: the spin carries on.
						_ropeSpin += _ropeSpinSpeed * dialFrame;
					}
					else
					{
						//	Held: the spin settles back to zero.
						_ropeSpin = Mathf.Lerp(_ropeSpin, 0f, 1f - Mathf.Exp(-dialFrame * 6f));
						_ropeSpinSpeed = 0f;
					}
					// Speed also decays by 0.6 dt per frame, 3% at the 0.05 second cap.
					_ropeSpinSpeed *= 1f - dialFrame * 0.6f;
				}
				// The shown angle is an idle swing of up to 12 degrees plus the integrated spin.
				ArtSpriteTurned(swing, candyImage, candy, Mathf.Sin(now * 3f) * 12f + _ropeSpin, Color.white);
			}

			if (game.Misses > 0)
			{
				string missed = _text.Format("rope.missed", game.Misses.ToString(), 3.ToString());
				OutlinedLabel(new Rect(yard.x + 12f, yard.yMax - 38f, yard.width * 0.45f, 30f), missed, 20, new Color (1f, 0.85f, 0.8f));
			}
			// Particles are drawn before the early return, so bursts still show outside the
			// swinging step.
			DrawBits();
			if (!holding) return;

			if (game.Holding > 1)
			{
				Tap(new Rect(yard.x, yard.y, yard.width / 2f, yard.height), new TapAction { Option = 1 });
				Tap(new Rect(yard.center.x, yard.y, yard.width / 2f, yard.height), new TapAction { Option = 2 });
				return;
			}

			Tap(yard, new TapAction { Option = game.Whole(0) ? 1 : 2 });
		}

		#endregion

		#region Safe

		//	The greybox safe: a screen showing the code, then a keypad of ten digit keys to type it back.
		private void DrawSafePlain(Rect body, SafeGame game, ActivityController activity)
		{
			DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
			DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
			SafeRound round = game.Round;
			// With no round, or in Waiting or Done, only the status and progress are shown.
			if (round == null || game.Current == SafeGame.Step.Waiting || game.Current == SafeGame.Step.Done) return;
			// The digit style is built once from _resultTitle and reused.
			if (_safeDigit == null) _safeDigit = new GUIStyle(_resultTitle) { fontSize = 64, alignment = TextAnchor.MiddleCenter };
			bool typing = game.Current == SafeGame.Step.Keying;
			bool opened = game.Current == SafeGame.Step.Right;
			bool odd = game.Current == SafeGame.Step.Wrong;
			float swallow = body.y + 84f;

			//	The time bar, shrinking as the time runs out.
			if (game.TimeLimit > 0 && typing)
			{
				// The bar appears only with a time limit above zero while keying, turns Wrong
				// under 30% and keeps a fill at least 12px wide.
				float fraction = (float) (game.TimeLeft / game.TimeLimit);
				Panel(new Rect(body.x + 80f, swallow, body.width - BottomLeftBlock, 12f), new Color (1f, 1f, 1f, MergeSlideTime), false);
				if (fraction > 0f) Panel(new Rect(body.x + 80f, swallow, Mathf.Max(12f, (body.width - BottomLeftBlock) * fraction), 12f), fraction < 0.3f ? Wrong : Sun, false);
			}
			swallow += CardPad;
			Rect dials = new Rect(body.x + 16f, swallow, body.width - 32f, Mathf.Max(ScoreWidth, body.yMax - swallow - 10f));
			// The safe is centred and at most 720px wide when upright, 620px otherwise.
			float safeWidth = Mathf.Min(dials.width, _upright ? 720f : 620f);
			dials = new Rect(dials.center.x - safeWidth / 2f, dials.y, safeWidth, dials.height);

			Panel(new Rect(dials.x - 6f, dials.y - 6f, dials.width + 12f, dials.height + 12f), SafeSteelDark, true);
			Panel(dials, SafeSteel, false);
			// The screen takes 30% of the safe's height, held between 84px and LineHeight.
			Rect screen = new Rect(dials.x + 20f, dials.y + 16f, dials.width - 40f, Mathf.Clamp(dials.height * 0.3f, 84f, LineHeight));
			Panel(new Rect(screen.x - 4f, screen.y - 4f, screen.width + 8f, screen.height + 8f), opened ? Done : odd ? Wrong : SafeSteelDark, false);
			Panel(screen, SafeScreen, false);

			//	The readout: the digit being shown with dots for the progress, then the typed digits.
			int count = round.Digits.Count;
			if (game.Current == SafeGame.Step.Watching)
			{
				// A negative Showing leaves the screen without a digit, while the progress dots
				// are still drawn.
				int ringing = game.Showing;
				if (ringing >= 0)
				{
					GUIStyle label = new GUIStyle(_safeDigit) { fontSize = Mathf.RoundToInt(Mathf.Min((screen.height - CardDot) * 0.72f, 110f)), clipping = TextClipping.Overflow };
					label.normal.textColor = SafeGlow;
					UiText.Label(new Rect(screen.x, screen.y, screen.width, screen.height - 18f), ringing.ToString(), label);
				}
				// Dots are at most 14px and shrink to fit count of them across; the first Shown
				// are lit.
				float dot = Mathf.Min(14f, (screen.width - 20f) / count - 6f);
				for (int index = 0; index < count; index++)
				{
					float x = screen.center.x - count * (dot + 6f) / 2f + 3f + index * (dot + 6f);
					Dot(new Rect(x, screen.yMax - dot - 6f, dot, dot), index < game.Shown ? SafeGlow : new Color (1f, 1f, 1f, 0.18f));
				}
			}
			else
			{
				// Boxes fit count across the screen and stay within its height.
				float cell = Mathf.Min((screen.width - 16f) / count - 6f, screen.height - 20f);
				GUIStyle digit = new GUIStyle(_safeDigit) { fontSize = Mathf.RoundToInt(cell * 0.7f) };
				IReadOnlyList<int> keyed = game.Keyed;
				for (int index = 0; index < count; index++)
				{
					float x = screen.center.x - count * (cell + 6f) / 2f + 3f + index * (cell + 6f);
					Rect place = new Rect(x, screen.center.y - cell / 2f, cell, cell);
					// Backwards codes map boxes to typing order in reverse: with 4 digits box 3
					// takes the first typed digit, so the rightmost fills first.
					int typed = round.Backwards ? count - 1 - index : index;
					bool written = typed < keyed.Count;
					Panel(place, new Color (1f, 1f, 1f, written | odd ? MoleDizzy : 0.08f), false);
					if (written || odd)
					{
						// On a Wrong step every digit is revealed, and the box where the next
						// digit was due is drawn in Sun.
						digit.normal.textColor = written ? SafeGlow : odd && typed == keyed.Count ? Sun : new Color (1f, 1f, 1f, 0.75f);
						UiText.Label(place, round.Digits[index].ToString(), digit);
					}
				}
			}

			//	The order arrows under the screen when the code is typed backwards.

			float fed = screen.yMax + 8f;
			if (round.Backwards)
			{
				for (int mark = 0; mark < 3; mark++)
				{
					// Three arrows, 34px apart, pointing at 270 degrees.
					DrawArrow(new Vector2(screen.center.x + (mark - 1) * 34f, fed + 12f), 26f, 270f, Sun);
				}
			}

			//	The keypad below the screen.

			float keys = fed + 30f;
			dials = new Rect(dials.x + 20f, keys, dials.width - 40f, dials.yMax - keys - 14f);

			// Key size is the smallest of a quarter of the pad height, a third of its width and
			// 120px.
			float size = Mathf.Min(new [] { (dials.height - CardPad) / 4f, (dials.width - 16f) / 3f, 120f });
			GUIStyle key = new GUIStyle(_safeDigit) { fontSize = Mathf.RoundToInt(size * CardPopSeconds) };
			key.normal.textColor = CellInk;

			// Three columns with two 8px gaps take 3 * size + 16.
			float left = dials.center.x - (3f * size + 16f) / 2f;

			//	The cursor frame is shown only when no touch controls are live.
			bool wide = typing && !DralaRia.Game.Controls.TouchControls.Live;
			for (int digit = 0; digit <= 9; digit++)
			{
				// Keys 1 to 9 fill three rows of three and 0 sits alone in row 3, column 1; digit
				// 5 lands in row 1, column 1.
				int logical = digit == 0 ? 3 : (digit - 1) / 3;
				int column = digit == 0 ? 1 : (digit - 1) % 3;
				Rect dial = new Rect(left + column * (size + 8f), dials.y + logical * (size + 8f), size, size);
				if (wide && digit == game.Cursor) Panel(new Rect(dial.x - 4f, dial.y - 4f, dial.width + 8f, dial.height + 8f), Sun, false);
				// On a Wrong step the key named by Mistake turns Wrong; outside keying the keys
				// are dimmed to 45% alpha.
				Color face = odd && digit == game.Mistake ? Wrong : typing ? SafeKey : new Color (SafeKey.r, SafeKey.g, SafeKey.b, 0.45f);
				Panel(dial, face, false);
				UiText.Label(dial, digit.ToString(), key);
				// The option is the digit plus one, so key 0 sends 1 and key 9 sends 10.
				if (typing) Tap(dial, new TapAction { Option = digit + 1 });
			}
		}

		#endregion
	}
}
