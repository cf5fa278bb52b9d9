using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// One shared clock for things that only need checking a few times a second: each registered check
    /// runs about once every <see cref="CheckEvery"/> seconds, spread over the frames. A lost frame is
    /// forgiven rather than repaid. It also turns the spinners every frame.
    /// </summary>
    public sealed class WorldTicks : MonoBehaviour
    {
        /// <summary>How often each check runs, in seconds.</summary>
        public const float CheckEvery = 0.25f;

        /// <summary>
        /// Static, so the checks outlive scenes along with the DontDestroyOnLoad host.
        /// </summary>
        private static readonly List<ISlowCheck> Checks = new List<ISlowCheck>();
        private static WorldTicks _host;
        private static int _next;
        private static float _owed;

        public static void Add(ISlowCheck check)
        {
            Ensure();
            Checks.Add(check);
        }

        public static void Remove(ISlowCheck check)
        {
            int index = Checks.IndexOf(check);
            if (index < 0)
            {
                return;
            }

            int last = Checks.Count - 1;
            // The last check is moved into the gap, which changes the order but keeps removal
            // quick.
            Checks[index] = Checks[last];
            Checks.RemoveAt(last);
        }

        internal static void Ensure()
        {
            // Outside play mode no host is made, so added checks wait until one is.
            if (_host != null || !Application.isPlaying)
            {
                return;
            }

            var go = new GameObject("WorldTicks");
            DontDestroyOnLoad(go);
            _host = go.AddComponent<WorldTicks>();
        }

        private void Update()
        {
            Spinner.TurnAll(Time.deltaTime, Time.time);

            if (Checks.Count == 0)
            {
                return;
            }

            // With 8 checks over 0.25 s, a 60 fps frame owes 8 × 0.0167 / 0.25 ≈ 0.53 checks, so
            // about one every other frame.
            _owed += Checks.Count * Time.deltaTime / CheckEvery;
            // At most one full pass runs in a frame, and only the whole part of the debt is paid.
            int spin = Mathf.Min((int)_owed, Checks.Count);
            _owed -= spin;

            // Never more owed than one full pass — a hitch must not repay itself as a burst of checks.
            if (_owed > Checks.Count)
            {
                _owed = Checks.Count;
            }

            for (int i = 0; i < spin && Checks.Count > 0; i++)
            {
                if (_next >= Checks.Count)
                {
                    _next = 0;
                }

                ISlowCheck check = Checks[_next++];
                // Destroyed Unity objects compare equal to null even though the reference is not
                // null.
                if (check == null || (check is Object o && o == null))
                {
                    // Removing moves later checks down one place, so the next one in line may be
                    // skipped this pass.
                    Checks.Remove(check);
                    continue;
                }

                check.Check();
            }
        }
    }
}
