using System;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World;

/// <summary>
/// A secret spot you drive into: a gem over a world location.
/// First arrival marks it discovered and grants coins, with a bonus
/// when the last one is found.
/// </summary>
[RequireComponent(typeof(SphereCollider))]
public sealed class HiddenSecret : MonoBehaviour
{
    /// <summary>Coins for a first discovery.</summary>
    public const int Coins = 5;
    /// <summary>Extra coins when the last one is found.</summary>
    public const int AllFoundBonus = 10;

    GameContext? _context;
    string _id;
    string _placeKey;
    string[] _all;
    GameObject? _gem;

    public string Id => _id;

    /// <summary>Location id or story mark key inside the discovered set.</summary>
    public void Init(GameContext context, string id, string placeNameKey,
                     string[] all, GameObject gem, float reach)
    {
        _context = context; _id = id; _placeKey = placeNameKey;
        _all = all; _gem = gem;
        var col = GetComponent<SphereCollider>();
        // Trigger mode lets the player pass through and fires OnTriggerEnter instead of a
        // collision.
        col.isTrigger = true;
        col.radius = reach;
        Refresh();
    }

    void OnEnable() => Refresh();

    void Refresh()
    {
        // Before Init sets the context and gem this does nothing; OnEnable can run before Init.
        if (_context != null && _gem != null)
            _gem.SetActive(!_context.DiscoveredLocations.Contains(_id));
    }

    void OnTriggerEnter(Collider other)
    {
        if (_context == null || other.attachedRigidbody == null) return;
        if (other.attachedRigidbody.GetComponent<LocalPlayer>() == null) return;
        // Only a collider whose rigidbody carries LocalPlayer counts, so other bodies entering the
        // sphere trigger nothing.
        if (!_context.DiscoveredLocations.Add(_id)) return;           // already found

        if (_gem != null) _gem.SetActive(false);
        int found = 0;
        // Counts only ids listed in _all, so discovered entries outside this group never affect
        // the bonus. With 4 of 5 found, no bonus; the fifth earns 5 + 10 = 15 coins.
        foreach (var s in _all)
            if (_context.DiscoveredLocations.Contains(s)) found++;
        // An empty _all gives 0 == 0, so every discovery pays the bonus.
        bool all = found == _all.Length;
        int coins = Coins + (all ? AllFoundBonus : 0);
        _context.Story.Progress.Work.Earn(coins);

        // Everyone learns it.
        var loc = _context.Text;
        string place = loc.Get(_placeKey);
        string msg = all
            ? loc.Format("toast.secret_all", place, _all.Length.ToString(), coins.ToString())
            : loc.Format("toast.secret_found", found.ToString(), _all.Length.ToString(),
                         place, coins.ToString());
        _context.Players.ToastAll(msg, "sparkle");
        _context.Events.Publish(new LocationDiscoveredEvent(_id, _placeKey));
    }
}
