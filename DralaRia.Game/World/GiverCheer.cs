/*
 * When a completed mission matches one of the given ids, the giver cheers with a happy face and
 * hops for 1.14 seconds, then claps and its body returns to rest. Init subscribes to the event bus
 * and OnDestroy disposes that subscription. _hopping holds the time since the celebration started,
 * and is -1 while idle.
 */
using System.Collections.Generic;
using DralaRia.Core.Events;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.World;

/// <summary>
/// Makes a mission giver cheer, hop and then clap when one of its missions
/// is completed.
/// </summary>
public sealed class GiverCheer : MonoBehaviour
{
    const float HopTime = 0.38f;
    const int Hops = 3;
    const float HopHeight = 0.32f;

    System.IDisposable _subscription;
    HashSet<string> _missions;
    PlayerWobble _wobble;
    FaceAnimator _face;
    Transform _body;
    Vector3 _rest;
    float _hopping = -1f;
    bool _clapped;

    public void Init(IEventBus events, IEnumerable<string> missionIds, PlayerWobble wobble,
                     FaceAnimator face, Transform body)
    {
        _missions = new HashSet<string>(missionIds);
        _wobble = wobble;
        _face = face;
        _body = body;
        // Hops are offsets from this resting position.
        if (_body != null) _rest = _body.localPosition;
        _subscription = events.Subscribe<MissionCompletedEvent>(e => { if (_missions.Contains(e.MissionId)) Celebrate(); });
    }

    void Celebrate()
    {
        // A second completion restarts the celebration from the beginning.
        _hopping = 0f;
        _clapped = false;
        _wobble?.PlayEmote(Game.Player.Emote.Cheer, 1.14f);
        _face?.Express("happy", 3f);
    }

    void Update()
    {
        if (_hopping < 0) return;
        _hopping += Time.deltaTime;
        float beat = 1.14f;
        // The clap begins once the 1.14-second cheer has played.
        if (!_clapped && _hopping >= beat)
        {
            _clapped = true;
            _wobble?.PlayEmote(Game.Player.Emote.Clap, 1.8f);
        }
        if (_body == null) return;
        if (_hopping >= beat)
        {
            _body.localPosition = _rest;
            // The celebration ends only after the clap has fired, and Update goes idle again.
            if (_clapped) _hopping = -1f;
            return;
        }
        // Each hop takes 0.38 seconds, which fits three hops into the 1.14-second beat. At 0.57
        // seconds, t is 0.5 and the body is at its highest point, 0.32 above rest.
        float t = (_hopping % HopTime) / HopTime;
        _body.localPosition = _rest + Vector3.up * (Mathf.Sin(t * Mathf.PI) * HopHeight);
    }

    void OnDestroy() => _subscription?.Dispose();
}
