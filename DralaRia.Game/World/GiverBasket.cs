using System.Collections.Generic;
using DralaRia.Dialogue.Runtime;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.Story;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.World;

/// <summary>
/// A basket that takes delivery items an active mission wants. A delivery is
/// reported to the missions and opens the thanks dialogue for the nearest
/// free player.
/// </summary>
public sealed class GiverBasket : MonoBehaviour
{
    const float RejectCooldown = 4f;
    const float ThanksReach = 7f;

    GameContext _context;
    readonly Dictionary<string, string> _thanksByItem = new Dictionary<string, string>();
    string _notYetText;
    /// <summary>
    /// It starts at -10 so that the first rejection shows its message even at a game time of zero.
    /// </summary>
    float _rejectedAt = -10f;
    MissionTracker Missions => _context.Story.Progress.Missions;

    public void Init(GameContext context, IDictionary<string, string> thanksByItem, DeliverySlot slot, string notYetText)
    {
        _context = context;
        foreach (var pair in thanksByItem) _thanksByItem[pair.Key] = pair.Value;
        _notYetText = notYetText;
        // Which deliveries are wanted is read when it is brought, not when the
        // basket was built: the missions store loads after the world, and a set
        // copied here once would never see them.
        slot.Init(prop => Wanted(prop.InteractableId), OnDelivered);
    }

    bool Wanted(string itemId) =>
        itemId != null && _thanksByItem.ContainsKey(itemId) &&
        Missions.Accepts(MissionBridge.SignalFor("deliver", itemId));

    void OnDelivered(Grabbable prop)
    {
        string id = prop.InteractableId;
        // Items with no thanks dialogue are ignored and stay in the slot.
        if (id == null || !_thanksByItem.TryGetValue(id, out string dialogueId)) return;
        if (!Wanted(id))
        {
            // Not wanted yet: bounce it back out and tell the players, at
            // most once per cooldown.
            PhysicsTools.PhysicsCompat.SetVelocity(prop.Body, new Vector3(0, 4f, 0) + transform.forward * 2f);
            // The time stamp is renewed on every rejection, so repeated attempts keep the message
            // quiet until 4 s pass with no attempt.
            if (Time.time - _rejectedAt > RejectCooldown) _context.Players.ToastAll(_notYetText);
            _rejectedAt = Time.time;
            return;
        }

        // Delivered: the prop is used up.
        prop.gameObject.SetActive(false);
        // The prop is deactivated first so it vanishes this frame, because Destroy only takes
        // effect at the end of the frame.
        Destroy(prop.gameObject);

        // The closest player is chosen before the event is published, so handlers that open
        // dialogues cannot change the choice.
        var player = Closest();
        _context.Events.Publish(new InteractedEvent(id, "deliver"));
        // The delivery still counts when no free player is within 7 units; only the thanks
        // dialogue is skipped.
        if (player == null) return;
        DialogueSession session = _context.Story.Begin(dialogueId, player.Index);
        if (session != null) player.Dialogue.Open(session, transform);
    }

    LocalPlayer Closest()
    {
        LocalPlayer closest = null;
        // Starting from the squared reach keeps out anyone 7 or more units away without a square
        // root.
        float best = ThanksReach * ThanksReach;
        foreach (var p in _context.Players.All)
        {
            if (p == null || p.Dialogue.IsOpen || p.Activity.IsOpen) continue;
            float d = (p.transform.position - transform.position).sqrMagnitude;
            if (d < best) { best = d; closest = p; }
        }
        return closest;
    }
}
