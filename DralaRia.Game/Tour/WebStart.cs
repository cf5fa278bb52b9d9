using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Intro;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;
using UnityEngine;

namespace DralaRia.Game.Tour
{
    /// <summary>A deployed game starts the way you opened it: «…/?go=place» puts the first player
    /// at that place on the map, «…/?act=activity» opens that activity, and «…/?go=proves» puts
    /// the player at the test station. Places are matched by id, exactly first and then by
    /// containing the asked text. No query, nothing happens.</summary>
    public sealed class WebStart : MonoBehaviour
    {
        private string _place;
        private string _activity;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void StartIfAsked()
        {
            // «…/index.html?lvl=N» starts the minigames at level N.
            if (int.TryParse(Query(Application.absoluteURL, "lvl"), out int level) && level > 0)
            {
                RunPlan.TestLevel = level;
                Debug.Log($"WebStart: minigames start at level {level}");
            }

            string place = Query(Application.absoluteURL, "go");
            string activity = Query(Application.absoluteURL, "act");
            if (string.IsNullOrEmpty(place) && string.IsNullOrEmpty(activity)) return;

            var go = new GameObject("WebStart");
            DontDestroyOnLoad(go);
            WebStart web = go.AddComponent<WebStart>();
            web._place = place;
            web._activity = activity;
        }

