using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Dialogue;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Missions.Runtime;
using UnityEngine;
using DialogueChoice = DralaRia.Dialogue.Definitions.DialogueChoice;

namespace DralaRia.Game.UI
{
    // The playable build's HUD, as one look: soft dark plates with
    // a drop shadow and fixed slots so nothing jumps. Each seat has its own HUD in
    // a split game.
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        // A reply row: taller under touch text, tallest in the upright layout.
        float ChoiceRow
        {
            get
            {
                if (!_touchText) return 58f;
                return _upright ? 84f : 72f;
            }
        }
        float ChoiceGap => _touchText ? 14f : 10f; // and a finger misses the next one far more
                                          // often than a mouse does

        void OnGUI()
        {
            if (_text == null) return;
            EnsureStyles();
            // This pane of the screen: the whole screen for single-player,
            // the pane's rect in a split game.
            var pane = new Rect(_viewport.x * Screen.width, (1f - _viewport.yMax) * Screen.height,
                _viewport.width * Screen.width, _viewport.height * Screen.height);

            // Text scales from the 1080-high design; a touch screen outside a split uses a
            // 900-high one, and a split pane scales to its own height with a boost.
            bool sizeForTouch = !_split && TouchControls.OnTouchScreen;
            // A split pane scales purely by its own height; otherwise UiScale picks from both
            // sides against an 820-wide, 900- or 1080-high design.
            float scale = _split
                ? pane.height / ReferenceHeight
                : UiScale.Of(pane.width, pane.height, 820f, sizeForTouch ? 900f : ReferenceHeight);
            if (_split) scale *= SplitTextBoost;
            GUI.matrix = Matrix4x4.TRS(new Vector3(pane.x, pane.y, 0f), Quaternion.identity,
                new Vector3(scale, scale, 1f));
            // Width and height are in HUD units after scaling, so every draw below lays out
            // against the design size, not pixels.
            float width = pane.width / scale;
            float height = pane.height / scale;
            // Touch text is set after the matrix and before any draw, so ChoiceRow and ChoiceGap
            // read this frame's values; upright means the pane is over 1.15 times taller than
            // wide.
            SetTouchText(sizeForTouch, sizeForTouch && pane.height > pane.width * 1.15f, pane.height < 1000f);
            // Returns before any draw, leaving the matrix set but nothing on screen.
            if (_player != null && _player.Feedback.HidesHud) return;

            // The full map and the apartment's activity ask each
            // replace the whole HUD, the way the talk box does - the map, so nothing
            // half-visible is left behind it, and the activity, so the ask is all a
            // far-off apartment shows of the game.
            if (_player != null && _player.Activity.IsOpen)
            {
                DrawActivity(width, height);
                DrawToast(width);
                GUI.color = Color.white;
                return;
            }
            if (_player != null && _player.Map.IsOpen)
            {
                DrawFullMap(width, height);
                DrawToast(width);
                GUI.color = Color.white;
                return;
            }

            // The wardrobe, when no form sits over it, owns the whole HUD too.
            if (_player != null && _player.WardrobeMenu.IsOpen && !_player.Feedback.IsOpen
                && !_player.Account.IsOpen && !_player.Naming.IsOpen)
            {
                DrawWardrobe(width, height);
                DrawToast(width);
                GUI.color = Color.white;
                return;
            }

            // Only this path passes withCard, so the toast steps aside from the mission card only
            // when that card can show.
            DrawToast(width, withCard: true);

            // One form, talk box or prompt set at a time holds the middle of the screen.
            bool wardrobeOpen = _player != null && _player.WardrobeMenu.IsOpen;
            // Any of these forms counts as a modal; a Feedback form alone falls to the last form
            // branch.
            bool otherModal = _player != null && (_player.Feedback.IsOpen || _player.TestBench.IsOpen || _player.Account.IsOpen || _player.Naming.IsOpen);
            DrawObjectives(width);
            if (_player != null && _player.TestBench.IsOpen) DrawTestBench(width, height);
            else if (_player != null && _player.Naming.IsOpen) DrawNameForm(width, height);
            else if (_player != null && _player.Account.IsOpen) DrawAccountForm(width, height);
            else if (otherModal) DrawFeedbackForm(width, height);
            else if (wardrobeOpen) DrawWardrobe(width, height);
            else
            {
            if (_dialogue != null && _dialogue.IsOpen) DrawDialogue(width, height);
            else if (_player != null && _player.TimeDial.IsOpen) DrawTimeDial(width, height);
            else
            {
                DrawLens(width, height);
                DrawDetector(width, height);
                // The prompts keep clear of touch buttons within 340 units either side of centre.
                float prompts = ClearOfTouchBelow(width / 2f - 340f, width / 2f + 340f, height);
                // Row top plus 58 units of the bottom-left block; _bottomLeftTop is set further
                // down, so this reads last frame's value.
                if (TouchControls.Live && width < 1300f) // a narrow touch screen: keep above the
                    prompts = Mathf.Min(prompts, _bottomLeftTop + 78f - 20f); // bottom-left rows
                DrawPrompts(width, prompts);
            }
            }
            if (_player != null) DrawTimeArrival(width);
            if (_player != null) DrawSkyView(width);

            // The bottom-left rows: wayfinding, backpack, coins and time, clear of the
            // touch buttons.
            bool menuOpen = _player != null && _player.Menu.IsOpen;
            float topClear = ClearOfTouchBelow(0f, 520f, height);
            // Stored for the prompt clamp above on the next frame.
            _bottomLeftTop = topClear - BottomLeftBlock;

            // Wayfinding only shows when no modal, menu, dialogue or time dial holds the screen.
            bool wayfinding = _player != null && !wardrobeOpen && !otherModal && !menuOpen
                && (_dialogue == null || !_dialogue.IsOpen) && !_player.TimeDial.IsOpen;
            if (wayfinding) DrawWayfinding(topClear);

            if (!wardrobeOpen && !otherModal)
            {
                DrawBackpack(width, topClear);
            }

            if (_split && _player != null) DrawPlayerTag(width);

            DrawCoins(topClear);
            DrawClock(topClear, wayfinding);

            // The help page is never drawn while touch controls are live.
            if (_showHelp && !HelpWaits && !TouchControls.Live) DrawHelp();
            DrawPhotoFlash(width, height); // the shot just taken

            // Click to play: only while the mouse is free and nothing
            // else on screen wants it.
            bool mouseNeeded = _input != null && _input.UsesKeyboardMouse && !_input.CursorLocked
                && !TouchControls.Live && !wardrobeOpen && !otherModal
                && (_dialogue == null || !_dialogue.IsOpen) && (_player == null || !_player.IsInMenu);
            // The join hint rides the help page, and gives way to click to play.
            if (_showHelp && !HelpWaits && !mouseNeeded && !TouchControls.Live && !string.IsNullOrEmpty(_joinHint))
                DrawJoinHint(width, height);
            if (mouseNeeded)
            {
                PillCentered(width / 2f, height - 76f, 50f, null, _text.Get("hud.click_to_play"), _small);
            }

            // Drawn last so the menu lands over every other HUD element.
            if (menuOpen) DrawGameMenu(width, height); // over everything but the fade
            GUI.color = Color.white;
        }

