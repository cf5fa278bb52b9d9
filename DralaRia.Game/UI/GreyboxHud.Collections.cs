/*
 * Draws the collections screen and two plain views of the road-crossing minigame with Unity's
 * immediate-mode GUI. DrawCollections lays out a shelf list with owned/total counts and fill bars,
 * then draws the focused shelf either through DrawPlacedSlots, when it pairs items with places, or
 * as its own paged card grid, where SlotPicture picks a photo before a picture. Both grid paths
 * work out a per-page count from the rect size, give the menu the page count, and only then index
 * slots from menu.Page. EnsureCollectionStyles builds every GUIStyle once, on the first draw.
 * DrawCrossPlain draws a crossing round and passes brake rounds to DrawBrake.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.Story;
using DralaRia.MiniGames.Cross;
using UnityEngine;

namespace DralaRia.Game.UI
{
	public sealed partial class GreyboxHud : MonoBehaviour
	{
		void DrawCollections(float width, float height)
		{
			// Without an interactor there is no context to read collections from, so the screen
			// draws nothing.
			PlayerCollections collections = _interactor != null ? _interactor.Context.Collections : null;
			if (collections == null)
			{
				return;
			}
			// The styles must exist before any label below reads _slotName, _shelfCount or the
			// others.
			EnsureCollectionStyles();
			GameMenu menu = _player.Menu;
			// Returning on an empty list also keeps the division by shelves.Count and the clamp to
			// shelves.Count - 1 below from seeing zero.
			IReadOnlyList<CollectionShelf> shelves = collections.For(_player.Index);
			if (shelves.Count == 0)
			{
				return;
			}
			// The panel is capped at 1280 by 820 and keeps a 24px margin on each side of smaller
			// screens; a 1024 by 768 screen gives a centred 976 by 720 panel.
			float panelWidth = Mathf.Min(1280f, width - 48f);
			float panelHeight = Mathf.Min(820f, height - 48f);
			Rect panel = new Rect(
				width / 2f - panelWidth / 2f,
				height / 2f - panelHeight / 2f,
				panelWidth,
				panelHeight);
			Panel(panel, Ink, true);
			UiText.Label(
				new Rect(panel.x + 34f, panel.y + 18f, panel.width - 68f, 50f),
				_text.Get("hud.collections.title"),
				_title);
			UiText.Label(
				new Rect(panel.x + 34f, panel.yMax - 54f, panel.width - 68f, 40f),
				FooterFor("hud.collections.footer"),
				_footer);

			// The shelf column takes 36% of the panel, kept between 260 and 420; a 1280 panel
			// gives 460.8, clamped to 420.
			float shelfWidth = Mathf.Clamp(panel.width * 0.36f, 260f, 420f);
			float listTop = panel.y + 82f;
			float listBottom = panel.yMax - 64f;
			// Rows share the list height but never exceed 78; a 674px list with 12 shelves gives
			// rows of about 56.2.
			float row = Mathf.Min(78f, (listBottom - listTop) / shelves.Count);
			// menu.Shelf can lie outside this player's shelf range, so clamping keeps
			// shelves[focus] below in bounds.
			int focus = Mathf.Clamp(menu.Shelf, 0, shelves.Count - 1);

			for (int s = 0; s < shelves.Count; s++)
			{
				CollectionShelf shelf = shelves[s];
				Rect rowRect = new Rect(panel.x + CardPad, listTop + s * row, shelfWidth, row - 8f);
				bool picked = s == focus;
				if (picked)
				{
					Panel(rowRect, Sun, false);
				}
				// The icon is capped so it leaves at least 6px above and below it inside the row.
				float icon = Mathf.Min(OptionChipSize + 4f, rowRect.height - 12f);
				DrawIcon(new Rect(rowRect.x + 12f, rowRect.y + (rowRect.height - icon) / 2f, icon, icon), HudIcons.Get(shelf.Icon));
				float textLeft = rowRect.x + icon + CardDot;
				float countWidth = 96f;
				float titleHeight = rowRect.height * 0.62f;
				UiText.Label(
					new Rect(textLeft, rowRect.y, rowRect.width - (textLeft - rowRect.x) - countWidth - 8f, titleHeight),
					_text.Get(shelf.TitleKey),
					picked ? _choiceSelected : _choice);
				// An empty shelf (Total 0) never counts as complete, so it keeps the plain count
				// colour.
				bool complete = shelf.Total > 0 && shelf.Missing == 0;
				// The picked style wins over the complete style.
				UiText.Label(
					new Rect(rowRect.xMax - countWidth - 10f, rowRect.y, countWidth, titleHeight),
					shelf.Owned.ToString() + "/" + shelf.Total.ToString(),
					picked ? _shelfCountPicked : complete ? _shelfCountDone : _shelfCount);
				Rect bar = new Rect(textLeft, rowRect.y + titleHeight + 2f, rowRect.xMax - textLeft - 14f, Mathf.Max(6f, rowRect.height * 0.14f));
				Panel(bar, new Color(1f, 1f, 1f, picked ? 0.35f : 0.18f), false);
				if (shelf.Owned > 0)
				{
					// The fill is at least as wide as the bar is tall, so a tiny Fill still shows
					// a square. It is Done when complete, Ink on the Sun-backed picked row, and
					// Sun elsewhere.
					Panel(new Rect(bar.x, bar.y, Mathf.Max(bar.height, bar.width * shelf.Fill), bar.height), complete ? Done : (picked ? Ink : Sun), false);
				}
			}

			// The grid takes the width right of the shelf column and leaves PictureNameHeight
			// below it for the page line.
			CollectionShelf current = shelves[focus];
			Rect grid = new Rect(
				panel.x + CardPad + shelfWidth + CardPad,
				listTop,
				panel.xMax - CardPad - (panel.x + CardPad + shelfWidth + CardPad),
				listBottom - listTop - PictureNameHeight);

			// A place shelf pairs each game with where it lives: game on
			// the left, place on the right, in pages like every other grid.
			if (current.HasPlaces)
			{
				// A placed shelf has its own layout and paging, so nothing below runs for it.
				DrawPlacedSlots(current, grid, menu);
				return;
			}

			// A picture group gets a bigger card.
			bool warm = current.Slots.Exists(delegate(CollectionSlot candidate) { return candidate.Photo != null || candidate.Picture != null; });
			float cardHeight = warm ? PictureSlotHeight : SlotHeight;
			// Adding one gap to the width accounts for the last card having no gap after it; an
			// 800px grid with a 16px gap and 190px cards gives 816/206 = 3.96, floored to 3
			// columns.
			int columns = Mathf.Max(1, Mathf.FloorToInt((grid.width + SlotGap) / ((warm ? PictureSlotWidth : 190f) + SlotGap)));
			int rows = Mathf.Max(1, Mathf.FloorToInt((grid.height + SlotGap) / (cardHeight + SlotGap)));
			int perPage = columns * rows;
			// The page count goes to KeepPageWithin before menu.Page is read, so first is computed
			// after the menu has had a chance to adjust the page.
			int page = CollectionNudges.Pages(current.Total, perPage);
			menu.KeepPageWithin(page);
			// Cards stretch so that columns cards plus columns - 1 gaps fill the grid width
			// exactly.
			float cardWidth = (grid.width - SlotGap * (columns - 1)) / columns;
			// The loop stops at perPage or at Total, so the last page can be partial; with Total
			// 14 and perPage 6, page index 2 starts at slot 12 and draws two cards.
			int first = menu.Page * perPage;
			for (int i = 0; i < perPage && first + i < current.Total; i++)
			{
				// This indexes Slots up to Total - 1, so Slots must hold at least Total entries.
				CollectionSlot it = current.Slots[first + i];
				// i % columns and i / columns fill the page row by row.
				Rect slot = new Rect(
					grid.x + (i % columns) * (cardWidth + SlotGap),
					grid.y + (i / columns) * (cardHeight + SlotGap),
					cardWidth,
					cardHeight);
				if (it.Owned)
				{
					Panel(slot, new Color(1f, 1f, 1f, 0.16f), false);
					// A photo or a picture with its name below; without either
					// the name alone.
					Texture picture = SlotPicture(it);
					if (picture != null)
					{
						Rect art = new Rect(slot.x + 6f, slot.y + 6f, slot.width - 12f, slot.height - PictureNameHeight - 8f);
						// The texture is drawn only on Repaint, while the caption label is still
						// issued on every event.
						if (Event.current.type == EventType.Repaint)
						{
							GUI.DrawTexture(art, picture, ScaleMode.ScaleAndCrop, false);
						}
						UiText.Label(new Rect(slot.x + 4f, art.yMax, slot.width - 8f, PictureNameHeight), _text.Get(it.NameKey), _slotCaption);
					}
					else
					{
						UiText.Label(new Rect(slot.x + 8f, slot.y, slot.width - 16f, slot.height), _text.Get(it.NameKey), _slotName);
					}
				}
				else
				{
					Panel(slot, new Color(0f, 0f, 0f, 0.28f), false);
					// A missing slot shows only "?", so the names of unowned items stay hidden.
					GUI.Label(slot, "?", _slotMissing);
				}
			}
			// With Total 0 the loop draws nothing, and this message fills the grid instead.
			if (current.Total == 0)
			{
				UiText.Label(grid, _text.Get("hud.collections.empty"), _slotMissing);
			}
			// The page line appears only when there is more than one page, and shows menu.Page as
			// 1-based.
			if (page > 1)
			{
				UiText.Label(new Rect(grid.x, grid.yMax + 4f, grid.width, 30f), _text.Format("hud.collections.page", menu.Page + 1, page), _shelfCount);
			}
		}

		/// <summary>
		/// Looks up a photo by slot.Photo first and falls back to the tinted picture. It returns
		/// null when there is no context or no Pictures source; Photos is used without a null
		/// check.
		/// </summary>
		Texture SlotPicture(CollectionSlot slot)
		{
			GameContext context = _interactor != null ? _interactor.Context : null;
			if (context == null)
			{
				return null;
			}
			Texture2D photo = context.Photos.Get(slot.Photo);
			if (photo != null)
			{
				return photo;
			}
			if (context.Pictures == null)
			{
				return null;
			}
			return context.Pictures.Get(slot.Picture, slot.Tint);
		}

		// Game on the left, its place on the right, a scrollable grid.
		void DrawPlacedSlots(CollectionShelf current, Rect grid, GameMenu menu)
		{
			// Wide cards so the game name and its place read across the row,
			// packed as many to a page as the screen holds.
			int columns = Mathf.Max(1, Mathf.FloorToInt((grid.width + 24f) / (380f + 24f)));
			float gap = 24f;
			float cardWidth = (grid.width - gap * (columns - 1)) / columns;
			// The body leaves 30px at the top for the column headers.
			Rect body = new Rect(grid.x, grid.y + 30f, grid.width, grid.height - 30f);
			// Rows are spaced 54px apart, and the added 8 lets the last row fit without its
			// trailing space; a 400px body gives 408/54 = 7.55, so 7 rows.
			int rows = Mathf.Max(1, Mathf.FloorToInt((body.height + 8f) / 54f));
			int perPage = columns * rows;
			int page = CollectionNudges.Pages(current.Total, perPage);
			menu.KeepPageWithin(page);
			float gameSplit = 0.56f;
			// Each column gets its own game and place header above its cards.
			for (int c = 0; c < columns; c++)
			{
				float corner = grid.x + c * (cardWidth + gap);
				UiText.Label(new Rect(corner + 12f, grid.y, cardWidth * gameSplit - 12f, 30f), _text.Get("hud.collections.column.game"), _placedHeader);
				UiText.Label(new Rect(corner + cardWidth * gameSplit, grid.y, cardWidth * (1f - gameSplit) - 12f, 30f), _text.Get("hud.collections.column.place"), _placedHeaderRight);
			}
			int first = menu.Page * perPage;
			for (int i = 0; i < perPage && first + i < current.Total; i++)
			{
				CollectionSlot row = current.Slots[first + i];
				// Unlike the main grid, placed cards fill column by column; with 7 rows, i = 9
				// lands in column 1, row 2.
				int c = i / rows;
				int r = i % rows;
				Rect card = new Rect(
					grid.x + c * (cardWidth + gap),
					body.y + r * 54f,
					cardWidth,
					SlotHeight);
				Panel(card, row.Owned ? new Color(1f, 1f, 1f, 0.16f) : new Color(0f, 0f, 0f, 0.28f), false);
				Rect game = new Rect(card.x + 12f, card.y, card.width * gameSplit - 16f, card.height);
				if (row.Owned)
				{
					UiText.Label(game, _text.Get(row.NameKey), _placedName);
				}
				else
				{
					// An unowned game's name is hidden as "?", while its place is still shown, in
					// the dimmer style.
					GUI.Label(game, "?", _placedMissing);
				}
				// Slots without a PlaceKey draw no place label.
				if (!string.IsNullOrEmpty(row.PlaceKey))
				{
					UiText.Label(new Rect(card.x + card.width * gameSplit, card.y, card.width * (1f - gameSplit) - 12f, card.height), _text.Get(row.PlaceKey), row.Owned ? _placedPlace : _placedPlaceMissing);
				}
			}
			if (page > 1)
			{
				UiText.Label(new Rect(grid.x, grid.yMax + 4f, grid.width, 30f), _text.Format("hud.collections.page", menu.Page + 1, page), _shelfCount);
			}
		}

		/// <summary>
		/// Every style is built in this one pass, and a non-null _slotName stands for all of them,
		/// so any new style must be assigned here too. When _fonts is null, the styles get a null
		/// font.
		/// </summary>
		void EnsureCollectionStyles()
		{
			if (_slotName != null)
			{
				return;
			}
			Font heavy = _fonts != null ? _fonts.Heavy : null;
			Font bold = _fonts != null ? _fonts.Bold : null;
			_slotName = Text(bold, 18, Color.white, TextAnchor.MiddleCenter);
			_slotName.wordWrap = true;
			_slotCaption = Text(bold, MagnetTapColumns, Color.white, TextAnchor.MiddleCenter);
			_slotCaption.wordWrap = true;
			_slotMissing = Text(heavy, 24, new Color(Soft.r, Soft.g, Soft.b, 0.45f), TextAnchor.MiddleCenter);
			_shelfCount = Text(heavy, 22, Soft, TextAnchor.MiddleRight);
			_shelfCountDone = Text(heavy, 22, Done, TextAnchor.MiddleRight);
			_shelfCountPicked = Text(heavy, 22, Ink, TextAnchor.MiddleRight);
			_placedHeader = Text(heavy, 16, Soft, TextAnchor.MiddleLeft);
			_placedHeaderRight = Text(heavy, 16, Soft, TextAnchor.MiddleRight);
			_placedName = Text(bold, 17, Color.white, TextAnchor.MiddleLeft);
			_placedName.wordWrap = true;
			_placedMissing = Text(heavy, 22, new Color(Soft.r, Soft.g, Soft.b, 0.45f), TextAnchor.MiddleLeft);
			_placedPlace = Text(bold, MagnetTapColumns, Sun, TextAnchor.MiddleRight);
			_placedPlace.wordWrap = true;
			_placedPlaceMissing = Text(bold, MagnetTapColumns, new Color(Soft.r, Soft.g, Soft.b, 0.5f), TextAnchor.MiddleRight);
			_placedPlaceMissing.wordWrap = true;
		}

		/// <summary>
		/// Status and progress are drawn on every step; the road scene is drawn only while a round
		/// exists and the step is neither Waiting nor Done.
		/// </summary>
		void DrawCrossPlain(Rect body, CrossGame game, ActivityController activity)
		{
			DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
			DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
			CrossRound head = game.Round;
			if (head == null || game.Current == CrossGame.Step.Waiting || game.Current == CrossGame.Step.Done)
			{
				return;
			}
			// _catchAsk is copied from _resultTitle once, and FitStyle then adapts it to each
			// label's text and rect.
			if (_catchAsk == null)
			{
				_catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
			}
			// Brake rounds use a separate scene and skip everything below.
			if (head.Brake)
			{
				DrawBrake(body, game, head);
				return;
			}
			bool heard = game.Current == CrossGame.Step.Looking;
			bool looked = game.Current == CrossGame.Step.Looking;
			bool crossing = game.Current == CrossGame.Step.Right;
			float top = body.y + 70f;
			// The prompt box is taller in the upright layout.
			Rect ask = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 96f : 70f);
			Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
			Panel(ask, Ink, false);
			string line = _text.Get("cross.ask");
			Rect inner = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
			UiText.Label(inner, line, FitStyle(_catchAsk, line, inner));
			top = ask.yMax + 14f;
			// The timer bar is drawn only when TimeLimit is positive, which keeps the division
			// safe. TimeLeft 3 of 10 gives 0.3, which stays Sun; 0.25 turns it Wrong. The fill is
			// at least 12 wide.
			if (game.TimeLimit > 0)
			{
				float ratio = (float)(game.TimeLeft / game.TimeLimit);
				Panel(new Rect(body.x + 80f, top, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, 0.12f), false);
				if (ratio > 0f)
				{
					Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - BottomLeftBlock) * ratio), 12f), ratio < 0.3f ? Wrong : Sun, false);
				}
				top += 20f;
			}
			// The area is at least 220 tall even when that runs past the body.
			Rect area = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(220f, body.yMax - top - 6f));
			// Pavement strips of 20% of the area, capped at 90, sit above and below, and the road
			// fills the band between them.
			float channel = Mathf.Min(90f, area.height * 0.2f);
			Rect road = new Rect(area.x, area.y + channel, area.width, area.height - 2f * channel);
			Panel(area, Pavement, true);
			Bar(road, Tarmac);
			float laneHeight = road.height / head.Lanes;
			// Centre dashes appear only on two-lane roads.
			if (head.Lanes == 2)
			{
				for (float dash = road.x + 10f; dash < road.xMax - 30f; dash += 70f)
				{
					Bar(new Rect(dash, road.center.y - 3f, 36f, 6f), new Color(1f, 1f, 1f, 0.55f));
				}
			}
			Rect swash = new Rect(road.center.x - road.width * 0.08f, road.y, road.width * 0.16f, road.height);
			// There is about one stripe per 34px, at least 4. A stripe height of road.height / (2n
			// - 1) lets n stripes and n - 1 gaps fill the road exactly; a 272px road gives 8
			// stripes of about 18.1px.
			int stripes = Mathf.Max(4, Mathf.RoundToInt(road.height / 34f));
			float stripe = road.height / (stripes * 2f - 1f);
			for (int s = 0; s < stripes; s++)
			{
				Bar(new Rect(swash.x, swash.y + s * 2f * stripe, swash.width, stripe), new Color(0.95f, 0.95f, 0.95f));
			}
			// The group makes car coordinates relative to the road and clips cars at its edges.
			GUI.BeginGroup(road);
			float tow = road.width * 0.12f;
			float towH = Mathf.Min(laneHeight * 0.6f, tow * 0.62f);
			for (int i = 0; i < head.Cars.Count; i++)
			{
				CrossCar car = head.Cars[i];
				// PositionOf gives a fraction of the road width at the elapsed time; cars more
				// than one car length beyond either edge are skipped.
				float x = (float)head.PositionOf(car, game.Elapsed) * road.width;
				if (x < -tow || x > road.width + tow)
				{
					continue;
				}
				// On two-lane roads, lane 0 is drawn in the lower band, nearer the figure's
				// starting pavement.
				int lane = head.Lanes == 2 ? (car.Lane == 0 ? 1 : 0) : 0;
				float ty = (lane + 0.5f) * laneHeight;
				Rect towRect = new Rect(x - tow / 2f, ty - towH / 2f, tow, towH);
				bool onYourSide = car.Lane == 0;
				Panel(new Rect(towRect.x + 3f, towRect.y + 5f, towRect.width, towRect.height), new Color(0f, 0f, 0f, 0.3f), false);
				Panel(towRect, CarColors[i % CarColors.Length], false);
				// The windscreen and headlights go toward the right end for lane 0 cars and toward
				// the left end for the others.
				Rect windscreen = new Rect(onYourSide ? towRect.x + towRect.width * 0.55f : towRect.x + towRect.width * 0.2f, towRect.y + towRect.height * 0.14f, towRect.width * 0.25f, towRect.height * 0.72f);
				Panel(windscreen, new Color(0.8f, 0.92f, 1f, 0.9f), false);
				float eyeX = onYourSide ? towRect.xMax - 6f : towRect.x;
				Bar(new Rect(eyeX, towRect.y + 4f, 6f, 8f), new Color(1f, 0.95f, 0.6f));
				Bar(new Rect(eyeX, towRect.yMax - 12f, 6f, 8f), new Color(1f, 0.95f, 0.6f));
			}
			GUI.EndGroup();
			// The lamp is drawn only for rounds with a light, and only once the circle texture is
			// loaded.
			if (head.Light && _circleTexture != null)
			{
				CrossRound.Lamp lamp = head.LampAt(game.Elapsed);
				Rect shell = new Rect(swash.xMax + 16f, area.y + 6f, channel * 0.42f, channel - 12f);
				Panel(shell, new Color(0.1f, 0.1f, 0.13f), false);
				float circle = Mathf.Min(shell.width - 8f, shell.height / 2f - 6f);
				bool redOn = lamp == CrossRound.Lamp.Red;
				// Blink shows green for the first 0.25s of each 0.5s cycle.
				bool greenOn = lamp == CrossRound.Lamp.Green || (lamp == CrossRound.Lamp.Blink && Mathf.Repeat((float)game.Elapsed, 0.5f) < 0.25f);
				// GUI.color is saved and restored so the lamp tints do not reach later draws.
				Color previous = GUI.color;
				GUI.color = redOn ? new Color(1f, 0.25f, 0.2f) : new Color(0.35f, 0.14f, 0.13f);
				GUI.DrawTexture(new Rect(shell.center.x - circle / 2f, shell.y + 4f, circle, circle), _circleTexture);
				GUI.color = greenOn ? new Color(0.3f, 1f, 0.4f) : new Color(0.13f, 0.32f, 0.16f);
				GUI.DrawTexture(new Rect(shell.center.x - circle / 2f, shell.yMax - circle - 4f, circle, circle), _circleTexture);
				GUI.color = previous;
			}
			float person = channel * 0.8f;
			float charge = (float)game.SinceAnswer;
			// When looked, the figure walks from the bottom pavement to the top over 1.2s after
			// the answer; at 0.6s it is halfway.
			float leftReach = looked ? Mathf.Clamp01(charge / 1.2f) : 0f;
			// During the Right step the figure makes a half-sine hop of up to half a channel
			// height in the first 0.5s after the answer.
			float bump = crossing && charge < 0.5f ? Mathf.Sin(charge / 0.5f * Mathf.PI) * channel * 0.5f : 0f;
			float feetY = Mathf.Lerp(area.yMax - 4f, area.y + channel - 4f, leftReach) - bump;
			Rect figure = new Rect(swash.center.x - person * 0.4f, feetY - person, person * 0.8f, person);
			DrawTalkPerson(figure, 7, 0, 0f, false, true);
			if (heard)
			{
				// While the step is Looking, the whole area takes the tap as a Use action.
				Tap(area, new TapAction { Use = true });
				string hint = _text.Get("cross.button");
				Rect note = new Rect(area.x + 14f, area.yMax - channel + 8f, Mathf.Min(260f, area.width * 0.3f), channel - 16f);
				Panel(new Rect(note.x - 3f, note.y - 3f, note.width + 6f, note.height + 6f), Sun, true);
				Panel(note, Ink, false);
				UiText.Label(note, hint, FitStyle(_catchAsk, hint, note));
			}
			else
			{
				Color border = looked ? Done : Wrong;
				Bar(new Rect(area.x, area.y, area.width, 6f), border);
				Bar(new Rect(area.x, area.yMax - 6f, area.width, 6f), border);
			}
		}

		void DrawBrake(Rect body, CrossGame game, CrossRound round)
		{
			bool heard = game.Current == CrossGame.Step.Looking;
			bool looked = game.Current == CrossGame.Step.Looking;
			float top = body.y + 70f;
			Rect ask = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 96f : 70f);
			Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
			Panel(ask, Ink, false);
			// Once a reaction has been measured (ReactionMs 0 or more), the prompt shows
			// milliseconds and metres; before that it asks about the speed.
			string line = game.ReactionMs >= 0
				? _text.Format("brake.metres", game.ReactionMs.ToString(), game.ReactionMetres.ToString())
				: _text.Format("brake.ask", round.Kmh.ToString());
			Rect inner = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
			UiText.Label(inner, line, FitStyle(_catchAsk, line, inner));
			top = ask.yMax + 14f;
			Rect area = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(220f, body.yMax - top - 6f));
			float channel = Mathf.Min(90f, area.height * 0.2f);
			Rect road = new Rect(area.x, area.y + channel, area.width, area.height - 2f * channel);
			Panel(area, Pavement, true);
			Bar(road, Tarmac);
			float trackY = road.height / 2f;
			// The dashes scroll left at Kmh * 9 px per second and wrap at the 70px spacing, so the
			// pattern loops; Kmh 30 gives 270px per second.
			float spin = Mathf.Repeat((float)game.Elapsed * round.Kmh * 9f, 70f);
			GUI.BeginGroup(road);
			for (float dash = -spin; dash < road.width; dash += 70f)
			{
				Bar(new Rect(dash, trackY - 3f, 36f, 6f), new Color(1f, 1f, 1f, 0.55f));
			}
			GUI.EndGroup();
			// The crossing sits 66% of the way across the road and is 14% of its width.
			Rect crossing = new Rect(road.x + road.width * 0.66f, road.y, road.width * 0.14f, road.height);
			int stripes = Mathf.Max(4, Mathf.RoundToInt(road.height / 34f));
			float stripe = road.height / (stripes * 2f - 1f);
			for (int s = 0; s < stripes; s++)
			{
				Bar(new Rect(crossing.x, crossing.y + s * 2f * stripe, crossing.width, stripe), new Color(0.95f, 0.95f, 0.95f));
			}
			float tow = road.width * 0.16f;
			float towH = Mathf.Min(road.height * 0.34f, tow * 0.62f);
			float parked = road.x + road.width * 0.02f;
			// The pedestrian arrives 0.25s after PedestrianAt + Limit.
			float pedestrianArrives = (float)(round.PedestrianAt + round.Limit) + 0.25f;
			// The car drifts linearly from its parked spot so that, at pedestrianArrives, it
			// stands one car length before the crossing. After that it keeps moving but is capped
			// where its left edge is half a car length before the crossing's far edge.
			float drift = Mathf.Min(parked + (crossing.x - tow - parked) * (float)game.Elapsed / pedestrianArrives, crossing.xMax - tow * 0.5f);
			Rect car = new Rect(drift, road.y + road.height * 0.72f - towH / 2f, tow, towH);
			Panel(new Rect(car.x + 3f, car.y + 5f, car.width, car.height), new Color(0f, 0f, 0f, 0.3f), false);
			Panel(car, CarColors[0], false);
			Panel(new Rect(car.x + car.width * 0.55f, car.y + car.height * 0.14f, car.width * 0.25f, car.height * 0.72f), new Color(0.8f, 0.92f, 1f, 0.9f), false);
			Bar(new Rect(car.xMax - 6f, car.y + 4f, 6f, 8f), new Color(1f, 0.95f, 0.6f));
			Bar(new Rect(car.xMax - 6f, car.yMax - 12f, 6f, 8f), new Color(1f, 0.95f, 0.6f));
			// Red rear lights show whenever the step is not Looking.
			if (!heard)
			{
				Bar(new Rect(car.x, car.y + 4f, 6f, 10f), new Color(1f, 0.2f, 0.15f));
				Bar(new Rect(car.x, car.yMax - 14f, 6f, 10f), new Color(1f, 0.2f, 0.15f));
			}
			float person = channel * 0.8f;
			// The stroller is optional (StrollerAt below 0 turns it off). It walks the top
			// pavement at 11% of the area width per second and stops being drawn near the right
			// edge.
			if (round.StrollerAt >= 0 && game.Elapsed >= round.StrollerAt)
			{
				float walked = area.x + (float)(game.Elapsed - round.StrollerAt) * area.width * 0.11f;
				if (walked < area.xMax - person)
				{
					DrawTalkPerson(new Rect(walked, area.y + channel - 4f - person, person * 0.8f, person), 3, 0, 0f, false, false);
				}
			}
			// held is the time since PedestrianAt, capped at the span up to the pedestrian's
			// arrival.
			float held = Mathf.Min((float)(game.Elapsed - round.PedestrianAt), pedestrianArrives - (float)round.PedestrianAt);
			// Progress starts at 0.12 and grows by a quarter per second, so held 2 gives 0.62.
			float slow = held <= 0f ? 0f : Mathf.Clamp01(0.12f + held / 4f);
			// Once the pedestrian's time has come but the step is not Looking, the figure is held
			// near the kerb at 0.04.
			if (!heard && !looked && game.Elapsed >= round.PedestrianAt)
			{
				slow = 0.04f;
			}
			// The feet move from the top pavement down toward the bottom as slow goes from 0 to 1.
			float feetY = Mathf.Lerp(area.y + channel - 4f, area.yMax - channel * 0.3f, slow);
			DrawTalkPerson(new Rect(crossing.center.x - person * 0.4f, feetY - person, person * 0.8f, person), 11, 0, 0f, false, false);
			if (heard)
			{
				Tap(area, new TapAction { Use = true });
				string hint = _text.Get("brake.button");
				Rect note = new Rect(area.x + 14f, area.yMax - channel + 8f, Mathf.Min(260f, area.width * 0.3f), channel - 16f);
				Panel(new Rect(note.x - 3f, note.y - 3f, note.width + 6f, note.height + 6f), Sun, true);
				Panel(note, Ink, false);
				UiText.Label(note, hint, FitStyle(_catchAsk, hint, note));
			}
			else
			{
				Color border = looked ? Done : Wrong;
				Bar(new Rect(area.x, area.y, area.width, 6f), border);
				Bar(new Rect(area.x, area.yMax - 6f, area.width, 6f), border);
			}
		}
	}
}