        /// <summary>The unescaped value of one key in the query string of an address, an empty
        /// string for a key without a value, or null when the key is not there.</summary>
        public static string Query(string address, string key)
        {
            // A null or empty address, or one without '?', means there is no query at all. The
            // fragment after '#' is never read.
            if (string.IsNullOrEmpty(address)) return null;
            int start = address.IndexOf('?');
            if (start < 0) return null;
            int fragment = address.IndexOf('#', start);
            string query = fragment < 0 ? address.Substring(start + 1) : address.Substring(start + 1, fragment - start - 1);
            foreach (string pair in query.Split('&'))
            {
                int equals = pair.IndexOf('=');
                // Key names are compared ignoring case. '+' becomes a space only in values, not in
                // names, and the first pair with the key wins.
                string name = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                if (string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                    return equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
            }
            return null;
        }

        private IEnumerator Start()
        {
            // A link should just arrive, so the intro is skipped first.
            IntroDirector intro = null;
            // Waits up to 30 seconds of real time for the intro to appear; with no intro by then,
            // the tour goes on without skipping anything.
            for (float waited = 0f; waited < 30f && intro == null; waited += Time.unscaledDeltaTime)
            {
                intro = FindAnyObjectByType<IntroDirector>();
                if (intro == null) yield return null;
            }
            if (intro != null)
            {
                // One real-time second lets the intro settle before it is skipped.
                yield return new WaitForSecondsRealtime(1f);
                intro.SkipForTour();
            }

            LocalCoop coop = null;
            // Waits up to 60 seconds until the first player has a map with places. On timeout the
            // loop just ends, and the checks below decide what happens next.
            for (float waited = 0f; waited < 60f; waited += Time.unscaledDeltaTime)
            {
                coop = FindAnyObjectByType<LocalCoop>();
                PlayerRig first = coop != null ? coop.FirstPlayer : null;
                WorldMaps worldMaps = first != null && first.Interactor != null && first.Interactor.Context != null
                    ? first.Interactor.Context.Maps : null;
                if (worldMaps != null && worldMaps.Places.Count > 0) break;
                yield return null;
            }
            // Two more real-time seconds pass after the map appears, before anything moves the
            // player.
            yield return new WaitForSecondsRealtime(2f);

            PlayerRig player = coop != null ? coop.FirstPlayer : null;
            WorldMaps maps = player != null && player.Interactor != null && player.Interactor.Context != null
                ? player.Interactor.Context.Maps : null;
            IReadOnlyList<MapPlace> places = maps != null ? maps.Places : null;

            // With only ?act= given there is no place to go, so the activity opens wherever the
            // player already stands.
            if (string.IsNullOrEmpty(_place))
            {
                yield return OpenActivity(player);
                yield break;
            }
            if (player == null || places == null)
            {
                Debug.LogWarning($"WebStart: no player or map to go to «{_place}»");
                yield break;
            }

            // «test», «proves» and «pruebas» all ask for the test station.
            string wanted = _place.Trim().ToLowerInvariant();
            // The test station is a station in the scene, not a map place, so these words never
            // reach the place search.
            if (wanted == "test" || wanted == "proves" || wanted == "pruebas")
            {
                TestStation station = FindAnyObjectByType<TestStation>();
                if (station == null)
                {
                    Debug.LogWarning("WebStart: no test station");
                    yield break;
                }
                // The player stands 1.8 units in front of the station, facing it. When the
                // flattened facing is about zero, the player faces world forward.
                Vector3 stand = station.transform.position + station.transform.forward * 1.8f;
                Vector3 face = station.transform.position - stand;
                face.y = 0f;
                player.Motor.Teleport(ClearSpotNear(stand), Quaternion.LookRotation(face.sqrMagnitude > 0.01f ? face.normalized : Vector3.forward, Vector3.up));
                yield return new WaitForSecondsRealtime(1f);
                // The station is used once the teleport has had a real-time second to settle.
                if (player.Interactor != null) station.Interact(player.Interactor);
                Debug.Log($"WebStart: at the test station");
                Destroy(gameObject);
                yield break;
            }
            // Exact id matches come first and containing matches after them. An exact match also
            // contains the text, so it appears twice, but only the first entry is used.
            List<MapPlace> matches = places
                .Where(p => p.Id != null && p.Id.ToLowerInvariant() == wanted)
                .Concat(places.Where(p => p.Id != null && p.Id.ToLowerInvariant().Contains(wanted)))
                .ToList();
            if (matches.Count == 0)
            {
                Debug.LogWarning($"WebStart: no place «{_place}». Places: {string.Join(", ", places.Select(p => p.Id))}");
                yield break;
            }
            MapPlace here = matches[0];
            Vector3 stand2 = ClearSpotNear(here.Position);
            // When the clear spot is right on the pin, the facing falls back to pointing from the
            // world origin toward the pin. If that is also about zero, the heading is identity.
            Vector3 look = here.Position - stand2; look.y = 0f;
            if (look.sqrMagnitude < 0.01f) look = here.Position - Vector3.zero;
            look.y = 0f;
            Quaternion heading = look.sqrMagnitude > 0.01f ? Quaternion.LookRotation(look.normalized, Vector3.up) : Quaternion.identity;
            player.Motor.Teleport(stand2, heading);
            Debug.Log($"WebStart: at «{here.Id}»");

            yield return OpenActivity(player);
        }

        /// <summary>Once at the place, also play the activity asked for with ?act=, found by its id
        /// or its spot, exactly first and then by containing the asked text. A place with several
        /// game boards has no one answer to «go here», so the activity is named.</summary>
        private IEnumerator OpenActivity(PlayerRig player)
        {
            // Every path through here ends by destroying this object, whether the activity opened
            // or not.
            if (!string.IsNullOrEmpty(_activity) && player != null && player.Local != null
                && player.Interactor != null && player.Interactor.Context != null)
            {
                yield return new WaitForSecondsRealtime(1f);
                GameContext context = player.Interactor.Context;
                string wanted = _activity.Trim().ToLowerInvariant();
                List<ActivityDefinition> activities = context.Activities.Catalog.All
                    .Where(a => a != null && !string.IsNullOrEmpty(a.Spot)).ToList();
                // Only activities with a spot count. Any exact id or spot match wins over a
                // containing match, and catalog order breaks ties.
                ActivityDefinition wished = activities.FirstOrDefault(a =>
                        a.Id.ToLowerInvariant() == wanted || a.Spot.ToLowerInvariant() == wanted)
                    ?? activities.FirstOrDefault(a =>
                        a.Id.ToLowerInvariant().Contains(wanted) || a.Spot.ToLowerInvariant().Contains(wanted));
                if (wished == null)
                    Debug.LogWarning($"WebStart: no activity «{_activity}». Activities: {string.Join(", ", activities.Select(a => a.Id))}");
                // Play it as the player at its own spot — the real path, not a shortcut.
                else if (!context.Activities.Start(wished.Spot, player.Local))
                    Debug.LogWarning($"WebStart: «{wished.Id}» did not open (its game is not known)");
                else
                    Debug.Log($"WebStart: playing «{wished.Id}»");
            }
            Destroy(gameObject);
        }

        /// <summary>A spot with room to stand, nearest first in rings out from the pin: a pin may
        /// sit on furniture or in a wall, so each candidate is dropped to the floor below it and
        /// checked for a free capsule.</summary>
        private static Vector3 ClearSpotNear(Vector3 spot)
        {
            // A pin with no floor under it may lie inside raised land (an island's sits 2 below
            // the island's centre): it is lifted to the lowest floor above it.
            if (!Physics.Raycast(spot + Vector3.up * 2.5f, Vector3.down, 6f, ~0, QueryTriggerInteraction.Ignore))
                spot.y = Physics.RaycastAll(spot + Vector3.up * 100f, Vector3.down, 100f, ~0, QueryTriggerInteraction.Ignore).Select(h => h.point.y).DefaultIfEmpty(spot.y).Min();
            // Rings are 0, 3, 5, 7, 10 and 14 units out. Ring 0 tests only the pin, and each other
            // ring tests 12 points 30 degrees apart, starting on -z.
            foreach (float ring in new[] { 0f, 3f, 5f, 7f, 10f, 14f })
            {
                int steps = ring <= 0f ? 1 : 12;
                for (int i = 0; i < steps; i++)
                {
                    float angle = i * Mathf.PI * 2f / steps;
                    Vector3 stand = spot + new Vector3(Mathf.Sin(angle), 0f, -Mathf.Cos(angle)) * ring;
                    // On the floor at the spot, or on the floor where the spot parked on furniture.
                    if (Physics.Raycast(stand + Vector3.up * 2.5f, Vector3.down, out RaycastHit hit, 6f, ~0, QueryTriggerInteraction.Ignore))
                    {
                        // Off the pin, a floor more than 0.4 above the pin is skipped, because the
                        // player would land on top of something.
                        if (ring > 0f && hit.point.y > spot.y + 0.4f) continue; // a roof or a shelf
                        stand.y = hit.point.y;
                    }
                    // The capsule has radius 0.3 and runs from 0.7 to 1.7 above the floor, so low
                    // clutter under 0.4 does not block it. The returned spot is lifted 0.3 above
                    // the floor.
                    if (!Physics.CheckCapsule(stand + Vector3.up * 0.7f, stand + Vector3.up * 1.7f, 0.3f, ~0, QueryTriggerInteraction.Ignore))
                        return stand + Vector3.up * 0.3f;
                }
            }
            // Boxed in: stand on the pin itself.
            return spot + Vector3.up;
        }
    }
}