        void DrawPrompts(float width, float height)
        {
            float bottom = height - LineHeight;
            // Same condition as click-to-play, minus the modal checks, so the prompts lift 30
            // units whenever the mouse is free.
            if (_input != null && _input.UsesKeyboardMouse && !_input.CursorLocked && !TouchControls.Live)
                bottom -= 30f; // the click-to-play line sits below
            if (_interactor != null && _interactor.Current != null)
            {
                InteractionPrompt prompt = _interactor.Current.GetPrompt(_interactor);
                string line = _text.Compose(prompt.Key, prompt.ArgKey);
                PillCentered(width / 2f, bottom, 72f, prompt.Actionable ? KeyText("input.use") : null, line, _prompt,
                    HudIcons.Get(prompt.Icon ?? HudIcons.ForPrompt(prompt.Key)));
                // Each shown pill lifts the next one 88 units: 72 of pill and 16 of gap.
                bottom -= 88f;
            }

            var tool = _player != null ? _player.Tool : null;
            if (tool != null && tool.Held != null)
            {
                // The tool prompt only shows when there is no interaction prompt, so the two never
                // stack.
                if (_interactor == null || _interactor.Current == null)
                {
                    PillCentered(width / 2f, bottom, 72f, KeyText("input.use"),
                        _text.Format(ToolPromptKey(tool), _text.Get(tool.Held.NameKey)), _prompt, HudIcons.Get("hand"));
                    bottom -= 88f;
                }
            }

            if (_hands == null) return;
            if (_hands.IsHoldingAnything)
            {
                PillCentered(width / 2f, bottom, 64f, null, _text.Get("prompt.holding"), _small,
                    HudIcons.Get("hand"));
                // While holding, the grab hint is skipped.
                return;
            }

            if (_hands.HoverTarget != null)
            {
                PillCentered(width / 2f, bottom, 72f, KeyText("input.grab"),
                    _text.Get(_hands.HoverTarget.IsHeavyFor(_hands.MaxLiftMass) ? "prompt.drag" : "prompt.grab"), _prompt,
                    HudIcons.Get("hand"));
            }
        }

