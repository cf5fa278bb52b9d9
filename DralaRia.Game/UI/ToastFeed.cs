/*
 * Shows short messages one at a time, each for a set duration, queuing the rest in order. Push
 * skips empty text and text already shown or waiting; Tick, given the current time, swaps in the
 * next message once the current one expires.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed class ToastFeed
    {
        private readonly Queue<(string text, string icon)> _pending = new Queue<(string, string)>();
        private float _shownUntil;

        public string Current { get; private set; }
        public string CurrentIcon { get; private set; }
        public float ShownAt { get; private set; }

        public float ShownUntil => _shownUntil;

        public void Push(string text, string icon = null)
        {
            if (string.IsNullOrEmpty(text) || text == Current) return;

            foreach ((string waiting, _) in _pending) if (waiting == text) return;
            _pending.Enqueue((text, icon));
        }

        public void Tick(float now, float duration = 3.5f)
        {
            // The current message stays until its end time.
            if (Current != null && now < _shownUntil) return;

            if (_pending.Count > 0)
            {
                (string text, string icon) = _pending.Dequeue();
                Current = text;
                CurrentIcon = icon;
            }
            else
            {
                Current = null;
                CurrentIcon = null;
            }

            // With nothing left, ShownAt and ShownUntil keep their last values.
            if (Current == null) return;
            ShownAt = now;
            _shownUntil = now + duration;
        }
    }
}
