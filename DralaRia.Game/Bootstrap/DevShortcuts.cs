using DralaRia.Core.Events;
using DralaRia.Game.World;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>
    /// Developer aids for testing a build: keyboard shortcuts, only in development builds. F7 steps the graphics
    /// level, F8 finishes the step of the followed mission, F9 skips three hours ahead, F10 sends out all prize
    /// rides.
    /// </summary>
    public sealed class DevShortcuts : MonoBehaviour
    {
        private GameContext _context;

        public void Init(GameContext context)
        {
            _context = context;
            // A release build keeps this behaviour switched off.
            enabled = Debug.isDebugBuild;
        }

        private void Update()
        {
            // Init has not run yet, so there is no game to act on.
            if (_context == null) return;
            // Each key is checked separately, so several shortcuts pressed in one frame all take
            // effect in this order.
            if (SkipPressed()) SkipStep();
            if (LaterPressed()) Later();
            if (GraphicsPressed()) Graphics();
            if (RidesPressed()) Rides();
        }

        private static bool RidesPressed()
        {
            // Keyboard.current is null when no keyboard is connected, so every key check tests it
            // first.
            return Keyboard.current != null && Keyboard.current.f10Key.wasPressedThisFrame;
        }

        private void Rides()
        {
            // The flag is only set here; whatever reads it decides when the rides go out.
            _context.TryAllRides = true;
            _context.Log.Info("Dev: all prize rides out");
            _context.Players.ToastAll(_context.Text.Get("dev.rides_out"));
        }

        private static bool GraphicsPressed()
        {
            return Keyboard.current != null && Keyboard.current.f7Key.wasPressedThisFrame;
        }

        // Step the graphics level by hand and remember it (debug builds only, F7).
        private void Graphics()
        {
            GraphicsLevel next = GraphicsQuality.Next();
            GraphicsQuality.Choose(next);
            // Any level other than Medium or Low is named as high.
            string name = next == GraphicsLevel.Medium ? "graphics.medium"
                : next == GraphicsLevel.Low ? "graphics.low" : "graphics.high";
            _context.Log.Info("Dev: graphics " + next);
            _context.Players.ToastAll(_context.Text.Format("dev.graphics", _context.Text.Get(name)));
        }

        private static bool LaterPressed()
        {
            return Keyboard.current != null && Keyboard.current.f9Key.wasPressedThisFrame;
        }

        private void Later()
        {
            var clock = _context.Story.Progress.Clock;
            clock.HurryTo(clock.Hour + 3f);
            // The hour shown is computed from the clock after HurryTo, so it adds three to an hour
            // that may already have moved. It wraps past midnight: hour 22.5 gives (int)25.5 % 24
            // = 1, shown as "01:00".
            _context.Players.ToastAll(_context.Text.Format("dev.hours_skipped", ((int)(clock.Hour + 3f) % 24).ToString("00") + ":00"));
        }

        private static bool SkipPressed()
        {
            return Keyboard.current != null && Keyboard.current.f8Key.wasPressedThisFrame;
        }

        private void SkipStep()
        {
            var tracker = _context.Story.Progress.Missions;
            string mission = tracker.FollowedMission();
            // With no followed mission, F8 does nothing.
            if (mission == null) return;
            foreach (var objective in tracker.ActiveObjectives(mission))
            {
                // Only what is still missing is signalled: needing 5 with 2 done sends 3.
                int needed = objective.RequiredCount - tracker.GetProgress(mission, objective.Id);
                _context.Log.Info("Dev: skipping " + mission + "/" + objective.Id);
                _context.Players.ToastAll(_context.Text.Get("dev.step_skipped"));
                // Signal the remaining count so the first active objective completes.
                tracker.Signal(new Missions.Runtime.MissionSignal(objective.Type, objective.Target, needed));
                // Only the first active objective is skipped per press; later ones need further
                // presses.
                return;
            }
        }
    }
}