        void DrawDialogue(float width, float height)
        {
            List<string> labels = new List<string>();
            if (_dialogue.HasChoices)
                foreach (DialogueChoice choice in _dialogue.Choices) labels.Add(_text.Get(choice.TextKey));

            // The writing reveals a letter at a time, so the Use step
            // waits for the whole line, and a press before then finishes it (Dialogue.
            // OnAdvance) - the UI only picks which text, and how much, to show.
            string line = _dialogue.WrittenLine ?? _text.Get(_dialogue.CurrentLineKey);
            Rect box = DrawTalkBox(width, height, _text.Get(_dialogue.SpeakerKey), Sun, line, labels.Count);

            if (labels.Count > 0)
            {
                DrawChoices(box, labels, _dialogue.Selected);
                return;
            }

            // The whole box is an advance button on touch - a finger's
            // target, any kind of one, is a generous rectangle.
            Tap(box, new TapAction { Use = true });

            // Next line / Close, with the key to press beside it - the pill is
            // pressable as well as the bind it shows. Bobbing toward the key while there is
            // still more to read, so the eye knows where Use goes next.
            float bob = Mathf.Abs(Mathf.Sin(Time.unscaledTime * 4f)) * 6f;
            // The arrow marks more lines to come; the last line shows plain text and its pill
            // stays still.
            string pill = _text.Get("prompt.continue") + (_dialogue.IsLastLine ? "" : "  ›");
            float pillWidth = PillSize(KeyText("input.use"), pill, _small, 56f);
            Pill(new Rect(box.xMax - pillWidth - 28f + (_dialogue.IsLastLine ? 0f : bob), box.yMax - 72f, pillWidth, 56f),
                KeyText("input.use"), pill, _small, new Color(1f, 1f, 1f, 0.08f), false);
        }

        // Drawn with margins and drop shadow, bottom centred. Returns the
        // box, so a choice list's tap targets can read where its pills start.
        Rect DrawTalkBox(float width, float height, string title, Color tagColor, string line, int choices)
        {
            float boxWidth = Mathf.Min(1240f, width - 80f);
            // With replies, the line area is measured, never under 94 px.
            float lineHeight = choices > 0
                ? Mathf.Max(94f, _body.CalcHeight(new GUIContent(line), boxWidth - 96f) + 8f)  // +8: descenders - a teaching line cut off mid-word read as broken
                : 0f;
            // The box has to sit fully above the touch buttons below it.
            float bottom = ClearOfTouchBelow(width / 2f - boxWidth / 2f, width / 2f + boxWidth / 2f, height - 64f);
            // A long line must not push the replies off screen - cap the line area at
            // what fits above the touch buttons.
            float reserve = 40f + 80f + choices * (ChoiceRow + ChoiceGap); // the card's margins and the reply list
            // The line area is capped so the replies still fit above the bottom, but never below
            // 94, so on a short pane the card can still run off the top.
            if (choices > 0) lineHeight = Mathf.Min(lineHeight, Mathf.Max(94f, bottom - reserve));
            // Where the reply list starts, from the card's top edge.
            _choicesTop = SlotHeight + lineHeight + 10f;
            // Without replies, the card grows with the line, to at least 236 px.
            float lineIndent = choices > 0 ? 0f : _body.CalcHeight(new GUIContent(line), boxWidth - 96f);
            // With replies the card's height is fixed by the line area plus one row and gap per
            // reply; without replies it grows with the measured line but never below 236.
            float cardHeight = choices > 0
                ? _choicesTop + CardPad + choices * (ChoiceRow + ChoiceGap)
                : Mathf.Max(236f, SlotHeight + lineIndent + 96f);
            Rect box = new Rect(width / 2f - boxWidth / 2f, bottom - cardHeight, boxWidth, cardHeight);
            Panel(box, Ink, true);
            var tag = new Rect(box.x + OptionChipSize, box.y - 28f, _tag.CalcSize(new GUIContent(title)).x + 56f, 56f);
            Panel(tag, tagColor, false);
            UiText.Label(tag, title, _tag);
            UiText.Label(new Rect(box.x + 48f, box.y + SlotHeight, box.width - 96f,
                choices > 0 ? lineHeight : box.height - 118f), line, _body);
            if (choices > 0)
            {
                // Steps through the choices.
                string label = _text.Get("prompt.choose"), step = KeyText("input.choose");
                float w = PillSize(step, label, _small, 52f);
                Pill(new Rect(box.xMax - w - 28f, box.y - 26f, w, 52f), step, label, _small, Ink, false);
            }
            return box;
        }

