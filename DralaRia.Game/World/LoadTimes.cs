/*
 * Totals elapsed time per named build step. Measure returns a struct whose Dispose adds the time
 * since its creation to a static total for that name and bumps its call count. Report lists the
 * slowest names and then clears the totals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Wall-clock accounting per build step, so a slow boot names the step
    /// that takes the time rather than just saying something is slow.
    /// </summary>
    public static class LoadTimes
    {
        /// <summary>
        /// Repeated names add up, so a step measured three times shows its summed seconds and a
        /// count of 3.
        /// </summary>
        private static readonly Dictionary<string, (double Seconds, int Count)> Totals = new();

        public static Scope Measure(string name) => new(name);

        private static void Add(string name, double seconds)
        {
            // On a miss, current is default (0, 0), so the first call stores (seconds, 1).
            Totals.TryGetValue(name, out var current);
            Totals[name] = (current.Seconds + seconds, current.Count + 1);
        }

        public static string Report(int top)
        {
            // Sorted by total seconds, each entry reads like "Terrain 1.2 s in 3".
            var lines = Totals.OrderByDescending(t => t.Value.Seconds).Take(top)
                .Select(t => $"{t.Key} {t.Value.Seconds:0.0} s in {t.Value.Count}");
            var report = string.Join(", ", lines);
            // Clearing here means each report covers only the measurements since the previous
            // report.
            Totals.Clear();
            return report;
        }

        public readonly struct Scope : IDisposable
        {
            private readonly string _name;
            private readonly long _start;

            public Scope(string name)
            {
                _name = name;
                _start = Stopwatch.GetTimestamp();
            }

            public void Dispose()
            {
                // Timestamp ticks divided by Frequency give seconds.
                var seconds = (Stopwatch.GetTimestamp() - _start) / (double)Stopwatch.Frequency;
                Add(_name, seconds);
            }
        }
    }
}
