using System.Collections.Generic;
using UnityEngine;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Story;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Taking what was asked for back to the missioner.
    /// </summary>
    public static class MissionCarry
    {
        static readonly HandSide[] Sides = { HandSide.Left, HandSide.Right };

        /// <summary>
        /// Empty both hands and return the carried things the open mission wants.
        /// Anything else is simply let go of - it is not what is being asked for.
        /// </summary>
        public static List<Grabbable> LetGo(GameContext context, DralaRia.Game.Interaction.PlayerHands hands)
        {
            List<Grabbable> given = new List<Grabbable>();
            if (hands == null) return given;
            foreach (HandSide side in Sides)
            {
                // Held is read before ReleaseAll, which empties the hands.
                Grabbable thing = hands.Held(side);
                // Both hands can hold the same object - resolve it once, or a
                // two-handed item comes back twice and is counted twice.
                if (thing != null && thing.Body != null && !given.Contains(thing) && IsWanted(context, thing)) given.Add(thing);
            }
            hands.ReleaseAll();
            return given;
        }

        public static void PutDown(List<Grabbable> things, Vector3 at, Quaternion facing)
        {
            for (int i = 0; i < things.Count; i++)
            {
                Rigidbody body = things[i] != null ? things[i].Body : null;
                if (body == null) continue;
                // Unparented with world position kept, so the placement below is in world space.
                things[i].transform.SetParent(null, true);
                // Items are spread 0.6 apart, centred: three items sit at -0.6, 0 and 0.6
                // sideways, 1.2 ahead and 0.6 up.
                Vector3 place = at + facing * new Vector3((i - (things.Count - 1) / 2f) * 0.6f, 0.6f, 1.2f);
                body.transform.SetPositionAndRotation(place, facing);
                // Both the transform and the body are set so the new pose holds even before
                // physics syncs the transform.
                body.position = place;
                body.rotation = facing;
                DralaRia.Game.PhysicsTools.PhysicsCompat.SetVelocity(body, Vector3.zero);
                body.angularVelocity = Vector3.zero;
            }
        }

        static bool IsWanted(GameContext context, Grabbable thing)
        {
            // An item with no id is never wanted; -1 is passed through to Accepts as it stands.
            return !string.IsNullOrEmpty(thing.InteractableId)
                   && context.Story.Progress.Missions.Accepts(MissionBridge.SignalFor("deliver", thing.InteractableId), -1);
        }
    }
}