        // Each reply is a pill with its digit chip for keyboard players, and a button
        // on touch.
        void DrawChoices(Rect box, IReadOnlyList<string> labels, int selectedIndex)
        {
            bool typed = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
            string step = KeyText("input.use");

            // All pills share the width the widest reply needs, with room for the Use
            // chip; on touch they take the card's width.
            float pill = 0f;
            for (int i = 0; i < labels.Count; i++)
            {
                // Digit chips only go to the first nine replies, as there are only nine single
                // digits.
                string chip0 = typed && i < 9 ? (i + 1).ToString() : null;
                pill = Mathf.Max(pill, PillSize(chip0, labels[i], _choiceSelected, ChoiceRow)
                    + PillSize(step, string.Empty, _choiceSelected, ChoiceRow));
            }
            // On touch every pill takes the card's width less 120, whatever the labels need.
            pill = TouchControls.Live ? box.width - 120f : Mathf.Min(pill, box.width - 120f);
            float x = box.x + 48f, y = box.y + _choicesTop;
            // One sway for the whole list - not five pills each bobbing out of phase.
            float bob = Mathf.Sin(Time.unscaledTime * 5f) * 4f;
            for (int i = 0; i < labels.Count; i++)
            {
                // On touch nothing is highlighted, so the Use chip and the sway never show there.
                bool selected = i == selectedIndex && !TouchControls.Live; // a finger picks by tapping, so touch shows no highlight
                Rect row = new Rect(x + (selected ? 18f + bob : 0f), y + i * (ChoiceRow + ChoiceGap), pill, ChoiceRow);
                string chip = typed && i < 9
                    ? (i + 1).ToString()
                    : null;
                Pill(row, chip, labels[i], selected ? _choiceSelected : _choice,
                    selected ? Sun : new Color(1f, 1f, 1f, 0.1f), true);
                // Every reply among the first nine is a button on touch.
                if (i < 9) Tap(row, new TapAction { Choice = i + 1 });
                if (selected && !TouchControls.Live)
                {
                    float stepW = _chip.CalcSize(new GUIContent(step)).x + 28f;
                    Rect stepChip = new Rect(row.xMax - stepW - 14f, row.y + row.height * 0.18f, stepW, row.height * 0.64f);
                    Panel(stepChip, Chip, false);
                    UiText.Label(stepChip, step, _chip);
                }
            }
        }

        // The paused missions' line; null when there are none.
        string PausedLine()
        {
            if (_missions == null) return null;
            List<string> titles = null;
            foreach (string id in _missions.PausedMissions())
            {
                if (!_missions.TryGetDefinition(id, out var def)) continue;
                (titles ?? (titles = new List<string>())).Add(_text.Get(def.TitleKey));
            }

            // Two named, the rest counted, so a long list stays one short line.
            if (titles == null) return null;
            // With three or more titles, the first two are named and the count of the rest is
            // passed as text; e.g. five titles give two names and "3".
            string names = titles.Count <= 2 ? string.Join(", ", titles)
                : _text.Format("hud.paused_more", string.Join(", ", titles.GetRange(0, 2)), (titles.Count - 2).ToString());
            return _text.Format("hud.paused_missions", names);
        }

