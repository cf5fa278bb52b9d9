/*
 * Draws the orbit mini-game inside the HUD on each GUI pass: a status strip, progress, the
 * question with three lettered answer cards, a hint line, and a sky where a ride circles a centre
 * and flies out toward one of three stations. DrawOrbit uses sprite art when the planet and rocket
 * sprites exist and the backdrop draws, and otherwise hands the whole frame to DrawOrbitPlain,
 * which lays out the same scene with plain dots. Both read every position and state from the
 * OrbitGame on each call rather than animating anything themselves. DrawOrbit keeps a few _orbit
 * fields between calls so that it can spot changes and start sounds and particles at the moment
 * they happen.
 */
using DralaRia.Game.Controls;
using DralaRia.Content;
using DralaRia.Learning;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Orbit;
using UnityEngine;
using UnityEngine.SceneManagement;
using DralaRia.MiniGames.Cave;
using MC = DralaRia.MiniGames.Catch;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        // ---- orbit without art: plain dots and words ----
        void DrawOrbitPlain(Rect body, OrbitGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps,
                game.CorrectSteps, game.PassCorrect);

            // With no round, or while waiting or done, only the status and progress are drawn and
            // the rest of the body stays empty.
            var round = game.Round;
            if (round == null || game.Current == OrbitGame.Step.Waiting
                || game.Current == OrbitGame.Step.Done)
            {
                return;                           // pass done: the shell says
            }

            // The three flags all test the one Current value, so at most one is true; only
            // listening enables the tap target and the guide dots.
            bool listening = game.Current == OrbitGame.Step.Playing;
            bool wrong     = game.Current == OrbitGame.Step.Wrong;
            bool right     = game.Current == OrbitGame.Step.Right;
            float top = DrawAskAndLetters(body, round, game.Labels,
                game.Good, game.Mistake, right, wrong);

            // The hint is chosen in this order: the go prompt while listening and not moving; the
            // miss count out of a fixed 3 while listening, moving and with at least one miss;
            // otherwise the turn prompt, which also shows during Right and Wrong. Each prompt has
            // a touch variant used when TouchControls.Live is set.
            string action = listening && !game.Moving
                ? _text.Get(TouchControls.Live ? "orbit.go.touch" : "orbit.go")
                : (game.Misses > 0 && listening)
                    ? _text.Format("orbit.misses", game.Misses.ToString(),
                        3.ToString())
                    : _text.Get(TouchControls.Live ? "orbit.turn.touch" : "orbit.turn");
            var hint = new Rect(body.x + 30f, top,
                body.width - 60f, PictureNameHeight);
            UiText.Label(hint, action, FitStyle(
                new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 },
                action, hint));
            top = hint.yMax + 6f;

            // The sky fills what is left of the body but is never shorter than 260, so when the
            // body has only 200 left below top it still gets 260 and runs past body.yMax.
            var sky = new Rect(body.x + 20f, top,
                body.width - 40f,
                Mathf.Max(260f, body.yMax - top - 6f));
            // The frame is Ink while listening, Done on a right answer, and Wrong otherwise; the
            // floor inset by 4 pixels leaves it showing as a border.
            Panel(sky, listening ? Ink : (right ? Done : Wrong), true);
            var floor = new Rect(sky.x + 4f, sky.y + 4f,
                sky.width - 8f, sky.height - 8f);
            Bar(floor, OrbitSky);
            if (listening)
            {
                // The whole floor is a tap target sending Option 1, but only while listening.
                Tap(floor, new TapAction { Option = 1 });
            }

            var centre = floor.center;
            // Both rings scale from the smaller side of the floor: an 800 by 500 floor gives a
            // station ring of 220 and a lane of 110.
            var radius = Mathf.Min(floor.width, floor.height) * 0.44f;   // the stations' ring
            var orbit = radius * 0.5f;   // the lane the ride circles on
            // At turns an angle in degrees and a distance from the centre into a screen point;
            // because GUI y grows downward, 90 degrees lies straight below the centre and angles
            // increase clockwise on screen.
            Vector2 At(double degrees, float at) => new Vector2(
                centre.x + Mathf.Cos((float)degrees * Mathf.Deg2Rad) * at,
                centre.y + Mathf.Sin((float)degrees * Mathf.Deg2Rad) * at);
            // Disc treats size as a radius, so Dot gets a square whose side is twice size.
            void Disc(Vector2 by, float size, Color colour) => Dot(
                new Rect(by.x - size, by.y - size, size * 2f, size * 2f), colour);

            // No art: the scene in plain dots.
            for (int degrees = 0; degrees < 360; degrees += 6)
            {
                // Sixty faint dots, one every 6 degrees, mark the lane.
                Disc(At(degrees, orbit), 2f, new Color(1f, 1f, 1f, 0.22f));
            }
            // The planet is a blue disc with two smaller green patches set off its centre.
            Disc(centre, orbit * 0.42f, new Color(0.34f, 0.60f, 0.90f));
            Disc(new Vector2(centre.x - orbit * 0.12f,
                centre.y - orbit * 0.10f), orbit * 0.14f, new Color(0.44f, 0.78f, 0.50f));
            Disc(new Vector2(centre.x + orbit * 0.14f,
                centre.y + orbit * 0.12f), orbit * 0.10f, new Color(0.44f, 0.78f, 0.50f));

            // Each station's glow is a run of dots every 2 degrees from -half to +half around its
            // angle, so a half of 10 gives 11 dots.
            var half = OrbitGame.HalfStation(game.Level);
            // The station dot size follows the ring but stays between 8 and 18; a radius of 220
            // gives 15.4, and the letter size gives round(28.6) = 29.
            var bright = Mathf.Clamp(radius * 0.07f, 8f, 18f);
            var style = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = Mathf.Clamp(Mathf.RoundToInt(radius * 0.13f), 18, 40),
                fontStyle = FontStyle.Bold,
            };
            style.normal.textColor = CellInk;
            // The station count is fixed at three, and CaveGem, CaveLetter and Stations are all
            // indexed 0 to 2.
            for (int station = 0; station < 3; station++)
            {
                var colour = CaveGem[station];
                for (double degrees = -half; degrees <= half; degrees += 2)
                {
                    Disc(At(game.Stations[station] + degrees, radius), bright, colour);   // its own glow
                }
                var anchor = At(game.Stations[station], radius);
                // The verdict halo goes behind the station disc, so it shows as a ring 2.5 times
                // the dot size around the 1.9 times disc. On a right answer the good station gets
                // Done; on a wrong one the picked station gets Wrong and the good one Sun.
                if (right && station == game.Good)
                {
                    Disc(anchor, bright * 2.5f, Done);
                }
                else if (wrong && station == game.Mistake)
                {
                    Disc(anchor, bright * 2.5f, Wrong);
                }
                else if (wrong && station == game.Good)
                {
                    Disc(anchor, bright * 2.5f, Sun);
                }

                Disc(anchor, bright * 1.9f, colour);
                UiText.Label(new Rect(anchor.x - 30f, anchor.y - 30f,
                    60f, 60f), CaveLetter[station], style);
            }

            // Flight and ride, placed by the game's own clock.
            var cell = orbit + (radius - bright * 1.5f - orbit) * (float)game.Out;
            // Out moves the ride from the lane at 0 to 1.5 dot sizes short of the station ring at
            // 1. With a radius of 220, a lane of 110, a dot size of 15.4 and Out at 0.5, that is
            // 110 + (220 - 23.1 - 110) * 0.5 = 153.45.
            var ride = At(game.Angle, cell);
            // For the first 0.6 of SinceMiss after a miss, and only while listening, the ride is
            // drawn in the Wrong colour.
            var shimmer = game.SinceMiss < 0.6 && listening;

            // While circling, three fading dots trail along the lane behind the ride, opposite to
            // Way; with a Way of 1 they sit 7, 14 and 21 degrees back, with sizes 4, 3 and 2.
            if (listening && game.Moving && !game.Flying)
            {
                for (int trail = 1; trail <= 3; trail++)   // the way it last spun
                {
                    Disc(At(game.Angle - game.Way * trail * 7d, orbit),
                        5f - trail, new Color(1f, 1f, 1f,
                            0.5f - trail * 0.12f));
                }
            }
            // Five spoke dots at sixths of the gap between lane and ring show the line a launch
            // would take along the current angle.
            if (listening && !game.Flying)
            {
                for (int trail = 1; trail <= 5; trail++)
                {
                    Disc(At(game.Angle, orbit + (radius - orbit) * trail / 6f),
                        2.5f, new Color(1f, 1f, 1f, 0.3f));
                }
            }

            // The ride is two discs, an outer one sized to the ring and clamped to 8 to 16 and a
            // core clamped to 4 to 9; both turn red while shimmering.
            Disc(ride, Mathf.Clamp(radius * 0.055f, 8f, 16f), shimmer
                ? Wrong
                : right ? Done : Color.white);
            Disc(ride, Mathf.Clamp(radius * 0.03f, 4f, 9f), shimmer
                ? Wrong
                : Sun);
        }

        /// <summary>
        /// Draws the prompt on a wood sign and one card per answer, capped at the number of gem
        /// colours, then returns the y just below the last card row for the caller to continue
        /// from.
        /// </summary>
        float DrawAskAndLettersArt(Rect body, CatchRound round, string[] labels,
            int good, int mistake, bool right, bool wrong)
        {
            // The base style is built on first use and cached in _catchAsk; the prompt uses a copy
            // of it with its size overridden to 28.
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle)
                {
                    fontSize = 38,
                    wordWrap = true,
                    alignment = TextAnchor.MiddleCenter,
                };
            }
            var top = body.y + 70f;
            var prompt = Resolve(round.PromptKey, round.PromptArgs) ?? string.Empty;
            var width = Mathf.Min(1100f, body.width - 60f);
            var promptStyle = new GUIStyle(_catchAsk)
            {
                fontSize = 28,
            };
            // The plank height is the measured prompt height plus CardPad, held between 70 and 110
            // in landscape and between 110 and 200 when upright.
            var heightAsk = Mathf.Max(_upright ? 110f : 70f,
                Mathf.Min(promptStyle.CalcHeight(new GUIContent(prompt), width - 60f) + CardPad,
                    _upright ? 200f : 110f));
            var plank = new Rect(body.center.x - width / 2f, top, width, heightAsk);
            WoodSign(plank, prompt, PaddlesTapColumns);    // the ask on a plank
            top = plank.yMax + 10f;

            int count = Mathf.Min(labels.Length, CaveGem.Length);
            int per = _upright ? 1 : count;   // upright: one card per row
            float tall = _upright ? 58f : 56f;
            // Landscape puts all cards in one row with 10-pixel gaps: a body 1000 wide with three
            // labels gives (1000 - 40 - 20) / 3 = 313.3 per card. Max(1, per) keeps the divisor
            // positive.
            var width2 = (body.width - 40f - (per - 1) * 10f) / Mathf.Max(1, per);
            var word = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleLeft,
                fontSize = 26,
                fontStyle = FontStyle.Bold,
                wordWrap = true,
            };
            word.normal.textColor = SignInk;

            for (int station = 0; station < count; station++)
            {
                // Each card's column is station % per and its row is station / per, so landscape
                // cards all sit in row 0, and upright cards stack in column 0 at a 66-pixel pitch.
                var card = new Rect(body.x + 20f + station % per * (width2 + 10f),
                    top + station / per * (tall + 8f),
                    width2, tall);
                // The tint follows the same order as the stations: Done for the good pick when
                // right, Wrong for the mistaken pick, Sun for the good one when wrong, and plain
                // wood otherwise.
                var tint = right && station == good ? Done
                    : wrong && station == mistake ? Wrong
                    : wrong && station == good ? Sun
                    : SignWood;
                Panel(new Rect(card.x - 4f, card.y - 4f,
                    card.width + 8f, card.height + 8f), tint, true); // the edge carries the verdict
                Panel(card, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.97f),
                    false);
                // The gem is a square inset by 6 pixels, so a 56-tall card gets a 44-pixel gem.
                var gem = new Rect(card.x + 6f, card.y + 6f,
                    card.height - 12f, card.height - 12f);
                Dot(new Rect(gem.x - 2f, gem.y - 2f,
                    gem.width + 4f, gem.height + 4f), Color.white);  // a light collar
                Dot(gem, CaveGem[station]);
                OutlinedLabel(gem, CaveLetter[station], 26,
                    Color.white);
                var words = labels[station] ?? string.Empty;
                var area = new Rect(gem.xMax + 8f, card.y + 4f,
                    card.width - gem.width - CardDot, card.height - 8f);
                UiText.Label(area, words, FitStyle(word, words, area));
            }
            // The returned y counts the rows with a ceiling: three upright cards give 3 * 66 + 2 =
            // 200 below the cards' top.
            return top + Mathf.CeilToInt(count / (float)per) * (tall + 8f) + 2f;
        }

        // ---- orbit's art pass: planet, stations, rocket ----
        void DrawOrbit(Rect body, OrbitGame game, ActivityController activity)
        {
            // Because || short-circuits, MiniBackdrop is reached only once both sprites exist, and
            // its result decides the fallback as well.
            if (MiniArt.Get(OrbitArt, "planet") == null
                || MiniArt.Get(OrbitArt, "rocket") == null
                || !MiniBackdrop(body, OrbitArt, "background"))
            {
                DrawOrbitPlain(body, game, activity);     // missing art: the plain scene
                return;
            }
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps,
                game.CorrectSteps, game.PassCorrect);

            var round = game.Round;
            if (round == null || game.Current == OrbitGame.Step.Waiting
                || game.Current == OrbitGame.Step.Done)
            {
                return;
            }

            var now = Time.unscaledTime;
            // _orbitStep holds the step seen on the previous call, so each change plays its sound
            // once and stamps _orbitStepAt. That time drives the rim pulse, the rocket wobble, the
            // star burst and the Once-guarded bursts.
            if (game.Current != _orbitStep)           // the card change, once
            {
                if (game.Current == OrbitGame.Step.Right)
                {
                    ArtSound.Play("fx.thunk", 0.7f, 1f, 0.06f);
                    ArtSound.Play("fx.collect", 1f, 1f, 0.06f);
                }
                else if (game.Current == OrbitGame.Step.Wrong)
                {
                    ArtSound.Play("fx.thud", 1f, 1f, 0.06f);
                }
                _orbitStep = game.Current;
                _orbitStepAt = now;
            }

            bool listening = game.Current == OrbitGame.Step.Playing;
            bool wrong     = game.Current == OrbitGame.Step.Wrong;
            bool right     = game.Current == OrbitGame.Step.Right;
            float top = DrawAskAndLettersArt(body, round, game.Labels,
                game.Good, game.Mistake, right, wrong);
            var action = listening && !game.Moving
                ? _text.Get(TouchControls.Live ? "orbit.go.touch" : "orbit.go")
                : (game.Misses > 0 && listening)
                    ? _text.Format("orbit.misses", game.Misses.ToString(),
                        3.ToString())
                    : _text.Get(TouchControls.Live ? "orbit.turn.touch" : "orbit.turn");
            OutlinedLabel(new Rect(body.x + 30f, top,
                body.width - 60f, PictureNameHeight), action, 24, Color.white);
            // The hint takes a fixed 40 pixels here rather than its rect's height.
            top += 40f;

            var sky = new Rect(body.x + 20f, top,
                body.width - 40f,
                Mathf.Max(260f, body.yMax - top - 6f));
            // On a verdict four 5-pixel bars edge the sky: solid Done when right, and when wrong a
            // Wrong colour whose alpha swings between 0.2 and 1.0, timed from the step change.
            if (right || wrong)
            {
                var rim = right ? Done : new Color(Wrong.r, Wrong.g, Wrong.b, 0.6f + 0.4f * Mathf.Sin((now - _orbitStepAt) * 10f));
                Bar(new Rect(sky.x, sky.y, sky.width, 5f), rim);
                Bar(new Rect(sky.x, sky.yMax - 5f, sky.width, 5f), rim);
                Bar(new Rect(sky.x, sky.y, 5f, sky.height), rim);
                Bar(new Rect(sky.xMax - 5f, sky.y, 5f, sky.height), rim);
            }
            if (listening)
            {
                Tap(sky, new TapAction { Option = 1 });   // the bare sky still rides
            }

            var centre = sky.center;
            // The art pass uses 0.42 of the smaller side where the plain pass uses 0.44.
            var radius = Mathf.Min(sky.width, sky.height) * 0.42f;   // the stations' ring
            var orbit = radius * 0.5f;                               // the lane the rocket circles on
            Vector2 At(double degrees, float at) => new Vector2(
                centre.x + Mathf.Cos((float)degrees * Mathf.Deg2Rad) * at,
                centre.y + Mathf.Sin((float)degrees * Mathf.Deg2Rad) * at);
            void Disc(Vector2 of, float size, Color colour) => Dot(
                new Rect(of.x - size, of.y - size, size * 2f, size * 2f), colour);

            for (int degrees = 0; degrees < 360; degrees += 6)   // orbit ring
            {
                Disc(At(degrees, orbit), 2f, new Color(1f, 1f, 1f, 0.3f));
            }
            var planet = MiniArt.Get(OrbitArt, "planet");
            // The planet is 1.25 lanes wide, keeps the sprite's aspect ratio, and bobs up and down
            // by 3 pixels.
            var planetWidth = orbit * 1.25f;
            var planetHeight = planetWidth *
                planet.height / planet.width;
            ArtSprite(new Rect(centre.x - planetWidth / 2f, centre.y - planetHeight / 2f +
                Mathf.Sin(now * 1.5f) * 3f, planetWidth, planetHeight),
                planet, Color.white);

            var half = OrbitGame.HalfStation(game.Level);
            var bright = Mathf.Clamp(radius * 0.06f, 7f, 16f);
            var station = MiniArt.Get(OrbitArt, "station");
            for (int mark = 0; mark < 3; mark++)                 // stations by gemstone colour
            {
                var colour = CaveGem[mark];
                for (double degrees = -half; degrees <= half; degrees += 2)
                {
                    Disc(At(game.Stations[mark] + degrees, radius), bright,
                        new Color(colour.r, colour.g, colour.b, 0.55f));
                }
                var anchor = At(game.Stations[mark], radius);
                // Each station sprite is 60 to 150 wide with a 175:256 height, so a radius of 200
                // gives 64 by 43.75.
                var area = Mathf.Clamp(radius * 0.32f, 60f, 150f);
                var areaHeight = area * 175f / 256f;
                var she = new Rect(anchor.x - area / 2f,
                    anchor.y - areaHeight / 2f, area, areaHeight);
                if (right && mark == game.Good)
                {
                    Disc(anchor, area * 0.6f, new Color(Done.r, Done.g, Done.b, 0.6f));
                }
                else if (wrong && mark == game.Mistake)
                {
                    Disc(anchor, area * 0.6f, new Color(Wrong.r, Wrong.g, Wrong.b, 0.6f));
                }
                else if (wrong && mark == game.Good)
                {
                    Disc(anchor, area * 0.6f, new Color(Sun.r, Sun.g, Sun.b, 0.4f + 0.3f * Mathf.Sin(now * 8f)));
                }
                // The sway angle swings between -5 and 5, with mark offsetting the phase so the
                // three stations don't move together.
                ArtSpriteTurned(she, station,
                    anchor, Mathf.Sin(now * 0.8f + mark) * 5f, Color.white);
                // The letter tag's centre sits 0.6 of its radius below the sprite's bottom edge,
                // so its upper part overlaps the sprite.
                var tagRadius = Mathf.Clamp(area * 0.18f, _upright ? CardDot : 13f, _upright ? 32f : 26f);
                var tag = new Vector2(anchor.x, anchor.y + areaHeight * 0.5f + tagRadius * 0.6f);
                Disc(tag, tagRadius + 3f, Color.white);  // the tag
                Disc(tag, tagRadius, CaveGem[mark]);
                OutlinedLabel(new Rect(tag.x - tagRadius, tag.y - tagRadius,
                    tagRadius * 2f, tagRadius * 2f), CaveLetter[mark],
                    Mathf.Clamp(Mathf.RoundToInt(tagRadius * 1.2f), 14, 34), Color.white);
            }

            var cell = orbit + (radius - bright * 1.5f - orbit) * (float)game.Out;
            var ride = At(game.Angle, cell);

            if (listening && !game.Flying)   // the dashed way out
            {
                for (int spoke = 1; spoke <= 5; spoke++)
                {
                    Disc(At(game.Angle, orbit + (radius - orbit) * spoke / 6f),
                        2.5f, new Color(1f,
                            1f, 1f, 0.35f));
                }
            }

            var shimmer = game.SinceMiss < 0.6 && listening;
            // While flying, or still gliding back with Out above 0.01, the nose points outward
            // along Angle; while circling it points 90 degrees ahead in the turning direction,
            // taking Way >= 0 as positive.
            var holds = game.Flying || game.Out > 0.01;          // in flight or gliding back
            var ahead = holds ? (float)game.Angle                // flying: the nose points outwards
                // circling: the nose points the way it turns.
                : (float)game.Angle + 90f * (game.Way >= 0 ? 1f : -1f);
            // OnGUI runs several event passes for each frame, so the edge tracking and particle
            // timing happen only on Repaint; otherwise sounds and puffs would repeat on the other
            // passes.
            if (Event.current.type == EventType.Repaint)
            {
                // Launch is caught on the rising edge of Flying, and its time feeds the squash
                // decay below.
                if (game.Flying && !_orbitFlying)            // the ride begins: launch sound, time at launch
                {
                    _orbitLaunchAt = now;
                    ArtSound.Play("fx.whoosh", 1f, 1f, 0.06f);
                    ArtSound.Play("fx.rise", 0.4f, 1f, 0.06f);
                }
                _orbitFlying = game.Flying;
                int way = game.Way >= 0 ? 1 : -1;
                // The swish plays only when the direction flips while circling; the _orbitWay != 0
                // test skips the very first pass, when no direction has been seen yet.
                if (way != _orbitWay && listening && !game.Flying && _orbitWay != 0)
                {
                    ArtSound.Play("fx.swish", 0.5f, 1f, 0.06f);      // the spin turned round
                }
                _orbitWay = way;
                if (game.Misses > _orbitMisses && listening)  // a new miss
                {
                    ArtSound.Play("fx.boing", 0.7f, 0.8f, 0.06f);
                    Burst(GreyboxHud.Bits.Sparkles, ride, 6, 14f, new Color(1f, 0.5f, 0.4f), 0.8f);
                }
                _orbitMisses = game.Misses;
                // While moving or flying, during listening or right, puffs come every 0.03 when
                // heading outward and every 0.12 when circling.
                var stride = holds ? 0.03f : 0.12f;
                if ((listening || right) && now - _orbitPuffAt > stride)
                {
                    if (game.Moving || game.Flying)
                    {
                        _orbitPuffAt = now;
                        // aft is the unit vector opposite the nose, so the puffs start half a
                        // rocket width behind the ride's centre.
                        var aft = new Vector2(-Mathf.Cos(ahead * Mathf.Deg2Rad),
                            -Mathf.Sin(ahead * Mathf.Deg2Rad));
                        var tail = ride + aft * Mathf.Clamp(
                            radius * 0.22f, 44f, 100f) * 0.5f;
                        Burst(GreyboxHud.Bits.Sparkles, tail, 1, 10f,
                            new Color(1f, 0.7f, 0.25f), 0.3f);
                        if (holds)
                        {
                            Burst(GreyboxHud.Bits.Smoke, tail, 1, 14f,
                                new Color(0.85f, 0.85f, 0.95f, 0.5f), 0.3f);
                        }
                    }
                }
            }

            // the rocket: shake on a miss, squash in flight, wobble on a right answer.
            var rocket = MiniArt.Get(OrbitArt, "rocket");
            // The rocket is 44 to 100 wide with a 122:192 height, and while shimmering it shakes
            // sideways by up to 4 pixels.
            var pop = Mathf.Clamp(radius * 0.22f, 44f, 100f);
            var card = pop * 122f / 192f;   // the bitmap's own height
            var shake = shimmer ? Mathf.Sin(now * 40f) * 4f : 0f;
            // In flight the squash starts at 0.25 at launch and decays toward 0.05, reaching about
            // 0.095 after half a second; otherwise it breathes by up to 0.03, and a right answer
            // replaces it with a wobble. Width scales by 1 + squash and height by its reciprocal,
            // so the area stays the same.
            var squash = game.Flying
                ? 0.2f * Mathf.Exp(-(now - _orbitLaunchAt) * 3f) + 0.05f
                : Mathf.Sin(now * 10f) * 0.03f;
            if (right)
            {
                squash = -0.2f * Wobble(now - _orbitStepAt, 6f, 6f);
            }

            ArtSquash(new Rect(ride.x - pop / 2f + shake, ride.y - card / 2f,
                    pop, card), rocket, new Vector2(ride.x + shake, ride.y),
                1f + squash, 1f / (1f + squash), ahead,
                shimmer ? new Color(1f, 0.55f, 0.5f) : Color.white);
            if (right)
            {
                // The star burst is redrawn on each pass from the time since the step began, while
                // the confetti and the wrong-answer smoke go through Once with the step's start
                // time.
                StarBurst(ride, pop, now - _orbitStepAt, 1f, Sun);
                if (Once("orbit.right", _orbitStepAt))
                {
                    Burst(GreyboxHud.Bits.Confetti, ride, 28, 12f, new Color(0.5f, 0.85f, 1f), 1.3f);
                }
            }
            if (game.Current == OrbitGame.Step.Wrong && Once("orbit.wrong", _orbitStepAt))
            {
                Burst(GreyboxHud.Bits.Smoke, ride, 8,
                    CardDot, new Color(0.5f, 0.5f, 0.55f, 0.7f), 0.8f);
            }
            DrawBits();
        }
    }
}
