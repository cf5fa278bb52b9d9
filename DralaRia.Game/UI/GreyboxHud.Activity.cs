/*
 * Draws the full-screen card for whatever mini-game the player's current activity is running, as
 * one immediate-mode GUI pass per frame. DrawActivity lays out a centred card, draws the title tag
 * and the solo or race extras, then branches on the activity's screen: intro text, the live board
 * with its clock and overlays, or the finished board with its result panel. The game-specific
 * drawer is picked by type pattern matching on the session's game, and a second chain picks the
 * localized controls hint for the footer, adjusted for touch input and voting. Along the way it
 * writes _formatAccent, _answerShown and _titleEnd, which stay on the instance for other members
 * of this partial class.
 */
using System;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Link;
using DralaRia.MiniGames.Search;
using DralaRia.MiniGames.Spot;
using DralaRia.MiniGames.Spell;
using DralaRia.MiniGames.Cross;
using DralaRia.MiniGames.Whack;
using DralaRia.MiniGames.Snake;
using DralaRia.MiniGames.BigFish;
using DralaRia.MiniGames.CoinRain;
using DralaRia.MiniGames.Darts;
using DralaRia.MiniGames.MemDuel;
using DralaRia.MiniGames.FoodChain;
using DralaRia.MiniGames.Archery;
using DralaRia.MiniGames.ClockStop;
using DralaRia.MiniGames.Fall;
using DralaRia.MiniGames.Flap;
using DralaRia.MiniGames.Bricks;
using DralaRia.MiniGames.Merge;
using DralaRia.MiniGames.Defend;
using DralaRia.MiniGames.Mines;
using DralaRia.MiniGames.Code;
using DralaRia.MiniGames.Nono;
using DralaRia.MiniGames.Flow;
using DralaRia.MiniGames.Hidden;
using DralaRia.MiniGames.Hop;
using DralaRia.MiniGames.Slice;
using DralaRia.MiniGames.Stand;
using DralaRia.MiniGames.Area;
using DralaRia.MiniGames.Jug;
using DralaRia.MiniGames.Shop;
using DralaRia.MiniGames.Melody;
using DralaRia.MiniGames.Drum;
using DralaRia.MiniGames.Safe;
using DralaRia.MiniGames.Hunt;
using DralaRia.MiniGames.Bells;
using DralaRia.MiniGames.Frog;
using DralaRia.MiniGames.Pieces;
using DralaRia.MiniGames.Trios;
using DralaRia.MiniGames.Paddles;
using DralaRia.MiniGames.Pantry;
using DralaRia.MiniGames.Tower;
using DralaRia.MiniGames.Rope;
using DralaRia.MiniGames.Land;
using DralaRia.MiniGames.Cave;
using DralaRia.MiniGames.Raft;
using DralaRia.MiniGames.Orbit;
using DralaRia.MiniGames.Magnet;
using DralaRia.MiniGames.Bubbles;
using DralaRia.MiniGames.Glide;
using DralaRia.MiniGames.Till;
using DralaRia.MiniGames.Piano;
using DralaRia.MiniGames.Robot;
using DralaRia.MiniGames.Maze;
using DralaRia.MiniGames.Painting;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Renders the whole activity view inside a screen of the given size. Later GUI calls paint
        /// over earlier ones, so the order here sets the layering: backdrop, card, tag, body,
        /// overlays, then footer. It returns early, with no footer, while the activity waits for
        /// the player to confirm.
        /// </summary>
        void DrawActivity(float width, float height)
        {
            // None of these three are null-checked, so this must only be called while the player
            // has an activity with a live session.
            var act = _player.Activity;
            var session = act.Session;
            var def = session.Definition;

            // The backdrop rectangle reaches 20 units past every screen edge, so it covers the
            // whole screen even after rounding.
            Panel(new Rect(-20f, -20f, width + 40f, height + 40f),
                new Color(0.03f, 0.04f, 0.10f, CardPopSeconds), false);
            // The card is at most 1180 wide and keeps a 30 unit margin each side. For example, a
            // 1000 wide screen gives 940 and a 1920 wide screen gives 1180.
            float w = Mathf.Min(1180f, width - 60f);
            // Portrait layouts allow a taller card, up to 1400 instead of 860, while still leaving
            // 90 units of vertical margin.
            float h = Mathf.Min(_upright ? 1400f : 860f, height - 90f);
            // The card is centred, then pushed 14 units down, before ClearOfTouchButtons adjusts
            // it using PictureNameHeight.
            var card = ClearOfTouchButtons(new Rect(width / 2f - w / 2f, height / 2f - h / 2f + 14f, w, h),
                PictureNameHeight);
            // The shake offset is applied after layout, so everything positioned from card,
            // including body and footer, moves with it.
            card.x += CardShake();
            // The accent colour depends only on the definition's place and is reused for the card,
            // the tag panel and the tag text.
            var accent = CardAccent(def.Place);
            // The accent is kept in a field so it outlasts this call.
            _formatAccent = accent;
            DrawCard(card, accent, def.Place);

            var tag = _text.Get(def.TitleKey);
            // The tag starts OptionChipSize in from the card's left edge and 28 above its top, so
            // the 56 tall tag straddles the top border. It is as wide as the measured title plus
            // 56 units of padding.
            var tagRect = new Rect(card.x + OptionChipSize, card.y - 28f, _tag.CalcSize(new GUIContent(tag)).x + 56f, 56f);
            // The activity counts as solo unless both a race and a rival are present; a race
            // without a rival is still solo.
            bool solo = act.Race == null || act.Rival == null;
            // This is drawn before the tag panel so the tag paints over it where they overlap. It
            // receives the tag's right edge so it can be placed after it.
            if (solo) DrawZenvovan(card, act, tagRect.xMax);
            Panel(tagRect, accent, false);
            UiText.Label(tagRect, tag, TagStyle(accent));
            // The combo badge is drawn after the tag and, like the element above, only in solo
            // play.
            if (solo) DrawComboBadge(card, act);
            // The tag's right edge is recorded after the tag is laid out so later drawing can
            // start to its right.
            _titleEnd = tagRect.xMax;
            DrawBuild(card, act);

            // The body is inset 40 on each side and 50 from the top, and gives up 140 of height,
            // leaving 90 at the bottom for the footer. For example, an 860 tall card gives a 720
            // tall body from y+50 to y+770, and the footer fills y+790 to y+840.
            var body = new Rect(card.x + 40f, card.y + 50f, card.width - 80f, card.height - 140f);
            // Any screen value other than the three handled here draws no body, but the race,
            // challenge and footer below still draw.
            switch (act.Current)
            {
                case ActivityController.Screen.Intro:
                    // The intro gets the definition's how-to text key together with the game and
                    // activity, so it can show instructions for that game.
                    DrawIntro(body, def.HowToKey, session.Game, act);
                    break;
                case ActivityController.Screen.Playing:
                    // For games that explain mistakes, apart from ChoiceGame, the body is
                    // shortened before the board is drawn so the board leaves room for
                    // DrawMistakeWhy. This condition must stay identical to the one before
                    // DrawMistakeWhy, or the space and the text fall out of step.
                    if (!(session.Game is ChoiceGame) && session.Game is IExplainsMistake holder)
                        body.height -= MistakeWhyRoom(card, holder);
                    // This is reassigned on every Playing frame. It holds the answered step count
                    // only while waiting for confirmation in a step-run game, and 0 otherwise.
                    _answerShown = act.WaitsForOk && session.Game is IStepRun reveal ? reveal.StepsAnswered : 0;
                    // The type cases are tested top to bottom and the first match wins. The
                    // compiler rejects a case that an earlier case already covers, so a derived
                    // game type must sit above its base. A game type with no case draws no board
                    // here.
                    switch (session.Game)
                    {
                        case SequenceGame seq: DrawSequence(body, seq, act); break;
                        case CircuitGame circuit: DrawCircuit(body, circuit, act); break;
                        case PairsGame pairs: DrawPairs(body, pairs, act); break;
                        case SlideGame slide: DrawSlide(body, slide, act); break;
                        case EnglishQuizGame quiz: DrawQuiz(body, quiz, act); break;
                        case CoinsGame coins: DrawCoins(body, coins, act); break;
                        case StaffNotesGame notes: DrawNotes(body, notes, act); break;
                        case RhythmGame rhythm: DrawRhythm(body, rhythm, act); break;
                        case NumberCodeGame code: DrawNumberCode(body, code, act); break;
                        case NumberMemoryGame numMem: DrawNumberMemory(body, numMem, act); break;
                        case SchulteGame schulte: DrawSchulte(body, schulte, act); break;
                        case FlashDigitsGame flash: DrawFlashDigits(body, flash, act); break;
                        case ColorShapesGame cShapes: DrawColorShapes(body, cShapes, act); break;
                        case MatrixMemoryGame matrices: DrawMatrices(body, matrices, act); break;
                        case WordFlashGame wordFlash: DrawWordFlash(body, wordFlash, act); break;
                        case SpeedReadGame speed: DrawSpeedRead(body, speed, act); break;
                        case WordImageGame wordImages: DrawWordImages(body, wordImages, act); break;
                        case ReflectionGame reflect: DrawReflection(body, reflect, act); break;
                        case ChoiceGame choice: DrawChoiceGame(body, choice, act); break;
                        case OrderGame order: DrawOrder(body, order, act); break;
                        case CatchGame catchGame: DrawCatch(body, catchGame, act); break;
                        case LinkGame link: DrawLink(body, link, act); break;
                        case SearchGame search: DrawSearch(body, search, act); break;
                        case SpotGame spot: DrawSpot(body, spot, act); break;
                        case SpellGame spell: DrawSpell(body, spell, act); break;
                        case CrossGame cross: DrawCross(body, cross, act); break;
                        case WhackGame whack: DrawWhack(body, whack, act); break;
                        case SnakeGame snake: DrawSnake(body, snake, act); break;
                        case BigFishGame bigFish: DrawBigFish(body, bigFish, act); break;
                        case CoinRainGame coinRain: DrawCoinRain(body, coinRain, act); break;
                        case DartsGame darts: DrawDarts(body, darts, act); break;
                        case MemDuelGame duel: DrawMemDuel(body, duel, act); break;
                        case FoodChainGame chain: DrawFoodChain(body, chain, act); break;
                        case ArcheryGame archery: DrawArchery(body, archery, act); break;
                        case ClockStopGame clock: DrawClockStop(body, clock, act); break;
                        case FallGame fall: DrawFall(body, fall, act); break;
                        case FlapGame flap: DrawFlap(body, flap, act); break;
                        case BricksGame bricks: DrawBricks(body, bricks, act); break;
                        case MergeGame merge: DrawMerge(body, merge, act); break;
                        case DefendGame defend: DrawDefend(body, defend, act); break;
                        case MinesGame mines: DrawMines(body, mines, act); break;
                        case CodeGame codeGame: DrawCode(body, codeGame, act); break;
                        case NonoGame nono: DrawNono(body, nono, act); break;
                        case FlowGame flow: DrawFlow(body, flow, act); break;
                        case HiddenWordGame hidden: DrawHidden(body, hidden, act); break;
                        case HopGame hop: DrawHop(body, hop, act); break;
                        case SliceGame slice: DrawSlice(body, slice, act); break;
                        case StandGame stand: DrawStand(body, stand, act); break;
                        case AreaGame area: DrawArea(body, area, act); break;
                        case JugGame jug: DrawJug(body, jug, act); break;
                        case ShopGame shop: DrawShop(body, shop, act); break;
                        case MelodyGame melody: DrawMelody(body, melody, act); break;
                        case DrumGame drum: DrawDrum(body, drum, act); break;
                        case SafeGame safe: DrawSafe(body, safe, act); break;
                        case HuntGame hunt: DrawHunt(body, hunt, act); break;
                        case BellsGame bells: DrawBells(body, bells, act); break;
                        case FrogGame frog: DrawFrog(body, frog, act); break;
                        case PiecesGame pieces: DrawPieces(body, pieces, act); break;
                        case TriosGame trios: DrawTrios(body, trios, act); break;
                        case PaddlesGame paddles: DrawPaddles(body, paddles, act); break;
                        case PantryGame pantry: DrawPantry(body, pantry, act); break;
                        case TowerGame tower: DrawTower(body, tower, act); break;
                        case RopeGame rope: DrawRope(body, rope, act); break;
                        case LandGame land: DrawLand(body, land, act); break;
                        case CaveGame cave: DrawCave(body, cave, act); break;
                        case RaftGame raft: DrawRaft(body, raft, act); break;
                        case OrbitGame orbit: DrawOrbit(body, orbit, act); break;
                        case MagnetGame magnet: DrawMagnet(body, magnet, act); break;
                        case BubblesGame bubbles: DrawBubbles(body, bubbles, act); break;
                        case GlideGame glide: DrawGlide(body, glide, act); break;
                        case TillGame till: DrawTill(body, till, act); break;
                        case PianoGame piano: DrawPiano(body, piano, act); break;
                        case RobotGame robot: DrawRobot(body, robot, act); break;
                        case MazeGame maze: DrawMaze(body, maze, act); break;
                        case PaintGame paint: DrawPaint(body, paint, act); break;
                    }
                    // The as cast yields null for games that do not implement IStepClock, and that
                    // null is passed on as is.
                    DrawStepClock(body, session.Game as IStepClock);
                    // Drawn after the board so the explanation paints on top, inside the space
                    // removed from the body earlier.
                    if (!(session.Game is ChoiceGame) && session.Game is IExplainsMistake reasons)
                        DrawMistakeWhy(card, reasons);
                    // The answer pop, mid-run pass notice and Next pill are drawn after the board
                    // so they overlay it. The last two are placed relative to the card rather than
                    // the body.
                    DrawAnswerPop(body, act);
                    DrawPassedMidRun(card, session);
                    // The Next pill appears exactly when the footer below is skipped, since the
                    // method returns early on the same WaitsForOk check.
                    if (act.WaitsForOk) DrawNextPill(card);
                    break;
                case ActivityController.Screen.Result:
                    // The finished board is redrawn with the same drawers as during play.
                    // ReflectionGame, TillGame, PianoGame, RobotGame, MazeGame and PaintGame have
                    // no case here, so they show only the result panel.
                    switch (session.Game)
                    {
                        case SequenceGame seq: DrawSequence(body, seq, act); break;
                        case CircuitGame circuit: DrawCircuit(body, circuit, act); break;
                        case PairsGame pairs: DrawPairs(body, pairs, act); break;
                        case SlideGame slide: DrawSlide(body, slide, act); break;
                        case EnglishQuizGame quiz: DrawQuiz(body, quiz, act); break;
                        case CoinsGame coins: DrawCoins(body, coins, act); break;
                        case StaffNotesGame notes: DrawNotes(body, notes, act); break;
                        case RhythmGame rhythm: DrawRhythm(body, rhythm, act); break;
                        case NumberCodeGame code: DrawNumberCode(body, code, act); break;
                        case NumberMemoryGame numMem: DrawNumberMemory(body, numMem, act); break;
                        case SchulteGame schulte: DrawSchulte(body, schulte, act); break;
                        case FlashDigitsGame flash: DrawFlashDigits(body, flash, act); break;
                        case ColorShapesGame cShapes: DrawColorShapes(body, cShapes, act); break;
                        case MatrixMemoryGame matrices: DrawMatrices(body, matrices, act); break;
                        case WordFlashGame wordFlash: DrawWordFlash(body, wordFlash, act); break;
                        case SpeedReadGame speed: DrawSpeedRead(body, speed, act); break;
                        case WordImageGame wordImages: DrawWordImages(body, wordImages, act); break;
                        case ChoiceGame choice: DrawChoiceGame(body, choice, act); break;
                        case OrderGame order: DrawOrder(body, order, act); break;
                        case CatchGame catchGame: DrawCatch(body, catchGame, act); break;
                        case LinkGame link: DrawLink(body, link, act); break;
                        case SearchGame search: DrawSearch(body, search, act); break;
                        case SpotGame spot: DrawSpot(body, spot, act); break;
                        case SpellGame spell: DrawSpell(body, spell, act); break;
                        case CrossGame cross: DrawCross(body, cross, act); break;
                        case WhackGame whack: DrawWhack(body, whack, act); break;
                        case SnakeGame snake: DrawSnake(body, snake, act); break;
                        case BigFishGame bigFish: DrawBigFish(body, bigFish, act); break;
                        case CoinRainGame coinRain: DrawCoinRain(body, coinRain, act); break;
                        case DartsGame darts: DrawDarts(body, darts, act); break;
                        case MemDuelGame duel: DrawMemDuel(body, duel, act); break;
                        case FoodChainGame chain: DrawFoodChain(body, chain, act); break;
                        case ArcheryGame archery: DrawArchery(body, archery, act); break;
                        case ClockStopGame clock: DrawClockStop(body, clock, act); break;
                        case FallGame fall: DrawFall(body, fall, act); break;
                        case FlapGame flap: DrawFlap(body, flap, act); break;
                        case BricksGame bricks: DrawBricks(body, bricks, act); break;
                        case MergeGame merge: DrawMerge(body, merge, act); break;
                        case DefendGame defend: DrawDefend(body, defend, act); break;
                        case MinesGame mines: DrawMines(body, mines, act); break;
                        case CodeGame codeGame: DrawCode(body, codeGame, act); break;
                        case NonoGame nono: DrawNono(body, nono, act); break;
                        case FlowGame flow: DrawFlow(body, flow, act); break;
                        case HiddenWordGame hidden: DrawHidden(body, hidden, act); break;
                        case HopGame hop: DrawHop(body, hop, act); break;
                        case SliceGame slice: DrawSlice(body, slice, act); break;
                        case StandGame stand: DrawStand(body, stand, act); break;
                        case AreaGame area: DrawArea(body, area, act); break;
                        case JugGame jug: DrawJug(body, jug, act); break;
                        case ShopGame shop: DrawShop(body, shop, act); break;
                        case MelodyGame melody: DrawMelody(body, melody, act); break;
                        case DrumGame drum: DrawDrum(body, drum, act); break;
                        case SafeGame safe: DrawSafe(body, safe, act); break;
                        case HuntGame hunt: DrawHunt(body, hunt, act); break;
                        case BellsGame bells: DrawBells(body, bells, act); break;
                        case FrogGame frog: DrawFrog(body, frog, act); break;
                        case PiecesGame pieces: DrawPieces(body, pieces, act); break;
                        case TriosGame trios: DrawTrios(body, trios, act); break;
                        case PaddlesGame paddles: DrawPaddles(body, paddles, act); break;
                        case PantryGame pantry: DrawPantry(body, pantry, act); break;
                        case TowerGame tower: DrawTower(body, tower, act); break;
                        case RopeGame rope: DrawRope(body, rope, act); break;
                        case LandGame land: DrawLand(body, land, act); break;
                        case CaveGame cave: DrawCave(body, cave, act); break;
                        case RaftGame raft: DrawRaft(body, raft, act); break;
                        case OrbitGame orbit: DrawOrbit(body, orbit, act); break;
                        case MagnetGame magnet: DrawMagnet(body, magnet, act); break;
                        case BubblesGame bubbles: DrawBubbles(body, bubbles, act); break;
                        case GlideGame glide: DrawGlide(body, glide, act); break;
                    }
                    // The result panel comes after the board so it layers over it, and it is laid
                    // out against the whole card.
                    DrawResult(card, act);
                    break;
            }
            // Race and challenge decorations are drawn on every screen, after the body, so they
            // sit above it.
            DrawRace(card, act);
            DrawChallenge(card, act);

            // This picks the localized controls key for the footer. The first matching type wins,
            // so the narrower CatchGame test must come before the general one. The sky key needs
            // Scene equal to 1 and a non-null Round that is not Wide; the Round null test
            // short-circuits before Wide is read. ChoiceGame asks ChoiceControls for its key, and
            // any other game, CircuitGame included, falls through to the circuit key.
            string key = session.Game is SequenceGame ? "minigame.controls.sequence" :
                session.Game is PairsGame ? "minigame.controls.pairs" :
                session.Game is SlideGame ? "minigame.controls.slide" :
                session.Game is EnglishQuizGame ? "minigame.controls.quiz" :
                session.Game is CoinsGame ? "minigame.controls.coins" :
                session.Game is StaffNotesGame ? "minigame.controls.notes" :
                session.Game is RhythmGame ? "minigame.controls.rhythm" :
                session.Game is NumberCodeGame ? "minigame.controls.number_code" :
                session.Game is NumberMemoryGame ? "minigame.controls.number_memory" :
                session.Game is FlashDigitsGame ? "minigame.controls.flash_digits" :
                session.Game is ColorShapesGame ? "minigame.controls.color_shapes" :
                session.Game is MatrixMemoryGame ? "minigame.controls.matrix_memory" :
                session.Game is SchulteGame ? "minigame.controls.schulte" :
                session.Game is WordFlashGame ? "minigame.controls.word_flash" :
                session.Game is SpeedReadGame ? "minigame.controls.speed_reading" :
                session.Game is WordImageGame ? "minigame.controls.word_images" :
                session.Game is ReflectionGame ? "minigame.controls.reflection" :
                session.Game is OrderGame ? "minigame.controls.order" :
                session.Game is CatchGame sky && sky.Scene == 1 && sky.Round != null && !sky.Round.Wide ? "minigame.controls.sky" :
                session.Game is CatchGame ? "minigame.controls.catch" :
                session.Game is LinkGame ? "minigame.controls.link" :
                session.Game is SearchGame ? "minigame.controls.search" :
                session.Game is SpotGame ? "minigame.controls.spot" :
                session.Game is TillGame ? "minigame.controls.till" :
                session.Game is PianoGame ? "minigame.controls.piano" :
                session.Game is RobotGame ? "minigame.controls.robot" :
                session.Game is MazeGame ? "minigame.controls.maze" :
                session.Game is PaintGame ? "minigame.controls.paint" :
                session.Game is SpellGame ? "minigame.controls.spell" :
                session.Game is CrossGame ? "minigame.controls.cross" :
                session.Game is WhackGame ? "minigame.controls.whack" :
                session.Game is SnakeGame ? "minigame.controls.snake" :
                session.Game is BigFishGame ? "minigame.controls.bigfish" :
                session.Game is CoinRainGame ? "minigame.controls.coinrain" :
                session.Game is DartsGame ? "minigame.controls.darts" :
                session.Game is MemDuelGame ? "minigame.controls.memduel" :
                session.Game is FoodChainGame ? "minigame.controls.foodchain" :
                session.Game is ArcheryGame ? "minigame.controls.archery" :
                session.Game is ClockStopGame ? "minigame.controls.clockstop" :
                session.Game is FallGame ? "minigame.controls.fall" :
                session.Game is FlapGame ? "minigame.controls.flap" :
                session.Game is BricksGame ? "minigame.controls.bricks" :
                session.Game is MergeGame ? "minigame.controls.merge" :
                session.Game is DefendGame ? "minigame.controls.defend" :
                session.Game is MinesGame ? "minigame.controls.mines" :
                session.Game is CodeGame ? "minigame.controls.code" :
                session.Game is NonoGame ? "minigame.controls.nono" :
                session.Game is FlowGame ? "minigame.controls.flow" :
                session.Game is HiddenWordGame ? "minigame.controls.hidden" :
                session.Game is HopGame ? "minigame.controls.hop" :
                session.Game is SliceGame ? "minigame.controls.slice" :
                session.Game is StandGame ? "minigame.controls.stand" :
                session.Game is AreaGame ? "minigame.controls.area" :
                session.Game is JugGame ? "minigame.controls.jug" :
                session.Game is ShopGame ? "minigame.controls.link" :
                session.Game is MelodyGame ? "minigame.controls.melody" :
                session.Game is DrumGame ? "minigame.controls.drum" :
                session.Game is SafeGame ? "minigame.controls.safe" :
                session.Game is HuntGame ? "minigame.controls.hunt" :
                session.Game is BellsGame ? "minigame.controls.bells" :
                session.Game is FrogGame ? "minigame.controls.frog" :
                session.Game is PiecesGame ? "minigame.controls.pieces" :
                session.Game is TriosGame ? "minigame.controls.trios" :
                session.Game is PaddlesGame ? "minigame.controls.paddles" :
                session.Game is PantryGame ? "minigame.controls.pantry" :
                session.Game is TowerGame ? "minigame.controls.tower" :
                session.Game is RopeGame ? "minigame.controls.rope" :
                session.Game is LandGame ? "minigame.controls.land" :
                session.Game is CaveGame ? "minigame.controls.cave" :
                session.Game is RaftGame ? "minigame.controls.raft" :
                session.Game is OrbitGame ? "minigame.controls.orbit" :
                session.Game is MagnetGame ? "minigame.controls.magnet" :
                session.Game is BubblesGame ? "minigame.controls.bubbles" :
                session.Game is GlideGame ? "minigame.controls.glide" :
                session.Game is ChoiceGame choiceGame ? ChoiceControls(choiceGame) :
                "minigame.controls.circuit";
            // While waiting for confirmation no footer is drawn, and the Next pill drawn above
            // takes its place.
            if (act.WaitsForOk) return;
            // With touch controls live, the per-game key is replaced. SearchGame has its own touch
            // hint, and other games get the tap or the swipe hint depending on TapsAnswers.
            if (TouchControls.Live)
                key = session.Game is SearchGame ? "minigame.controls.search.touch"
                    : TapsAnswers(session.Game) ? "minigame.controls.touch" : "minigame.controls.touch_swipe";
            // The footer uses the same side insets as the body and sits 70 above the card's bottom
            // edge in the 90 unit strip the body left free.
            var footer = new Rect(card.x + 40f, card.yMax - 70f, card.width - 80f, 50f);
            // On the result screen, a pending vote replaces the game's controls hint. Touch shows
            // the general touch hint, other input shows the vote controls text, and the early
            // return skips the back hint.
            if (act.Current == ActivityController.Screen.Result && act.AsksVote)
            {
                FooterLine(footer, TouchControls.Live ? _text.Get("minigame.controls.touch")
                    : WithUseKey(_text.Get("minigame.vote.controls")));
                return;
            }
            // WithUseKey works on the already localized text, not on the key.
            string controls = WithUseKey(_text.Get(key));
            // When the game draws its own touch buttons, only the text after the last " · "
            // separator is kept, and the 3 skips the separator itself. For example, "Arrows move ·
            // Space jumps · Tap to pause" becomes "Tap to pause", while text with no separator is
            // left whole.
            if (TouchControls.Live && OwnTouchButtons(session.Game) && controls.LastIndexOf(" · ", StringComparison.Ordinal) >= 0)
                controls = controls.Substring(controls.LastIndexOf(" · ", StringComparison.Ordinal) + 3);
            // The back hint is shown only without touch input. Its spaces become non-breaking
            // spaces so the hint's words stay together on one line.
            FooterLine(footer, controls, TouchControls.Live ? null : _text.Get("minigame.back").Replace(' ', '\u00A0'));
        }
    }
}