        // Toasts: a card at the top edge that fades and slides in,
        // kept clear of the mission card when one shows, and below the tutorial card
        // and the top touch buttons.
        void DrawToast(float width, bool withCard = false)
        {
            if (_toasts == null || string.IsNullOrEmpty(_toasts.Current)) return;

            // The toast yields to the card when a mission is followed or any mission is paused.
            bool hasCard = withCard && (_missions?.FollowedMission(Seat) != null || PausedLine() != null);
            float now = Time.time;
            float show = Mathf.Clamp01((now - _toasts.ShownAt) / ToastFadeIn); // fade in
            float fade = Mathf.Clamp01((_toasts.ShownUntil - now) / ToastFadeOut); // fade out
            // The lower of the eased fade-in and the linear fade-out, so a toast shorter than the
            // fades never reaches full opacity.
            float alpha = Mathf.Min(Ease(show), fade);
            float rise = (1f - Ease(show)) * -30f; // slides down into place on appear
            GUI.color = new Color(1f, 1f, 1f, alpha);

            string text = _toasts.Current;
            float textWidth = _toast.CalcSize(new GUIContent(text)).x;
            Texture2D icon = _toasts.CurrentIcon != null ? HudIcons.Get(_toasts.CurrentIcon) : HudIcons.Get("star");
            float iconWidth = icon != null ? 56f : CardDot; // the small dot when there is no icon
            float margin = 30f;
            float reserved = hasCard ? width - CardWidth - 30f - CardPad : width - 30f; // clear of the mission card
            // Sized to the line, capped at the room left of the mission card less a 30 margin.
            float cardWidth = Mathf.Min(reserved - margin, textWidth + iconWidth + 88f); // sized to the line, not a fixed width
            // Centred when there is room, otherwise pushed left until its right edge meets the
            // reserved limit.
            float x = Mathf.Min(width / 2f - cardWidth / 2f, reserved - cardWidth); // centred, but never over the mission card
            float textWidthAtCard = cardWidth - iconWidth - 60f;
            float cardHeight = Mathf.Max(80f, _toast.CalcHeight(new GUIContent(text), textWidthAtCard) + CardPad); // grows for a wrapped line
            var card = new Rect(x, BelowTopTouchButtons(TopClear(OptionChipSize), x, x + cardWidth) + rise, cardWidth, cardHeight);
            Panel(card, Ink, true);

            if (icon != null)
            {
                // The icon lands with a small bounce: it swells past its rest size and
                // settles, growing up from small.
                float age = Mathf.Clamp01((now - _toasts.ShownAt) / 0.45f);
                // Sine over one half-turn peaks at 1.25 midway through the 0.45 s and returns to
                // 1.
                float bounce = 1f + Mathf.Sin(age * Mathf.PI) * 0.25f;
                float iconSize = iconWidth * bounce * Mathf.Lerp(0.6f, 1f, Ease(age)); // scales up from small
                DrawIcon(new Rect(card.x + CardDot + (iconWidth - iconSize) / 2f, card.center.y - iconSize / 2f, iconSize, iconSize), icon);
            }
            else
            {
                // No icon: a small dot
                Panel(new Rect(card.x + 26f, card.center.y - 11f, CardDot, CardDot), Sun, false);
            }
            float textLeft = card.x + CardDot + iconWidth + 16f;
            UiText.Label(new Rect(textLeft, card.y, card.xMax - CardDot - textLeft, card.height), text, _toast);
            GUI.color = Color.white;
        }

        // Keeps a top-edge card below the touch buttons in the upper
        // half of the screen that share its columns.
        float BelowTopTouchButtons(float top, float xMin, float xMax)
        {
            if (!TouchControls.Live) return top;
            Matrix4x4 toHud = GUI.matrix.inverse;
            // The screen's middle line in HUD units, since spot positions are in screen pixels.
            float threshold = toHud.MultiplyPoint3x4(new Vector3(0f, Screen.height / 2f, 0f)).y;
            foreach (TouchButtonSpot spot in TouchControls.Instance.Spots)
            {
                Vector3 pos = toHud.MultiplyPoint3x4(new Vector3(spot.X, spot.Y, 0f));
                float r = spot.Radius * toHud.m00;
                // Mirrors ClearOfTouchBelow for the upper half: buttons below the screen's middle
                // or outside the card's columns are skipped, and the card drops to 12 units under
                // the lowest button it overlaps.
                if (pos.y > threshold || pos.x + r < xMin || pos.x - r > xMax) continue;
                top = Mathf.Max(top, pos.y + r + 12f);
            }
            return top;
        }

