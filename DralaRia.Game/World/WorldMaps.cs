/*
 * Photographs the world from straight above with a hidden orthographic camera and keeps the
 * pictures for the map. A few frames after Init, Update takes one large sheet of the main square
 * around the origin. On later frames it shoots up to two detail tiles asked for through WantTiles,
 * records where local players stand on a photographed area, and takes at most one far-area sheet
 * queued by SheetAt. Every shot is bracketed by BeginPhotos and EndPhotos, which swap the scene's
 * fog, ambient colours, sky object and sun for a fixed daylight and then put them back. Far sheets
 * are capped at six and dropped oldest first, tiles at sixty-four and dropped least recently used,
 * and OnDestroy destroys every texture.
 */
using System;
using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A top-down photograph of a square of the world, with its pixels kept so the ground colour under
    /// any spot can be read back.
    /// </summary>
    public sealed class MapSheet
    {
        /// <summary>
        /// Set by Take: a readable texture holding the same pixels as Pixels.
        /// </summary>
        public Texture2D Texture;
        /// <summary>
        /// Row-major from the south edge, as GetPixels32 lays them out from the lower left: index
        /// is row * Size + col, with row growing north and col growing east.
        /// </summary>
        public Color32[] Pixels;
        /// <summary>
        /// Width and height in pixels; Take always makes the sheet square.
        /// </summary>
        public int Size;
        /// <summary>
        /// South-west corner of the covered square in world x and z; the square runs from MinX to
        /// MinX + Span and from MinZ to MinZ + Span.
        /// </summary>
        public float MinX;
        public float MinZ;
        public float Span;

        public float CentreX => MinX + Span / 2f;
        public float CentreZ => MinZ + Span / 2f;

        public bool Contains(Vector3 position)
        {
            // Both edges are inclusive and y is ignored, so any height above or below the square
            // counts as on it.
            return position.x >= MinX && position.x <= MinX + Span
                && position.z >= MinZ && position.z <= MinZ + Span;
        }

        /// <summary>The spot → the picture's uv, x to the east, z to the north.</summary>
        public Vector2 ToUv(float x, float z)
        {
            // Not clamped, so spots off the sheet give values outside 0 to 1. Example: MinX -500,
            // Span 1000 and x 250 give u 0.75.
            return new Vector2((x - MinX) / Span, (z - MinZ) / Span);
        }

        /// <summary>The colour of the ground under this spot, or false when the spot is off the sheet.</summary>
        public bool Sample(float x, float z, out Color32 colour)
        {
            // Scaled to pixels and truncated toward zero. Example: MinX -500, Span 1000, Size 2048
            // and x 0 give 0.5 * 2048 = col 1024. A spot less than one pixel west of MinX still
            // truncates to col 0 and reads the edge pixel.
            int col = (int)((x - MinX) / Span * Size);
            int row = (int)((z - MinZ) / Span * Size);
            // The far edge itself, which Contains accepts, lands at col or row equal to Size and
            // is reported as off the sheet.
            if (col < 0 || row < 0 || col >= Size || row >= Size)
            {
                colour = default;
                return false;
            }

            colour = Pixels[row * Size + col];
            return true;
        }
    }

    /// <summary>A place on the map: the word written on it, and the spot it is written over.</summary>
    public readonly struct MapPlace
    {
        /// <summary>
        /// Taken from a zone's LocationId, which Init only accepts when it is non-empty.
        /// </summary>
        public readonly string Id;
        public readonly string NameKey;
        /// <summary>
        /// The zone's world position at the time Init ran; later moves of the zone are not
        /// followed.
        /// </summary>
        public readonly Vector3 Position;

        public MapPlace(string id, string nameKey, Vector3 position)
        {
            Id = id;
            NameKey = nameKey;
            Position = position;
        }
    }

    /// <summary>
    /// Update does nothing until Init has supplied the context.
    /// </summary>
    public sealed class WorldMaps : MonoBehaviour
    {
        /// <summary>The sea behind the land — the background colour of every photograph.</summary>
        public static readonly Color Sea = new Color(0.16f, 0.5f, 0.82f);

        /// <summary>A far area narrower than this on either side gets no sheet.</summary>
        private const float SmallestArea = 100f;

        /// <summary>
        /// Pixel size of each far sheet and also of each detail tile.
        /// </summary>
        private const int FarSheetSize = 512;
        private const int MaxFarSheets = 6;

        /// <summary>How high above the ground the map camera sits.</summary>
        private const float CameraHeight = 160f;

        /// <summary>
        /// The main photograph is taken on the first frame whose count reaches the Init frame plus
        /// this; Init on frame 10 gives the picture on frame 12.
        /// </summary>
        private const int SettleFrames = 2;
        /// <summary>
        /// New detail tiles shot in one UpdateTiles call; any others asked for must be asked for
        /// again on a later frame.
        /// </summary>
        private const int TilesPerFrame = 2;
        private const int MaxTiles = 64;
        /// <summary>
        /// Frames without a WantTiles call after which the tile queue is cleared and every tile
        /// released.
        /// </summary>
        private const int ForgetTilesAfter = 30;

        /// <summary>
        /// Supplies the log and the local players.
        /// </summary>
        private DralaRia.Game.Bootstrap.GameContext _context;
        /// <summary>
        /// Switched to the photo lighting by BeginPhotos and restored by EndPhotos; when it is null
        /// only the render settings change.
        /// </summary>
        private Light _sun;
        private GameObject _sky;
        /// <summary>
        /// Tells SheetAt which far area lies under a spot; without it only the main sheet is ever
        /// returned.
        /// </summary>
        private FarWorlds _farWorlds;
        /// <summary>
        /// Half the side of the main square around the origin; 500 gives a 1000 by 1000 sheet.
        /// </summary>
        private float _half;

        /// <summary>
        /// Filled by Init only; Adopt does not touch it.
        /// </summary>
        private readonly List<MapPlace> _places = new List<MapPlace>();
        /// <summary>
        /// Entries can be destroyed between Adopt calls and then compare equal to null.
        /// </summary>
        private readonly List<NpcCharacter> _people = new List<NpcCharacter>();
        private readonly List<GuideBeacon> _beacons = new List<GuideBeacon>();
        private readonly List<HiddenSecret> _secrets = new List<HiddenSecret>();

        /// <summary>Where each local player was last standing on a map, by seat.</summary>
        private readonly Dictionary<int, Vector3> _lastOnMap = new Dictionary<int, Vector3>();

        /// <summary>The photograph of the main world, taken once a few frames after it is built.</summary>
        public MapSheet Main { get; private set; }

        /// <summary>
        /// Read-only views of the live lists, so callers see later Adopt changes without copying.
        /// </summary>
        public IReadOnlyList<MapPlace> Places => _places;
        public IReadOnlyList<NpcCharacter> People => _people;
        public IReadOnlyList<GuideBeacon> Beacons => _beacons;
        public IReadOnlyList<HiddenSecret> Secrets => _secrets;

        /// <summary>Photographs of far areas, keyed by their rounded heart; beyond
        /// <see cref="MaxFarSheets"/> the oldest is forgotten.</summary>
        private readonly Dictionary<Vector2Int, MapSheet> _farSheets = new Dictionary<Vector2Int, MapSheet>();
        /// <summary>
        /// Far sheet keys in the order they were taken; the first entry is forgotten when the cap
        /// is passed.
        /// </summary>
        private readonly List<Vector2Int> _farOrder = new List<Vector2Int>();
        /// <summary>
        /// Far areas asked for by SheetAt and not yet taken, served first come first served, at
        /// most one per frame.
        /// </summary>
        private readonly Queue<(Vector3 centre, Vector2 span)> _wanted = new Queue<(Vector3, Vector2)>();

        /// <summary>
        /// Detail tiles keyed by level and integer tile column and row; tile (x, z) covers x * span
        /// to (x + 1) * span in world x, and likewise in z.
        /// </summary>
        private readonly Dictionary<(int level, int x, int z), MapTile> _tiles =
            new Dictionary<(int level, int x, int z), MapTile>();
        /// <summary>
        /// Tiles asked for since the last UpdateTiles, each with the squared distance of its centre
        /// to the view's centre; UpdateTiles empties it every time it runs past the early checks.
        /// </summary>
        private readonly List<((int level, int x, int z) key, float distance)> _tileQueue =
            new List<((int level, int x, int z) key, float distance)>();
        /// <summary>
        /// Frame of the last WantTiles call; starting far in the past keeps tiles forgotten until
        /// someone asks.
        /// </summary>
        private int _tilesWanted = -1000;

        private int _builtFrame;
        /// <summary>
        /// Set before the main photograph is attempted, so a failed Take is not retried and Main
        /// stays null.
        /// </summary>
        private bool _mainDone;

        /// <summary>
        /// Made on the first Shoot and then reused for every sheet and tile.
        /// </summary>
        private Camera _camera;
        /// <summary>
        /// One slot, filled by BeginPhotos and read by EndPhotos; the two must pair without
        /// nesting, or the saved lighting would be overwritten by the photo lighting.
        /// </summary>
        private SavedLight _saved;

        /// <summary>Gathers the places, people, beacons and secrets under this object.</summary>
        public void Init(DralaRia.Game.Bootstrap.GameContext context,
            Light sun, GameObject sky, FarWorlds farWorlds, float half)
        {
            _context = context;
            _sun = sun;
            _sky = sky;
            _farWorlds = farWorlds;
            _half = half;
            // Start of the SettleFrames wait.
            _builtFrame = Time.frameCount;

            // Where each place is, from the discovery zones that already know it.
            foreach (DiscoveryZone zone in GetComponentsInChildren<DiscoveryZone>(true))
            {
                // Zones without a LocationId do not become places.
                if (!string.IsNullOrEmpty(zone.LocationId))
                {
                    _places.Add(new MapPlace(zone.LocationId, zone.NameKey,
                        zone.transform.position));
                }
            }

            // Inactive children are included, so hidden people, beacons and secrets are listed
            // too.
            GetComponentsInChildren(true, _people);
            GetComponentsInChildren(true, _beacons);
            GetComponentsInChildren(true, _secrets);
        }

        /// <summary>Adopts the people and the secrets under <paramref name="root"/>, after dropping the
        /// ones that have been destroyed.</summary>
        public void Adopt(Transform root)
        {
            // Unity makes destroyed components compare equal to null, so this drops the ones gone
            // since they were gathered.
            _people.RemoveAll(person => person == null);
            _secrets.RemoveAll(secret => secret == null);
            // A null root only cleans the lists.
            if (root == null)
            {
                return;
            }

            _people.AddRange(root.GetComponentsInChildren<NpcCharacter>(true));
            _secrets.AddRange(root.GetComponentsInChildren<HiddenSecret>(true));
        }

        /// <summary>The sheet covering a spot: the main one, or a far area's once it has been taken.
        /// Asking for a far area not yet taken queues it.</summary>
        public MapSheet SheetAt(Vector3 position)
        {
            // The main sheet wins where it and a far area overlap.
            if (Main != null && Main.Contains(position))
            {
                return Main;
            }

            // No far area here, or one narrower than SmallestArea in x or z (for example 80 by
            // 300), gets no sheet.
            if (_farWorlds == null
                || !_farWorlds.AreaAt(position, out Vector3 heart, out Vector2 span)
                || span.x < SmallestArea || span.y < SmallestArea)
            {
                return null;
            }

            // Requests for one area are matched by its rounded heart, not by the spot asked about.
            Vector2Int key = KeyOf(heart);
            if (_farSheets.TryGetValue(key, out MapSheet found))
            {
                return found;
            }

            bool queued = false;
            foreach ((Vector3 wanted, Vector2 unused) in _wanted)
            {
                if (KeyOf(wanted) == key)
                {
                    queued = true;
                }
            }

            if (!queued)
            {
                // A later Update takes the sheet, so the first call for any area returns null.
                _wanted.Enqueue((heart, span));
            }

            return null;
        }

        /// <summary>Where a player must be shown on a sheet: where he is if he is on it, and otherwise
        /// where he last stood on it. <paramref name="at"/> is the spot for the marker;
        /// <paramref name="away"/> tells that he is no longer there.</summary>
        public bool WhereOnSheet(int seat, Vector3 position, MapSheet sheet,
            out Vector3 at, out bool away)
        {
            // Defaults, so on false the caller still gets its own position in at.
            at = position;
            away = false;
            if (sheet == null)
            {
                return false;
            }

            // On the sheet now: shown where he stands, not away.
            if (sheet.Contains(position))
            {
                return true;
            }

            // A remembered spot counts only if it lies on this sheet; a player last seen on the
            // main sheet is not shown on a far one.
            if (!_lastOnMap.TryGetValue(seat, out Vector3 remembered) || !sheet.Contains(remembered))
            {
                return false;
            }

            at = remembered;
            away = true;
            return true;
        }

        private void RememberPlayers()
        {
            // Without a player list nothing is remembered this frame.
            IReadOnlyList<LocalPlayer> players = _context.Players != null ? _context.Players.All : null;
            if (players == null)
            {
                return;
            }

            foreach (LocalPlayer local in players)
            {
                if (local == null)
                {
                    continue;
                }

                Vector3 spot = local.transform.position;
                // Only spots on a photographed area are kept, so the entry is the last such spot,
                // not simply the last position.
                if ((Main != null && Main.Contains(spot)) || FarSheetHas(spot))
                {
                    // Keyed by the player's Index, which WhereOnSheet receives as seat.
                    _lastOnMap[local.Index] = spot;
                }
            }
        }

        /// <summary>Has a far area a photograph under this point.</summary>
        private bool FarSheetHas(Vector3 position)
        {
            foreach (MapSheet sheet in _farSheets.Values)
            {
                if (sheet.Contains(position))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>One far area, one photograph: rounded, so the same heart asks at the same key.</summary>
        private static Vector2Int KeyOf(Vector3 centre)
        {
            // Height is ignored and x and z are rounded to whole units; a heart at (412.4, 3,
            // -87.6) gives key (412, -88).
            return new Vector2Int(Mathf.RoundToInt(centre.x), Mathf.RoundToInt(centre.z));
        }

        private void Update()
        {
            if (_context == null || Time.frameCount < _builtFrame + SettleFrames)
            {
                return;
            }

            if (!_mainDone)
            {
                _mainDone = true;
                // Low quality and WebGL take the smaller picture.
                int size = (GraphicsQuality.Level == GraphicsLevel.Low
                    || Application.platform == RuntimePlatform.WebGLPlayer)
                    ? 1024 : 2048;
                // A square of side 2 * _half centred on the origin; the whole frame goes to it, so
                // tiles and far sheets start on the next one.
                Main = Take(Vector3.zero, _half, size);
                if (Main != null)
                {
                    _context.Log.Info($"Map of the world taken: {Main.Span:0} m on {Main.Size} px.");
                }
                return;
            }

            // Tiles run before the far sheet, and each path opens and closes its own photo
            // lighting, so the single saved slot is never overwritten while the lighting is
            // changed.
            UpdateTiles();
            RememberPlayers();

            if (_wanted.Count == 0)
            {
                return;
            }

            (Vector3 centre, Vector2 span) = _wanted.Dequeue();
            Vector2Int key = KeyOf(centre);
            // Taken already through an earlier request with the same key; this frame's far sheet
            // turn is still spent.
            if (_farSheets.ContainsKey(key))
            {
                return;
            }

            // The larger span component is passed as the half-width, so a non-square area gets a
            // square sheet sized by its longer side.
            MapSheet sheet = Take(centre, Mathf.Max(span.x, span.y), FarSheetSize);
            if (sheet == null)
            {
                // A failed shot is dropped; SheetAt queues the area again the next time it is
                // asked about it.
                return;
            }

            _farSheets[key] = sheet;
            _farOrder.Add(key);
            // Oldest taken goes first, not least used: the seventh sheet pushes out the first one.
            if (_farOrder.Count > MaxFarSheets)
            {
                Vector2Int forget = _farOrder[0];
                _farOrder.RemoveAt(0);
                if (_farSheets.TryGetValue(forget, out MapSheet dead) && dead.Texture != null)
                {
                    // Unity textures must be destroyed explicitly; dropping the sheet alone would
                    // leave the texture alive.
                    Destroy(dead.Texture);
                }
                _farSheets.Remove(forget);
            }
        }

        /// <summary>Photographs a square around <paramref name="centre"/> under the photo lighting and
        /// keeps its pixels.</summary>
        private MapSheet Take(Vector3 centre, float half, int size)
        {
            // Scratch target with a depth buffer so the scene renders in depth order.
            var target = new RenderTexture(size, size, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            // ReadPixels reads from the active render texture, so the caller's one is saved and
            // put back in finally.
            RenderTexture saved = RenderTexture.active;
            // Called before the try, so the EndPhotos in finally always has a matching
            // BeginPhotos.
            BeginPhotos();
            try
            {
                Shoot(target, centre, half);

                RenderTexture.active = target;
                var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
                {
                    name = "WorldMap",
                    hideFlags = HideFlags.HideAndDontSave,
                };
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Bilinear;
                // Copies from RenderTexture.active, set above, into the CPU-side texture.
                texture.ReadPixels(new Rect(0, 0, size, size), 0, 0);
                Color32[] pixels = texture.GetPixels32();
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Forced opaque so the sheet draws solid whatever alpha the render left.
                    pixels[i].a = 255;
                }

                texture.SetPixels32(pixels);
                // Uploads the changed pixels; false leaves mipmaps alone, and this texture was
                // made without them.
                texture.Apply(false);
                // The corner is the centre minus half: centre (200, 0, -100) with half 150 gives
                // MinX 50, MinZ -250 and Span 300.
                return new MapSheet
                {
                    Texture = texture, Pixels = pixels, Size = size,
                    MinX = centre.x - half, MinZ = centre.z - half, Span = half * 2f,
                };
            }
            catch (Exception ex)
            {
                _context.Log.Warn("Could not take the map picture: " + ex.Message);
                return null;
            }
            finally
            {
                RenderTexture.active = saved;
                EndPhotos();
                // Only scratch space; the pixels now live in the texture above.
                target.Release();
                Destroy(target);
            }
        }

        /// <summary>One tile's detail picture, or nothing if it is not taken yet.</summary>
        public RenderTexture Tile(int level, int x, int z)
        {
            // A tile whose texture is missing or has no created GPU surface reads as not taken.
            if (!_tiles.TryGetValue((level, x, z), out MapTile tile)
                || tile.Texture == null || !tile.Texture.IsCreated())
            {
                return null;
            }

            // Marks the tile as used this frame so eviction in UpdateTiles keeps it.
            tile.Used = Time.frameCount;
            return tile.Texture;
        }

        /// <summary>Asks for the tiles of a level covering a rectangle; the ones not taken yet are
        /// queued by their distance to the view's centre.</summary>
        public void WantTiles(int level, float minX, float minZ, float maxX, float maxZ,
            float centreX, float centreZ)
        {
            // Set before the level check, so even a request below level 1 keeps the existing tiles
            // from being forgotten.
            _tilesWanted = Time.frameCount;
            if (level < 1)
            {
                return;
            }

            float span = MapMath.TileSpan(level);
            (int x0, int x1) = MapMath.TileRange(minX, maxX, span);
            (int z0, int z1) = MapMath.TileRange(minZ, maxZ, span);
            // Inclusive index ranges, from MapMath, covering the rectangle.
            for (int x = x0; x <= x1; x++)
            {
                for (int z = z0; z <= z1; z++)
                {
                    var key = (level, x, z);
                    if (_tiles.TryGetValue(key, out MapTile tile))
                    {
                        // Already taken: only refreshed so eviction keeps it.
                        tile.Used = Time.frameCount;
                        continue;
                    }

                    float dx = (x + 0.5f) * span - centreX;
                    float dz = (z + 0.5f) * span - centreZ;
                    // Squared, which sorts the same as the true distance. Example: span 100 and
                    // tile (2, 0) put the centre at (250, 50); with a view centre of (200, 0) this
                    // gives 2500 + 2500 = 5000.
                    float distance = dx * dx + dz * dz;
                    bool queued = false;
                    for (int i = 0; i < _tileQueue.Count; i++)
                    {
                        if (_tileQueue[i].key == key)
                        {
                            queued = true;
                            // A tile asked for twice before UpdateTiles runs, as by two views,
                            // keeps its smaller distance.
                            if (distance < _tileQueue[i].distance)
                            {
                                _tileQueue[i] = (key, distance);
                            }
                        }
                    }

                    if (!queued)
                    {
                        _tileQueue.Add((key, distance));
                    }
                }
            }
        }

        private void UpdateTiles()
        {
            // Example: the last WantTiles on frame 100 leaves a difference of 31 on frame 131, and
            // everything is dropped.
            if (Time.frameCount - _tilesWanted > ForgetTilesAfter)
            {
                _tileQueue.Clear();
                if (_tiles.Count > 0)
                {
                    ForgetTiles();
                }

                return;
            }

            if (_tileQueue.Count == 0)
            {
                return;
            }

            // Nearest the view's centre first.
            _tileQueue.Sort((a, b) => a.distance.CompareTo(b.distance));

            // New tiles shot in this call, capped at TilesPerFrame.
            int shot = 0;
            RenderTexture savedTarget = RenderTexture.active;
            // The lighting is changed only once a tile really needs a shot, and put back once for
            // the whole batch.
            bool photos = false;
            try
            {
                foreach ((var key, _) in _tileQueue)
                {
                    if (shot >= TilesPerFrame)
                    {
                        break;
                    }

                    if (_tiles.ContainsKey(key))
                    {
                        continue; // Taken since it was asked for.
                    }

                    if (!photos)
                    {
                        BeginPhotos();
                        photos = true;
                    }

                    float span = MapMath.TileSpan(key.level);
                    // The kept tile has no depth and no antialiasing; the temporary below has
                    // both.
                    RenderTexture target = new RenderTexture(FarSheetSize, FarSheetSize, 0,
                        RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB)
                    {
                        name = "MapTile", hideFlags = HideFlags.HideAndDontSave,
                    };
                    target.wrapMode = TextureWrapMode.Clamp;
                    target.filterMode = FilterMode.Bilinear;
                    // Created now so Tile sees IsCreated as true as soon as the tile is stored.
                    target.Create();

                    // The shot goes to a pooled temporary with depth and antialiasing, and the
                    // blit copies it into the plain target that is kept.
                    RenderTexture slide = RenderTexture.GetTemporary(FarSheetSize, FarSheetSize,
                        24, RenderTextureFormat.ARGB32,
                        RenderTextureReadWrite.sRGB, TileAntiAliasing);
                    try
                    {
                        Shoot(slide, new Vector3((key.x + 0.5f) * span, 0f, (key.z + 0.5f) * span),
                            span / 2f); // A shaft the size of the tile, from the middle of it.
                        Graphics.Blit(slide, target);
                    }
                    finally
                    {
                        RenderTexture.ReleaseTemporary(slide);
                    }

                    // An exception thrown before this line leaves the key out of the dictionary,
                    // so the tile can be asked for again.
                    _tiles[key] = new MapTile { Texture = target, Used = Time.frameCount };
                    shot++;
                }
            }
            catch (Exception ex)
            {
                _context.Log.Warn("Could not take a piece of the map: " + ex.Message);
            }
            finally
            {
                RenderTexture.active = savedTarget;
                if (photos)
                {
                    EndPhotos();
                }

                // Emptied every time, even with tiles left unshot; those are shot only if
                // WantTiles asks for them again.
                _tileQueue.Clear();
            }

            // Runs after the new tiles are in, and those carry this frame as Used, so they are the
            // last to go.
            while (_tiles.Count > MaxTiles)
            {
                // Least recently used goes first.
                (int level, int x, int z) oldest = default;
                int oldestUsed = int.MaxValue;
                foreach (KeyValuePair<(int, int, int), MapTile> candidate in _tiles)
                {
                    if (candidate.Value.Used < oldestUsed)
                    {
                        oldestUsed = candidate.Value.Used;
                        oldest = candidate.Key;
                    }
                }

                // On a tie for the lowest frame, the first one found in the dictionary goes.
                Release(_tiles[oldest]);
                _tiles.Remove(oldest);
            }
        }

        /// <summary>
        /// Used when no one has asked for tiles for ForgetTilesAfter frames, and from OnDestroy.
        /// </summary>
        private void ForgetTiles()
        {
            foreach (MapTile tile in _tiles.Values)
            {
                Release(tile);
            }

            _tiles.Clear();
        }

        private static void Release(MapTile tile)
        {
            if (tile.Texture == null)
            {
                return;
            }

            // Release frees the GPU surface and Destroy removes the texture object itself.
            tile.Texture.Release();
            Destroy(tile.Texture);
        }

        /// <summary>Antialiasing for the tile shots: off at low quality.</summary>
        private int TileAntiAliasing => GraphicsQuality.Level != GraphicsLevel.Low ? 4 : 1;

        /// <summary>Saves the lighting and sets the even daylight the photographs are taken in: no fog,
        /// no sky object, a high sun without shadows.</summary>
        private void BeginPhotos()
        {
            // Only what this method changes is saved, so EndPhotos restores exactly those
            // settings.
            _saved = new SavedLight
            {
                Fog = RenderSettings.fog,
                AmbientSky = RenderSettings.ambientSkyColor,
                AmbientEquator = RenderSettings.ambientEquatorColor,
                AmbientGround = RenderSettings.ambientGroundColor,
                SkyOn = _sky != null && _sky.activeSelf,
            };
            // Without a sun the sun fields keep their defaults, and EndPhotos skips them as well.
            if (_sun != null)
            {
                _saved.SunRotation = _sun.transform.rotation;
                _saved.SunColour = _sun.color;
                _saved.SunIntensity = _sun.intensity;
                _saved.SunShadows = _sun.shadows;
            }

            // Fog off so distant ground is not washed toward the haze colour.
            RenderSettings.fog = false;
            RenderSettings.ambientSkyColor = new Color(0.62f, 0.72f, 0.9f);
            RenderSettings.ambientEquatorColor = new Color(0.62f, 0.66f, 0.72f);
            RenderSettings.ambientGroundColor = new Color(0.5f, 0.52f, 0.56f);
            if (_saved.SkyOn)
            {
                // Only a sky that was active is hidden, so EndPhotos never turns on one that was
                // off.
                _sky.SetActive(false);
            }

            if (_sun != null)
            {
                // A fixed, shadowless light, so every sheet and tile is lit alike whatever the
                // world's sun is doing.
                _sun.transform.rotation = Quaternion.Euler(62f, -30f, 0f);
                _sun.color = new Color(1f, 0.97f, 0.9f);
                _sun.intensity = 1.25f;
                _sun.shadows = LightShadows.None;
            }
        }

        /// <summary>Puts back the lighting <see cref="BeginPhotos"/> saved.</summary>
        private void EndPhotos()
        {
            RenderSettings.fog = _saved.Fog;
            RenderSettings.ambientSkyColor = _saved.AmbientSky;
            RenderSettings.ambientEquatorColor = _saved.AmbientEquator;
            RenderSettings.ambientGroundColor = _saved.AmbientGround;
            if (_saved.SkyOn)
            {
                _sky.SetActive(true);
            }

            if (_sun != null)
            {
                _sun.transform.rotation = _saved.SunRotation;
                _sun.color = _saved.SunColour;
                _sun.intensity = _saved.SunIntensity;
                _sun.shadows = _saved.SunShadows;
            }
        }

        /// <summary>Renders straight down onto <paramref name="target"/> from above the centre, with an
        /// orthographic view <paramref name="half"/> wide on each side.</summary>
        private void Shoot(RenderTexture target, Vector3 centre, float half)
        {
            if (_camera == null)
            {
                // Hidden from the hierarchy and never saved with the scene.
                var cameraObject = new GameObject("MapCamera") { hideFlags = HideFlags.HideAndDontSave };
                cameraObject.transform.SetParent(transform, false);
                _camera = cameraObject.AddComponent<Camera>();
                // Disabled so it renders only through the explicit Render call below, never in the
                // normal camera loop.
                _camera.enabled = false;
                _camera.orthographic = true;
                _camera.aspect = 1f;
                _camera.nearClipPlane = 1f;
                // From a height of 160, clip planes 1 and 220 cover y from 159 down to -60;
                // anything outside that band is left out of the picture.
                _camera.farClipPlane = 220f;
                _camera.clearFlags = CameraClearFlags.SolidColor;
                // Wherever no geometry is drawn, the picture shows the sea colour.
                _camera.backgroundColor = Sea;
            }

            // The orthographic size is half the view's height; with aspect 1 the shot is a square
            // 2 * half across.
            _camera.orthographicSize = half;
            // Pitch 90 points the camera down with its top toward +z, so north is up and east is
            // right, matching MapSheet's rows and columns.
            _camera.transform.SetPositionAndRotation(
                new Vector3(centre.x, CameraHeight, centre.z), Quaternion.Euler(90f, 0f, 0f));

            _camera.targetTexture = target;
            try
            {
                _camera.Render();
            }
            finally
            {
                // Cleared so the camera keeps no reference to a texture the caller is about to
                // release.
                _camera.targetTexture = null;
            }
        }

        private sealed class MapTile
        {
            public RenderTexture Texture;
            /// <summary>
            /// Frame of the last request or read; the smallest value is evicted first.
            /// </summary>
            public int Used;
        }

        /// <summary>The lighting the photographs change, to put back afterwards.</summary>
        private struct SavedLight
        {
            /// <summary>
            /// Whether fog was on before the shot.
            /// </summary>
            public bool Fog;
            /// <summary>
            /// Whether the sky object was active before the shot; EndPhotos reactivates it only
            /// then.
            /// </summary>
            public bool SkyOn;
            public Color AmbientSky;
            public Color AmbientEquator;
            public Color AmbientGround;
            public Color SunColour;
            public Quaternion SunRotation;
            public float SunIntensity;
            public LightShadows SunShadows;
        }

        /// <summary>
        /// Destroys every texture this component made, the tiles and the map camera.
        /// </summary>
        private void OnDestroy()
        {
            if (Main?.Texture != null)
            {
                Destroy(Main.Texture);
            }

            foreach (MapSheet sheet in _farSheets.Values)
            {
                if (sheet.Texture != null)
                {
                    Destroy(sheet.Texture);
                }
            }

            ForgetTiles();

            if (_camera != null)
            {
                Destroy(_camera.gameObject);
            }
        }
    }
}
