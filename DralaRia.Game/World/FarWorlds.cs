using System;
using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World;

/// Keeps only the areas a player is inside switched on. A far area hides, the
/// loose things inside it are parked with it, and an area built on demand is
/// built when someone enters and released when everyone has left.
public sealed class FarWorlds : MonoBehaviour
{
    GameContext _context;

    /// Areas are left alone for a few frames after setup, so players placed
    /// at the start are counted before anything is switched off.
    int _builtFrame;

    const float CheckEvery = 0.25f;
    const int SettleFrames = 3;

    float _nextCheck;

    /// <summary>The area that holds a position, if any.</summary>
    public bool AreaAt(Vector3 position, out Vector3 centre, out Vector2 half)
    {
        foreach (var room in _rooms)
        {
            if (Inside(room, position))
            {
                centre = room.Centre;
                half = room.Half;
                return true;
            }
        }
        centre = Vector3.zero;
        half = Vector2.zero;
        return false;
    }

    /// <summary>Starts checking the areas against the context's players.</summary>
    public void Init(GameContext context)
    {
        _context = context;
        _builtFrame = Time.frameCount;
    }

    /// <summary>A plain scene's root is the whole world, all of it or none.</summary>
    public void Add(Transform root, Vector3 centre, Vector2 half)
    {
        if (root == null) return;
        _rooms.Add(new Room { Root = root.gameObject, Centre = centre, Half = half });
    }

    /// <summary>An area whose content is built on entry and released on leaving.</summary>
    public void Add(Transform root, Vector3 centre, Vector2 half, Action load, Action unload)
    {
        if (root == null) return;
        _rooms.Add(new Room { Root = root.gameObject, Centre = centre, Half = half, Load = load, Unload = unload });
    }

    /// <summary>
    /// A teleport checks the rooms at once instead of waiting for the next quarter-second check.
    /// </summary>
    void OnEnable() => PlayerMotor.Teleported += Refresh;
    void OnDisable() => PlayerMotor.Teleported -= Refresh;

    readonly List<Room> _rooms = new List<Room>();

    /// The next time memory is freed on the web player.
    float _nextClean = 120f;

    /// <summary>Set when unused assets should be released on the next frame.</summary>
    bool _freeMemory;

    /// <summary>On the web player memory is also freed on this interval.</summary>
    const float WebCleanEvery = 120f;

    void Update()
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            if (Time.realtimeSinceStartup >= _nextClean)
            {
                // The timer runs on real time, so a paused or slowed game still frees memory.
                _nextClean = Time.realtimeSinceStartup + WebCleanEvery;
                _freeMemory = true;
            }
        }
        if (_freeMemory)
        {
            _freeMemory = false;
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
        if (Time.time < _nextCheck) return;
        _nextCheck = Time.time + CheckEvery;
        Refresh();
    }

    void Refresh()
    {
        // Until Init has run, or during the first frames after it, nothing is switched, so players
        // placed at the start are not missed.
        if (_context == null || Time.frameCount < _builtFrame + SettleFrames) return;
        foreach (var room in _rooms)
        {
            bool on = false;
            foreach (var player in _context.Players.All)
            {
                // A room stays on while any one player is inside it, and with no players every
                // room goes off.
                if (player != null && Inside(room, player.transform.position)) on = true;
            }
            // A room that is already on but whose content was never built still has to go through
            // SwitchOn once someone is inside it.
            bool building = on && room.Load != null && !room.Loaded;
            if (on != room.On || building)
            {
                if (on) SwitchOn(room);
                else
                {
                    SwitchOff(room);
                    // Releasing built content leaves garbage, so memory is
                    // freed on the next frame.
                    if (!on && room.Unload != null && room.Loaded)
                    {
                        room.Loaded = false;
                        room.Unload();
                        _freeMemory = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only x and z are tested, so an area reaches without limit up and down.
    /// </summary>
    static bool Inside(Room room, Vector3 position) =>
        Mathf.Abs(position.x - room.Centre.x) <= room.Half.x && Mathf.Abs(position.z - room.Centre.z) <= room.Half.y;

    void SwitchOn(Room room)
    {
        room.On = true;
        if (room.Root != null) room.Root.SetActive(true);
        // Loaded is set before Load runs, so a Load that throws is not tried again on every check.
        if (room.Load != null && !room.Loaded && room.Root != null)
        {
            room.Loaded = true;
            try { room.Load(); }
            catch (Exception ex)
            {
                _context?.Log.Error("A world could not be built: " + ex);
            }
        }
        foreach (var loose in room.Loose)
        {
            if (loose != null) loose.SetActive(true);
        }
        foreach (var body in room.Held)
        {
            if (body != null) body.isKinematic = false;
        }
        // Parked objects are released only once, and an object destroyed while parked is skipped
        // as null.
        room.Loose.Clear();
        room.Held.Clear();
    }

    static void SwitchOff(Room room)
    {
        room.On = false;
        if (room.Root == null) return;

        // Transforms moved this frame have to reach physics before the
        // overlap query below.
        Physics.SyncTransforms();
        var root = room.Root.transform;
        var checked_ = new HashSet<GameObject>();
        // The box is 400 units high on each side of the centre, so anything far above or below the
        // area is still found.
        foreach (var collider in Physics.OverlapBox(
                     new Vector3(room.Centre.x, room.Centre.y, room.Centre.z),
                     new Vector3(room.Half.x, 400f, room.Half.y), Quaternion.identity,
                     ~0, QueryTriggerInteraction.Collide))
        {
            var body = collider.attachedRigidbody;
            var owner = body != null ? body.transform : collider.transform;
            // Anything under the area's root hides along with the root and needs no parking.
            if (owner.IsChildOf(root)) continue;

            // Without a body, a collider only counts as part of a character.
            var go = body != null
                ? body.gameObject
                : collider.GetComponentInParent<Characters.NpcCharacter>()?.gameObject;
            // One object with several colliders is parked only once.
            if (go == null || !checked_.Add(go) || go.transform.IsChildOf(root)) continue;
            // Players and their pets are never parked.
            if (go.GetComponentInParent<Player.LocalPlayer>() != null) continue;
            if (go.GetComponentInParent<Pets.PetCompanion>() != null) continue;

            if (ConditionalShow.Managed.Contains(go))
            {
                // An object with its own show condition keeps its active
                // state; only its physics is paused until the area is back.
                if (body != null && !body.isKinematic)
                {
                    body.isKinematic = true;
                    room.Held.Add(body);
                }
            }
            else
            {
                go.SetActive(false);
                room.Loose.Add(go);
            }
        }
        // The root is switched off last, after the overlap query has run while its colliders were
        // still active.
        room.Root.SetActive(false);
    }

    sealed class Room
    {
        public GameObject Root;
        public Vector3 Centre;
        public Vector2 Half;

        /// <summary>
        /// Builds the area's content when someone enters; Unload releases it
        /// when everyone has left.
        /// </summary>
        public Action Load;
        public Action Unload;
        public bool Loaded;
        public bool On = true;
        public readonly List<GameObject> Loose = new List<GameObject>();
        public readonly List<Rigidbody> Held = new List<Rigidbody>();
    }
}