        float TopClear(float top)
        {
            // A split pane ignores the tutorial card, so top cards start at the given top.
            if (!Intro.TutorialGuide.CardShown || _split) return top;
            // The tutorial card holds the screen's top slot, so other
            // cards follow below it and the two never collide.
            return Intro.TutorialGuide.CardBottom + 16f;
        }

        // The quick help page: every control, named as it stands now,
        // and the line that closes it at the bottom.
        void DrawHelp()
        {
            var lines = _split ? SplitHelpKeys : HelpKeys;
            // In a split pane each line shows the control this pane's player can
            // reach: keys, the pad, or both.
            bool keyboard = !_split || _input == null || _input.UsesKeyboardMouse, pad = !_split || _input == null || !_input.UsesKeyboardMouse || _input.Pad != null;
            var pairs = new List<string>(lines.Length);
            var names = new List<string>(lines.Length);
            float chipW = 0f, textW = 0f;
            foreach (string line in lines)
            {
                // Lines with nothing for this player are dropped, so the panel's height counts
                // only the kept rows.
                if (!ControlsLine.Split(_text.Get(line), keyboard, pad, out string key, out string name)) continue;
                pairs.Add(key);
                names.Add(name);
                if (key != null) chipW = Mathf.Max(chipW, _chip.CalcSize(new GUIContent(key)).x + 28f);
                textW = Mathf.Max(textW, _small.CalcSize(new GUIContent(name)).x);
            }

            var panel = new Rect(30f, TopClear(30f), 56f + chipW + 18f + textW, 84f + pairs.Count * SlotHeight + 52f);
            Panel(panel, Ink, true);
            UiText.Label(new Rect(panel.x + 28f, panel.y + 18f, panel.width, 48f), _text.Get("hud.help_title"), _title);
            for (int i = 0; i < pairs.Count; i++)
            {
                float row = panel.y + 80f + i * SlotHeight;
                if (pairs[i] != null)
                {
                    float cw = _chip.CalcSize(new GUIContent(pairs[i])).x + 28f;
                    // Chips are right-aligned to the widest chip so every name starts at one
                    // column.
                    var chip = new Rect(panel.x + 28f + chipW - cw, row + 4f, cw, OptionChipSize);
                    Panel(chip, Chip, false);
                    UiText.Label(chip, pairs[i], _chip);
                }
                UiText.Label(new Rect(panel.x + 28f + chipW + 18f, row, textW + 10f, SlotHeight), names[i], _small);
            }
            // The footer says how to close the page, with the key when this player has one.
            ControlsLine.Split(_text.Get("hud.help_toggle"), keyboard, pad, out string togKey, out string togName);
            UiText.Label(new Rect(panel.x + 28f, panel.yMax - 52f, panel.width - 56f, 40f),
                togKey != null ? togKey + ": " + togName : togName, _footer);
        }

        // The pane's player, top right in that player's colour.
        void DrawPlayerTag(float width)
        {
            string text = _text.Format("hud.player_tag", (_player.Index + 1).ToString());
            float cardWidth = _tag.CalcSize(new GUIContent(text)).x + 56f;
            Rect card = new Rect(width - cardWidth - 30f, 30f, cardWidth, 56f);
            // The modulo wraps seats past the colour table back to its start.
            Panel(card, PlayerColors[_player.Index % PlayerColors.Length], true);
            UiText.Label(card, text, _tag);
        }

