/*
 * Draws the full-screen map card and the maze mini-game board with Unity's immediate-mode GUI.
 * DrawFullMap sets up the card and footer through FooterFor, then draws the sheet texture and its
 * finer tiles through DrawMapDetail. On top it draws places, people, lit beacons, other players,
 * the player's own arrow, the waypoint, the cursor caption and the compass, in that order, so
 * later marks cover earlier ones. The place pass fills _placeDots, which ClearOfPlaces then reads
 * to move NPC marks aside, and PlaceUnder names the place under the cursor. Text styles are built
 * lazily and cached in fields. DrawMazePlain lays out a prompt, an optional timer bar and one
 * column of rooms per crossing, joined by corridors that MazeCorridor draws under a rotated GUI
 * matrix.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using DralaRia.MiniGames.Maze;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Returns the text's touch line when touch controls are live and the table has one.
        /// Otherwise it splits the table line on its separator and passes each part to
        /// ControlsLine.Split with the two flags. It keeps the parts for which Split returns true,
        /// writing them as "head: text" when a head comes back, and rejoins them with the same
        /// separator.
        /// </summary>
        private string FooterFor(string key)
        {
            // A touch screen gets its own line where the table has one
            if (TouchControls.Live && _text.Has(key + ".touch"))
                return _text.Get(key + ".touch");

            // touch holds when the screen is not split, no input is attached, or the input uses
            // keyboard and mouse. any holds in those first two cases, when the input is not
            // keyboard and mouse, or when a pad is attached.
            bool touch = !_split || _input == null || _input.UsesKeyboardMouse;
            bool any = !_split || _input == null || !_input.UsesKeyboardMouse || _input.Pad != null;
            var lines = new List<string>();
            // RemoveEmptyEntries drops blank pieces, so "A  ·    ·  B" yields just "A" and "B".
            foreach (var line in _text.Get(key).Split(new[] { "  ·  " }, System.StringSplitOptions.RemoveEmptyEntries))
                if (ControlsLine.Split(line, touch, any, out var head, out var text))
                    lines.Add(head != null ? head + ": " + text : text);
            // If every part is filtered out, the footer is an empty string.
            return string.Join("  ·  ", lines);
        }

        /// <summary>
        /// Requests detail tiles for the visible world area, then overdraws every loaded tile from
        /// level 1 up to the chosen level, so finer levels cover coarser ones. Tiles that are not
        /// ready yet leave the sheet texture showing through.
        /// </summary>
        private void DrawMapDetail(Rect rect, MapSheet sheet, Vector2 centre, float viewWidth, float viewHeight, float metresPerUnit)
        {
            var maps = Maps;
            if (maps == null) return;

            // The zoom as it is actually drawn, in metres per real pixel
            float dpi = Mathf.Max(0.01f, GUI.matrix.m00);
            int level = MapMath.DetailLevel(metresPerUnit / dpi, sheet.Span / sheet.Size);

            // The part of the world the view covers...
            float left = Mathf.Max(sheet.MinX, centre.x - viewWidth / 2f);
            float right = Mathf.Min(sheet.MinX + sheet.Span, centre.x + viewWidth / 2f);
            float bottom = Mathf.Max(sheet.MinZ, centre.y - viewHeight / 2f);
            float top = Mathf.Min(sheet.MinZ + sheet.Span, centre.y + viewHeight / 2f);
            // The request is made before the early return, so it still runs when no detail level
            // is needed or the view lies off the sheet.
            maps.WantTiles(level, left, bottom, right, top, centre.x, centre.y);
            // Level 0 means the sheet texture alone is fine enough. An empty clipped range means
            // nothing of the sheet is in view.
            if (level < 1 || left >= right || bottom >= top) return;

            // ...laid over it at its own resolution, tile by tile
            float originX = centre.x - viewWidth / 2f, originZ = centre.y + viewHeight / 2f;  // top left
            // The group makes tile positions relative to the rect and clips tiles that overhang
            // it.
            GUI.BeginGroup(rect);
            for (int l = 1; l <= level; l++)
            {
                float span = MapMath.TileSpan(l);
                var (i0, i1) = MapMath.TileRange(left, right, span);
                var (k0, k1) = MapMath.TileRange(bottom, top, span);
                // This is the tile's side in GUI units. A 64 m tile at 2 metres per unit is 32
                // units wide.
                float cell = span / metresPerUnit;
                for (int i = i0; i <= i1; i++)
                    for (int k = k0; k <= k1; k++)
                    {
                        var tile = maps.Tile(l, i, k);          // nothing if that part is still being made
                        if (tile == null) continue;
                        // World Z grows upward while screen y grows downward, so a tile's top edge
                        // is at (k + 1) * span. For example, with originZ 100, span 10 and k 8,
                        // the top is at 90, which is 10 m down, or 5 units at 2 metres per unit.
                        float px = (i * span - originX) / metresPerUnit;
                        float pz = (originZ - (k + 1) * span) / metresPerUnit;
                        GUI.DrawTexture(new Rect(px, pz, cell, cell), tile, ScaleMode.StretchToFill, false);
                    }
            }
            GUI.EndGroup();
        }

        /// <summary>
        /// Draws the whole map card. It returns early with a "none" message when the map has no
        /// sheet texture, after setting the map's aspect. Each later block draws over the earlier
        /// ones, and input handling runs after the markers, in the same call.
        /// </summary>
        private void DrawFullMap(float width, float height)
        {
            EnsureMapStyles();
            var map = _player.Map;
            var card = new Rect(CardPad, CardPad, width - 48f, height - 48f);
            Panel(card, Ink, shadow: true);

            UiText.Label(new Rect(card.x + 32f, card.y + 14f, card.width - 64f, 54f),
                _text.Get("hud.map.title"), _title);

            string controls = FooterFor("hud.map.controls");
            // The cached style is keyed on the footer style's object identity, so replacing
            // _footer with a new style rebuilds the wrapped, centred copy.
            if (_mapHintsFrom != _footer)                   // rebuilt whenever the footer style changes
            {
                _mapHintsFrom = _footer;
                _mapHints = new GUIStyle(_footer) { wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }
            var hintStyle = _mapHints;
            float hintWidth = card.width - 64f;
            // The hint band is at least 56 units high, or the wrapped text's height plus CardPad,
            // whichever is larger.
            float hintHeight = Mathf.Max(56f, hintStyle.CalcHeight(new GUIContent(controls), hintWidth) + CardPad);

            bool touchControls = TouchControls.Live;
            // On touch screens the hints sit above the map, pushing it down. Otherwise they sit
            // below it. Either way the map loses hintHeight from its height.
            var mapRect = new Rect(card.x + 20f, card.y + 74f + (touchControls ? hintHeight : 0f),
                card.width - 40f, card.height - 74f - hintHeight);
            var sheet = map.Sheet;
            // On touch screens with no sheet to show, the hint line is left out.
            bool tourBanner = (sheet == null || sheet.Texture == null) && touchControls;
            if (!tourBanner)
                UiText.Label(new Rect(card.x + 32f, touchControls ? card.y + 70f : mapRect.yMax + 4f,
                    hintWidth, hintHeight - 12f), controls, hintStyle);
            // The height is clamped to at least 1 so the aspect stays finite for a collapsed rect.
            map.Aspect = mapRect.width / Mathf.Max(1f, mapRect.height);
            if (sheet == null || sheet.Texture == null)
            {
                Panel(mapRect, new Color(0, 0, 0, 0.25f), shadow: false);
                UiText.Label(mapRect, _text.Get("hud.map.none"), _mapNone);
                return;
            }

            // map.Span is the world extent in metres shown over the rect's height. With a span of
            // 600 and a 400×300 rect, mpu is 2 and worldWidth is 800.
            float mpu = map.Span / mapRect.height;
            float worldWidth = mapRect.width * mpu;
            var centre = map.Centre;
            // A world spot (X, Z) to its point on the map; screen y runs down while world Z runs
            // up, as for the mouse below. Only points on the map rect are drawn.
            Vector2 toScreen(Vector3 world) => new Vector2(mapRect.center.x + (world.x - centre.x) / mpu,
                                                           mapRect.center.y - (world.z - centre.y) / mpu);
            bool KeepOn(Vector2 spot) => mapRect.Contains(spot);
            // These are the view's normalized coordinates on the sheet, and they may run past 0..1
            // near the edges. With MinX 0, Span 1000, centre.x 500 and worldWidth 800, x is 0.1
            // and the width is 0.8.
            var uv = new Rect((centre.x - worldWidth / 2f - sheet.MinX) / sheet.Span,
                              (centre.y - map.Span / 2f - sheet.MinZ) / sheet.Span,
                              worldWidth / sheet.Span, map.Span / sheet.Span);

            // Textures are drawn only in Repaint events. Layout and input events run this method
            // too and must not draw them.
            if (Event.current.type == EventType.Repaint)
            {
                GUI.DrawTextureWithTexCoords(mapRect, sheet.Texture, uv);
                DrawMapDetail(mapRect, sheet, centre, worldWidth, map.Span, mpu);
            }
            var maps = Maps;
            if (maps != null)
            {
                // What this player has been told
                var discovered = _interactor.Context.DiscoveredLocations;
                // Names are written under the pins only while the view is zoomed out this far
                bool wide = map.Span <= 900f;
                // The list is rebuilt on every call and read by ClearOfPlaces for the NPC pass
                // below, so places must be drawn before people.
                _placeDots.Clear();
                foreach (var p in maps.Places)
                {
                    if (!sheet.Contains(p.Position)) continue;
                    Vector2 spot = toScreen(p.Position);
                    if (!KeepOn(spot)) continue;
                    bool told = discovered != null && discovered.Contains(p.Id);
                    // A told place records the pin's head, 14 units up, rather than the spot
                    // itself. PlaceUnder tests the same offset.
                    _placeDots.Add(told ? spot + new Vector2(0f, -14f) : spot);
                    if (!told)
                    {
                        // A place not yet named: a "?" badge on a white rim
                        var round = new Rect(spot.x - 15f, spot.y - 15f, 30f, 30f);
                        Dot(new Rect(round.x - 2, round.y - 2, round.width + 4, round.height + 4),
                            new Color(1, 1, 1, RightPopTime));
                        Dot(round, Ink);
                        GUI.Label(round, "?", _mapQuestion);
                    }
                    else        // told about: a pin, resting one point on the spot
                    {
                        DrawIcon(new Rect(spot.x - 16f, spot.y - 30f, 32f, 32f), HudIcons.Get("pin"));
                        if (wide)
                        {
                            string pinName = _text.Get(p.NameKey);
                            var size = _mapLabel.CalcSize(new GUIContent(pinName));
                            var label = new Rect(spot.x - size.x / 2f, spot.y + 2f, size.x, size.y);
                            // A name is drawn only if both of its bottom corners fall inside the
                            // map. Names near the edges are dropped rather than clipped.
                            if (mapRect.Contains(new Vector2(label.xMin, label.yMax)) && mapRect.Contains(new Vector2(label.xMax, label.yMax)))
                            {
                                // The shadow goes first, offset 2 units down and right, so the
                                // white label lands on top of it.
                                GUI.Label(new Rect(label.x + 2, label.y + 2, label.width, label.height), pinName, _mapLabelShadow);
                                GUI.Label(label, pinName, _mapLabel);
                            }
                        }
                    }
                }

                // People, not the places they are in: where an NPC is standing now
                foreach (var npc in maps.People)
                {
                    if (npc == null || !npc.isActiveAndEnabled || !sheet.Contains(npc.transform.position)) continue;
                    // MarkOf yields a nullable mark. An NPC with no mark is not drawn.
                    var mark = MarkOf(npc.Marker);
                    if (mark != null)
                    {
                        // The mark is moved clear of place dots before the on-map check, so a
                        // moved mark can still be dropped at the edge.
                        Vector2 at = ClearOfPlaces(toScreen(npc.transform.position));
                        if (KeepOn(at)) DrawMark(mark.Value, at, PictureNameHeight, 0);
                    }
                }

                // Beacons show on the map only once they are lit
                foreach (var beacon in maps.Beacons)
                {
                    if (beacon == null || !beacon.IsLit || !sheet.Contains(beacon.transform.position)) continue;
                    Vector2 el = toScreen(beacon.transform.position);
                    // The icon is 48 units wide, centred on the beacon and raised by SlotHeight
                    // above it.
                    if (KeepOn(el)) DrawIcon(new Rect(el.x - 24f, el.y - SlotHeight, 48f, 48f), HudIcons.Get("pin"));
                }
            }

            // The other players: their avatar where they are, clamped to the edge with a chevron toward
            // them when they are out of view
            foreach (var other in _interactor.Context.Players.All)
            {
                // The maps check sits inside the loop, so without Maps no other players are drawn.
                if (other == null || other == _player || maps == null) continue;
                // WhereOnSheet gives a spot on this sheet and an outside flag. Players for which
                // it returns false are skipped. Outside players are drawn without a heading.
                if (!maps.WhereOnSheet(other.Index, other.transform.position, sheet, out var spot, out var outside)) continue;
                Vector2 at = toScreen(spot);
                if (KeepOn(at)) DrawOtherPlayer(at, 58f, other.Index, outside,
                        !outside ? (float?)other.transform.eulerAngles.y : null);
                else
                {
                    // The avatar is clamped into a rect inset from the map's edges, and the
                    // chevron sits 40 units further along the line toward the player's true spot.
                    var inner = new Rect(mapRect.x + PictureNameHeight, mapRect.y + PictureNameHeight,
                        mapRect.width - 68f, mapRect.height - 68f);
                    var edge = new Vector2(Mathf.Clamp(at.x, inner.xMin, inner.xMax),
                                           Mathf.Clamp(at.y, inner.yMin, inner.yMax));
                    var aim = at - edge;
                    DrawOtherPlayer(edge, SlotHeight, other.Index, outside, null);
                    // Atan2(x, -y) measures clockwise from screen up. An aim of (1, 0) gives 90°,
                    // and (0, -1), straight up, gives 0°. This matches yaw, where 0 faces world
                    // +Z, which is up on the map.
                    DrawArrow(edge + aim.normalized * 40f, 30f,
                        Mathf.Atan2(aim.x, -aim.y) * Mathf.Rad2Deg,
                        PlayerColors[other.Index % PlayerColors.Length]);
                }
            }

            // Drawn last, so the player's arrow is never tucked under the others
            if (_player != null && sheet.Contains(_player.transform.position))
            {
                // The world position goes through the same mapping as every other marker, and the
                // arrow turns with the player's yaw.
                Vector2 me = toScreen(_player.transform.position);
                if (KeepOn(me))
                    DrawArrow(me, SlotHeight, _player.transform.eulerAngles.y,
                        PlayerColors[_player.Index % PlayerColors.Length]);
            }

            var event_ = Event.current;

            // On screen now
            if (event_.type == EventType.Repaint)
            {
                // The map rect is mapped through the GUI matrix into real screen pixels and stored
                // once per frame, during Repaint, as is the tap target.
                var l = GUI.matrix.MultiplyPoint3x4(new Vector3(mapRect.xMin, mapRect.yMin));
                var r = GUI.matrix.MultiplyPoint3x4(new Vector3(mapRect.xMax, mapRect.yMax));
                map.ScreenRect = Rect.MinMaxRect(l.x, l.y, r.x, r.y);
                TapTargets.Add(mapRect, new TapAction { MapPoint = true });
            }

            // The mouse points while it is over the sheet
            if (_input != null && _input.UsesKeyboardMouse && !_input.CursorLocked && !TouchControls.Live && mapRect.Contains(event_.mousePosition))
            {
                // This is the inverse of toScreen: screen offsets times mpu, with the y offset
                // negated for world Z.
                var world = new Vector2(centre.x + (event_.mousePosition.x - mapRect.center.x) * mpu,
                                        centre.y - (event_.mousePosition.y - mapRect.center.y) * mpu);
                // Repaint serves as the once-a-frame check, so the map is pointed only when the
                // mouse has actually moved since the last frame.
                if (event_.type == EventType.Repaint && event_.mousePosition != _mapMouse)
                {
                    _mapMouse = event_.mousePosition;   // only when it moves: standing still lets the keys have it back
                    map.PointAt(world);
                }
                else if (event_.type == EventType.MouseDown && event_.button == 0)
                {
                    // A click points there and sets or clears the waypoint
                    map.PointAt(world);
                    map.ToggleWaypoint();
                    // Using the event stops other controls from also handling this click.
                    event_.Use();
                }
            }

            var wp = map.Waypoint;
            if (wp.HasValue)
            {
                // The waypoint's x and y hold world X and Z. The height passed here is ignored by
                // toScreen.
                Vector2 s = toScreen(new Vector3(wp.Value.x, 0f, wp.Value.y));
                if (KeepOn(s))
                {
                    DrawWaypoint(s, PictureNameHeight, PlayerColors[_player.Index % PlayerColors.Length]);
                    var here = _player.transform.position;
                    // The distance is measured on the ground plane only, from the X and Z
                    // differences.
                    DrawDistance(new Vector2(s.x, s.y + PictureNameHeight),
                        MapMath.RoundedDistance(MapMath.Distance(wp.Value.x - here.x, wp.Value.y - here.z)));
                }
            }

            // The cursor: a white cross over a dark halo, its centre in the player's colour
            Vector2 c = toScreen(new Vector3(map.Cursor.x, 0f, map.Cursor.y));
            var playerColor = PlayerColors[_player.Index % PlayerColors.Length];
            var ring = new Color(0f, 0f, 0.05f, 0.7f);
            // The dark bars are drawn first and slightly larger, so they frame the white cross.
            // The 6×6 centre in the player's colour is drawn last.
            Bar(new Rect(c.x - 24f, c.y - 4f, 48f, 8f), ring);
            Bar(new Rect(c.x - 4f, c.y - 24f, 8f, 48f), ring);
            Bar(new Rect(c.x - 22f, c.y - 2f, 44f, 4f), Color.white);
            Bar(new Rect(c.x - 2f, c.y - 22f, 4f, 44f), Color.white);
            Bar(new Rect(c.x - 3f, c.y - 3f, 6f, 6f), playerColor);

            // The cursor counts as on the waypoint within the larger of 4 m and 4% of the span. At
            // a span of 600 that is 24 m, and the caption then offers to unmark.
            bool removes = wp.HasValue && Vector2.Distance(wp.Value, map.Cursor) <= Mathf.Max(4f, map.Span * 0.04f);
            var variant = _text.Get(removes ? "hud.map.cross.unmark" : "hud.map.cross.mark");
            // The place under the cursor leads the caption: always a "?", a name only when zoomed in
            var naviLearned = PlaceUnder(c, map.Cursor, toScreen);
            // "?" always leads the caption, while a known name leads it only when Span exceeds
            // 900.
            if (naviLearned != null && (naviLearned == "?" || map.Span > 900f))
                variant = naviLearned + " · " + variant;
            var later = _mapLabel.CalcSize(new GUIContent(variant));
            var marking = new Rect(c.x + 24f, c.y - later.y - PictureNameHeight, later.x + 20f, later.y + 8f);
            // The caption flips to the cross's left if it would pass the right edge, and drops
            // below the cross if it would pass the top.
            if (marking.xMax > mapRect.xMax - 8f) marking.x = c.x - 24f - marking.width;
            if (marking.y < mapRect.y + 8f) marking.y = c.y + 30f;
            Panel(marking, new Color(Ink.r, Ink.g, Ink.b, 0.85f), shadow: false);
            GUI.Label(new Rect(marking.x, marking.y + 4f, marking.width, marking.height), variant, _mapLabel);

            // The compass rose in the map's corner: a red needle pointing up, north's letter under it
            var rose = new Rect(mapRect.xMax - 76f, mapRect.y + 16f, 60f, 60f);
            Dot(rose, Ink);
            // The needle angle is fixed at 0, pointing up, because the map always puts world +Z at
            // the top.
            DrawArrow(new Vector2(rose.center.x, rose.y + 18f), CardPad, 0f, CompassRed);
            UiText.Label(new Rect(rose.x, rose.y + CardPad, rose.width, 34f),
                _text.Get("plaza.compass.0"), _northOnDot);
        }

        // Moves a marker off a place dot it would cover
        private Vector2 ClearOfPlaces(Vector2 at)
        {
            // Only the first dot within 32 units (1024 is 32 squared) is handled. The marker is
            // set exactly 32 units from it, straight away from the dot, so it can end up over
            // another dot.
            foreach (var dot in _placeDots)
            {
                var away = at - dot;
                if (away.sqrMagnitude >= 1024f) continue;
                // A marker within a unit of the dot has no usable direction, so a fixed unit
                // vector to the right and up on screen is used instead.
                var from = away.sqrMagnitude > 1f ? away.normalized : new Vector2(0.8f, -0.6f);
                return dot + from * 32f;
            }
            return at;
        }

        // The place under the cursor, if one is there: its pin close under the cross on screen, or the
        // place nearest the pointed spot. A place not yet told of reads "?".
        private string PlaceUnder(Vector2 cross, Vector2 pointed, System.Func<Vector3, Vector2> toScreen)
        {
            var maps = Maps;
            var appeared = _interactor.Context.DiscoveredLocations;
            if (maps == null) return null;
            string naviLearned = null;
            float best = float.MaxValue;
            // Each place gets a score, and the lowest wins. A place under the cross scores at most
            // 0.5. Otherwise it scores its world distance from the pointed spot, with places
            // farther than 15 m skipped and untold places getting 15 added. For example, a told
            // place 10 m away (score 10) beats an untold one 3 m away (score 18).
            foreach (var p in maps.Places)
            {
                Vector2 dot = toScreen(p.Position);
                // The cross is tested against both the spot and the pin's head, 14 units up, since
                // told places are drawn as pins raised above their spot.
                bool under = Mathf.Min(Vector2.Distance(dot, cross), Vector2.Distance(dot + new Vector2(0f, -14f), cross)) < 26f;
                float dist = Vector2.Distance(new Vector2(p.Position.x, p.Position.z), pointed);
                if (!under && dist > 15f) continue;              // nothing here
                if (under) dist = Mathf.Min(dist, 0.5f);              // the pin or its marker takes the place
                bool told = appeared != null && appeared.Contains(p.Id);
                if (!told && !under) dist += 15f;
                if (dist >= best) continue;
                best = dist;
                naviLearned = told ? _text.Get(p.NameKey) : "?";      // same word the "not yet" badge reads
            }
            return naviLearned;
        }

        // The map's text styles, built once
        private void EnsureMapStyles()
        {
            // _compassLetter acts as the flag for the whole set, since every style below is built
            // in this one pass.
            if (_compassLetter != null) return;

            // plight is null when no font set is attached, and it is passed on to Text as it is.
            var plight = _fonts != null ? _fonts.Heavy : null;
            _compassLetter = Text(plight, 22, Soft, TextAnchor.MiddleCenter);
            _compassNorth = Text(plight, 24, CompassRed, TextAnchor.MiddleCenter);
            _northOnDot = Text(plight, 20, Color.white, TextAnchor.MiddleCenter);
            _mapNone = new GUIStyle(_body) { alignment = TextAnchor.MiddleCenter };
            _mapLabel = Text(plight, 20, Color.white, TextAnchor.UpperCenter);
            _mapQuestion = Text(plight, 22, Sun, TextAnchor.MiddleCenter);
            _mapLabelShadow = Text(plight, 20, new Color(0f, 0f, 0.05f, 0.75f), TextAnchor.UpperCenter);
        }

        /// <summary>
        /// Releases the runtime textures this object owns. Callers invoke it explicitly.
        /// </summary>
        private void DestroyMapTextures()
        {
            // The map's textures are this object's own
            if (_minimap != null) Destroy(_minimap);
            if (_arrowTexture != null) Destroy(_arrowTexture);
        }

        /// <summary>
        /// Draws one maze round. The prompt is framed red while a mistake is explained. The board
        /// shows corridors up to the crossing reached, rooms coloured by state, tap targets for the
        /// next choice and a bobbing walker.
        /// </summary>
        private void DrawMazePlain(Rect body, DralaRia.MiniGames.Maze.MazeGame game)
        {
            var round = game.Round;
            if (_catchAsk == null)
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool choosing = game.Current == DralaRia.MiniGames.Maze.MazeGame.Step.Choosing;
            bool scolding = game.Current == DralaRia.MiniGames.Maze.MazeGame.Step.Wrong;
            bool done = game.Current == DralaRia.MiniGames.Maze.MazeGame.Step.Done;
            var walked = game.Path;
            float y = body.y + 70f;
            var prompt = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 110f : 72f);
            Panel(new Rect(prompt.x - 5, prompt.y - 5, prompt.width + 10, prompt.height + 10),
                scolding && game.Mistake >= 0 ? Wrong : Sun, shadow: true); // red while a mistake is explained
            Panel(prompt, Ink, shadow: false);
            // The explanation reads walked[walked.Count - 1], so it relies on at least one room
            // having been walked when a mistake is shown.
            string question = scolding && game.Mistake >= 0
                ? _text.Format(round.Bigger ? "maze.why.bigger" : "maze.why.smaller",
                    round.Text(round.Rooms[walked.Count - 1][game.Mistake]), round.Text(round.Before(walked.Count - 1)))
                : _text.Get(round.Bigger ? "maze.bigger" : "maze.smaller");
            var face = new Rect(prompt.x + 16f, prompt.y + 4f, prompt.width - 32f, prompt.height - 8f);
            UiText.Label(face, question, FitStyle(_catchAsk, question, face));
            y = prompt.yMax + 12f;
            // The clock as a bar that empties, red when it runs low
            if (game.TimeLimit > 0)
            {
                // This is the fraction of time left. With 9 of 30 seconds it is 0.3, not below
                // 0.3, so the bar is still Sun; at 8.9 seconds it turns red. While any time is
                // left, the bar is at least 12 units wide.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), shadow: false);
                if (left > 0) Panel(new Rect(body.x + 80f, y,
                    Mathf.Max(12f, (body.width - BottomLeftBlock) * left), 12f), left < 0.3f ? Wrong : Sun, shadow: false);
                y += 20f;
            }

            // The board takes the rest of the panel
            var board = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(220f, body.yMax - y - 6f));
            Panel(board, MazeGround, shadow: true);

            // One column per crossing, between the start plate and the goal
            int cols = round.Crossings + 2;
            float column = board.width / cols;
            float roomWidth = Mathf.Min(column * 0.8f, 190f);
            Rect Room(int crossing, int room)
            {
                int count = round.Rooms[crossing].Length;
                // Rooms share the board's height evenly. Each is 62% of its slot, up to 110 units.
                float high = Mathf.Min(110f, board.height / count * 0.62f);
                return new Rect(board.x + column * (crossing + 1.5f) - roomWidth / 2f,
                    board.y + board.height * (room + 0.5f) / count - high / 2f, roomWidth, high);
            }

            float plateHigh = Mathf.Min(110f, board.height * 0.3f);
            var startPlate = new Rect(board.x + column * 0.5f - roomWidth / 2f,
                board.center.y - plateHigh / 2f, roomWidth, plateHigh);
            var plate = new Rect(board.x + column * (cols - 0.5f) - 45f, board.center.y - 45f, 90f, 90f);
            // lit is the last crossing whose corridors are shown: all of them when done or
            // scolding, otherwise as many as have been walked, capped at the last crossing. With 4
            // crossings and 1 walked, crossings 0 and 1 show.
            int lit = done || scolding ? round.Crossings - 1 : Mathf.Min(walked.Count, round.Crossings - 1);
            for (int crossing = 0; crossing <= lit; crossing++)
            {
                // Corridors into a crossing start from the previous crossing's right room, not
                // from the room that was walked.
                var from = crossing == 0 ? startPlate.center : Room(crossing - 1, round.Right[crossing - 1]).center;
                for (int room = 0; room < round.Rooms[crossing].Length; room++)
                {
                    bool walkedDoor = crossing < walked.Count && walked[crossing] == room;
                    // The right door is revealed only once it has been walked, or once the round
                    // is done or being scolded.
                    bool rightDoor = room == round.Right[crossing] && (walkedDoor || done || scolding);
                    MazeCorridor(from, Room(crossing, room).center, rightDoor ? Done
                        : walkedDoor ? Wrong : MazeWay, rightDoor || walkedDoor ? 12f : 8f);
                }
            }
            // When the last crossing is lit, faint corridors run from its rooms to the goal. When
            // done, the right room's faint corridor is skipped and the bold one below is drawn
            // instead.
            if (lit == round.Crossings - 1)
                for (int room = 0; room < round.Rooms[lit].Length; room++)
                    if (!done || room != round.Right[lit])
                        MazeCorridor(Room(lit, room).center, plate.center,
                            new Color(MazeWay.r, MazeWay.g, MazeWay.b, MazeWay.a * 0.5f), 6f);
            if (done)
                MazeCorridor(Room(round.Crossings - 1, round.Right[round.Crossings - 1]).center,
                    plate.center, Done, 12f);

            Panel(startPlate, Done, shadow: false);
            UiText.Label(startPlate, round.Text(round.Start), MazeCell(Color.white));
            bool reading = choosing && !TouchControls.Live;     // the keys' cursor is shown only off touch
            for (int crossing = 0; crossing < round.Crossings; crossing++)
                for (int room = 0; room < round.Rooms[crossing].Length; room++)
                {
                    var rect = Room(crossing, room);
                    if (crossing > lit) { Panel(rect, MazeDark, shadow: false); continue; }   // beyond
                    // A room being walked into does not count as trodden until the walk finishes,
                    // so its colour changes on arrival.
                    bool trodden = crossing < walked.Count && walked[crossing] == room
                        && !(crossing == walked.Count - 1 && game.Current == DralaRia.MiniGames.Maze.MazeGame.Step.Walking);
                    bool right = room == round.Right[crossing];
                    bool cursor = choosing && crossing == walked.Count;
                    if (reading && cursor && room == game.Cursor)     // the room held down, like a pressed key
                        Panel(new Rect(rect.x - 6, rect.y - 6, rect.width + 12, rect.height + 12), Sun, shadow: true);
                    // Trodden and right shows Done, trodden and wrong shows Wrong, and a right
                    // room revealed after the round shows pale green. A room open for choosing
                    // shows MazeRoom, and anything else grey.
                    Color fill = trodden && right ? Done : trodden ? Wrong
                        : (done || scolding) && right ? new Color(0.72f, 0.92f, 0.76f)
                        : cursor ? MazeRoom : new Color(0.8f, 0.8f, 0.78f);
                    Panel(rect, fill, shadow: false);
                    string text = round.Text(round.Rooms[crossing][room]);
                    UiText.Label(rect, text, trodden ? MazeCell(Color.white) : MazeCell(CellInk));
                    if (cursor)        // the rooms of the next crossing can be tapped
                        Tap(rect, new TapAction { Option = room + 1 });
                }
            GUI.DrawTexture(plate, StarTexture(), ScaleMode.ScaleToFit, true);

            // Where the walker stands along the path, bobbing on the spot
            Vector2 at;
            if (done) at = plate.center;
            else if (walked.Count == 0) at = new Vector2(startPlate.center.x, startPlate.y - 6f);
            else
            {
                int crossing = walked.Count - 1;
                var room = Room(crossing, walked[crossing]);
                // While walking, the walker slides from the previous room's centre, or from the
                // start plate, to just above the target room, by WalkProgress.
                at = Vector2.Lerp(crossing == 0 ? startPlate.center : Room(crossing - 1, walked[crossing - 1]).center,
                    new Vector2(room.center.x, room.y - 6f), (float)game.WalkProgress);
            }
            // Unscaled time keeps the bob moving even when the time scale is zero. It swings 3
            // units either way.
            float bob = Mathf.Sin(Time.unscaledTime * 6f) * 3f;
            Dot(new Rect(at.x - 24f, at.y - 24f + bob, 48f, 48f), Ink);
            Dot(new Rect(at.x - 19f, at.y - 19f + bob, 38f, 38f), Sun);
            Dot(new Rect(at.x - 10f, at.y - 7f + bob, 7f, 7f), Ink);
            Dot(new Rect(at.x + 3f, at.y - 7f + bob, 7f, 7f), Ink);
        }

        // A room's text style: dark ink, or white on a walked room
        private GUIStyle MazeCell(Color ink)
        {
            if (_mazeCell == null)
            {
                _mazeCell = new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };
                _mazeCell.normal.textColor = CellInk;
                _mazeCellLit = new GUIStyle(_mazeCell);
                _mazeCellLit.normal.textColor = Color.white;
            }
            // Only exact white gets the lit style. Any other colour gets the CellInk style.
            return ink == Color.white ? _mazeCellLit : _mazeCell;
        }

        /// <summary>
        /// Draws a bar of the given width from one point to another. It composes a translation to
        /// the start point and a rotation to the segment's angle onto the current matrix, so
        /// existing GUI scaling still applies, and it restores the matrix afterward.
        /// </summary>
        private static void MazeCorridor(Vector2 from, Vector2 to, Color color, float width)
        {
            var prior = GUI.matrix;
            var delta = to - from;
            GUI.matrix = prior * Matrix4x4.TRS(new Vector3(from.x, from.y, 0f),
                Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg), Vector3.one);
            Bar(new Rect(0f, -width / 2f, delta.magnitude, width), color);
            GUI.matrix = prior;
        }
    }
}