        // The coin line: shown for a while after the balance changes, and
        // with the help page; quiet otherwise.
        void DrawCoins(float height)
        {
            var ledger = _interactor != null ? _interactor.Context?.Story?.Progress?.Work : null; // no ledger, no line
            if (ledger == null) return;
            if (ledger.Coins != _shownCoins)
            {
                // _shownCoins starts below zero, so the first read sets the value without waking
                // the six-second display.
                if (_shownCoins >= 0) _coinsUntil = Time.time + 6f; // the first value read wakes nothing
                _shownCoins = ledger.Coins;
            }
            // A zero or negative balance never shows, even with the help page.
            if (ledger.Coins <= 0 || (!_showHelp && Time.time > _coinsUntil)) return;

            string text = _text.Format("hud.coins", ledger.Coins.ToString());
            Texture2D icon = HudIcons.Get("coin");
            float coinWidth = PillSize(null, text, _small, 54f, icon);
            Pill(new Rect(30f, height - 84f, coinWidth, 54f), null, text, _small, Ink, true, icon);
        }

        // How to start co-op - bottom-right, where nothing else lives in the corner.
        // Softer: it's a hint, not the work.
        void DrawJoinHint(float width, float height)
        {
            float w = _small.CalcSize(new GUIContent(_joinHint)).x + 56f;
            Rect rect = new Rect(width - w - 30f, height - 84f, w, 54f);
            Panel(rect, new Color(Ink.r, Ink.g, Ink.b, 0.7f), false);
            UiText.Label(new Rect(rect.x + 28f, rect.y, rect.width - 28f, rect.height), _joinHint, _small);
        }

        // A control's bind as chip text, its brackets stripped; on touch it names the
        // glyph a button wears instead.
        string KeyText(string key) => TouchControls.Pick(_text, key).Trim('[', ']', ' ');

        // A pill centred on centerX. A line too wide for the room squeezes its font and
        // trims its end to fit - the squeezed style is cached, so a centred line
        // allocates nothing per frame.
        void PillCentered(float centerX, float y, float height, string chip, string text, GUIStyle style, Texture icon = null)
        {
            float width = PillSize(chip, text, style, height, icon);
            // The room is twice the distance to the pane's left edge, less a 24-unit margin each
            // side; for centerX 960 that is 1872 units.
            float limit = centerX * 2f - 48f;
            // Squeezing only happens when the room is wider than three pill heights; below that
            // the pill is drawn at full size and may overrun the pane.
            if (width > limit && limit > height * 3f)
            {
                float pad = width - style.CalcSize(new GUIContent(text)).x;
                // The squeezed style is rebuilt only when the source style changes, so repeated
                // frames reuse one copy; font size and clipping are reset each call because the
                // same copy serves every caller of that style.
                if (_pillFit == null || _pillFitOf != style) { _pillFit = new GUIStyle(style) { wordWrap = false }; _pillFitOf = style; }
                _pillFit.clipping = TextClipping.Clip;
                if (style.fontSize > 0) _pillFit.fontSize = Mathf.Max(1, Mathf.FloorToInt(style.fontSize * 0.8f));
                string s = text;
                // Trims one character at a time until the text plus the pill's padding fits the
                // limit, stopping at four characters so the ellipsis always has something before
                // it; a long line costs one measure per dropped character.
                for (int n = text.Length - 1; n > 3 && _pillFit.CalcSize(new GUIContent(s)).x > limit - pad; n--) s = text.Substring(0, n).TrimEnd() + "...";
                Pill(new Rect(centerX - limit / 2f, y, limit, height), chip, s, _pillFit, Ink, true, icon);
                return;
            }
            Pill(new Rect(centerX - width / 2f, y, width, height), chip, text, style, Ink, true, icon);
        }

        float PillSize(string chip, string text, GUIStyle style, float height, Texture icon = null)
        {
            // A pill's width is its text plus one height, half for each rounded end.
            float width = style.CalcSize(new GUIContent(text)).x + height;
            if (icon != null) width += height * 0.72f + 6f;
            // The chip's measured width plus its 28 of inner padding and 14 of gap, matching
            // Pill's cursor advance.
            if (chip != null) width += _chip.CalcSize(new GUIContent(chip)).x + 28f + 14f;
            return width;
        }

        void Pill(Rect rect, string chip, string text, GUIStyle style, Color background, bool shadow, Texture icon = null)
        {
            Panel(rect, background, shadow);
            // A pill showing the Use key is pressable on touch, as the
            // dialogue box already is.
            if (chip != null && TapTargets.Accepting && chip == KeyText("input.use"))
                Tap(rect, new TapAction { Use = true });

            float cursor = rect.x + rect.height / 2f;
            if (icon != null)
            {
                // The icon, inset from the pill's rounded end.
                float size = rect.height * 0.72f;
                DrawIcon(new Rect(cursor - 14f, rect.center.y - size / 2f, size, size), icon);
                cursor += size + 6f;
            }

            if (chip != null)
            {
                float chipW = _chip.CalcSize(new GUIContent(chip)).x + 28f;
                var chipRect = new Rect(cursor - 8f, rect.y + rect.height * 0.18f, chipW, rect.height * 0.64f);
                Panel(chipRect, Chip, false);
                UiText.Label(chipRect, chip, _chip);
                // The chip starts 8 units left of the cursor, so the advance subtracts those 8
                // again.
                cursor += chipW + 14f - 8f;
            }

            UiText.Label(new Rect(cursor, rect.y, rect.xMax - cursor, rect.height), text, style);
        }

        // How far down, in this HUD's coordinates, a touch button claims the column
        // between xMin and xMax - the action prompt slides under it instead.
        float ClearOfTouchBelow(float xMin, float xMax, float bottom)
        {
            if (!TouchControls.Live) return bottom;
            TouchControls live = TouchControls.Instance;
            // The inverse matrix turns screen pixels into HUD units, and its m00 is 1/scale, so a
            // radius in pixels times m00 is a radius in HUD units.
            Matrix4x4 toHud = GUI.matrix.inverse; // this window's points, in the HUD's units
            float scale = toHud.m00;
            // Only buttons in the lower half of the screen count.
            float Below(float x, float y, float radius)
            {
                Vector3 p = toHud.MultiplyPoint3x4(new Vector3(x, y, 0f));
                float r = radius * scale + 12f;
                // A button counts only if its centre lies in the lower half of the screen, in HUD
                // units, and its padded radius overlaps the column; otherwise the running bottom
                // passes through unchanged.
                if (p.y < Screen.height * scale * 0.5f || p.x + r < xMin || p.x - r > xMax) return bottom;
                return Mathf.Min(bottom, p.y - r);
            }
            // Each button can only lower the bottom, never raise it, so the result is the highest
            // top edge among the overlapping buttons.
            foreach (TouchButtonSpot spot in live.Spots) bottom = Below(spot.X, spot.Y, spot.Radius);
            float cx, cy; (cx, cy) = live.StickHome; // wherever the pad is
            // The stick counts only while its resting pad is shown; a hidden stick claims no
            // space.
            if (live.ShowsResting) bottom = Below(cx, cy, live.StickRadius);
            return bottom;
        }

        static void Tap(Rect rect, TapAction action) => TapTargets.Add(rect, action);

        static void DrawIcon(Rect rect, Texture icon)
        {
            // Textures are drawn only on Repaint; layout and input passes skip them.
            if (icon == null || Event.current.type != EventType.Repaint) return;
            Color old = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, old.a); // white, keeping the draw's own alpha
            GUI.DrawTexture(rect, icon, ScaleMode.ScaleToFit, true);
            GUI.color = old;
        }

        void Panel(Rect rect, Color color, bool shadow = false)
        {
            // The smaller nine-slice is used below 70 units on either side, so small chips keep
            // their rounded ends.
            if (Event.current.type != EventType.Repaint) return; // nine-slice+shadow costs; layout pass draws nothing
            GUIStyle style = rect.height < 70f || rect.width < 70f ? _roundSmall : _round;
            Color old = GUI.color;
            if (shadow)
            {
                // The shadow and fill multiply by the current GUI alpha, so a fading toast fades
                // its plates too.
                GUI.color = new Color(Shadow.r, Shadow.g, Shadow.b, Shadow.a * old.a);
                style.Draw(new Rect(rect.x, rect.y + 6f, rect.width, rect.height), GUIContent.none, false, false, false, false);
            }
            GUI.color = new Color(color.r, color.g, color.b, color.a * old.a);
            style.Draw(rect, GUIContent.none, false, false, false, false);
            GUI.color = old;
        }

        /// <summary>
        /// Ease-out quadratic: 0 at 0, 0.75 at 0.5, 1 at 1.
        /// </summary>
        static float Ease(float t) => 1f - (1f - t) * (1f - t);
    }
}
