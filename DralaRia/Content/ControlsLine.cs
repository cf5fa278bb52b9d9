using System;

namespace DralaRia.Content
{
    // One line of the controls screen, split into its keys and its action. A line is
    // 'Keys: action'. Where the keys hold a keyboard half and a gamepad half ('W/Up /
    // Left stick') and only one device is in use, only that device's half is kept; with
    // a gamepad alone, an action of two parts separated by ' · ' keeps only the first.
    // A line with no 'Keys: ' part is kept whole.
    public static class ControlsLine
    {
        /// <summary>
        /// Returns false when a line has nothing left to say on this device: keys with no
        /// ' / ' split when no keyboard is in use.
        /// </summary>
        public static bool Split(string line, bool keyboard, bool gamepad, out string keys, out string action)
        {
            keys = null;
            // A null line is treated as empty, so it returns true with keys null and action "".
            action = line ?? string.Empty;

            var colon = action.IndexOf(": ", StringComparison.Ordinal);
            // A colon at position 0 counts as no keys, so ": x" is kept whole.
            if (colon <= 0)
            {
                return true;
            }

            keys = action.Substring(0, colon).TrimEnd();
            action = action.Substring(colon + 2);

            if (keyboard && gamepad)
            {
                return true;
            }

            // Keyboard keys come before ' / ', gamepad keys after it.
            var slash = keys.IndexOf(" / ", StringComparison.Ordinal);
            if (slash < 0)
            {
                // Keys with no " / " are treated as keyboard-only, so the line is dropped when no
                // keyboard is in use.
                return keyboard;
            }

            // The " / " is three characters, so slash+3 starts at the gamepad half: "W/Up / Left
            // stick" gives "Left stick".
            keys = keyboard ? keys.Substring(0, slash) : keys.Substring(slash + 3);

            // On a gamepad alone only the first part of a two-part action is kept.
            var dot = action.IndexOf(" · ", StringComparison.Ordinal);
            // "dot > 0" means an action that begins with " · " is kept whole.
            if (!keyboard && dot > 0)
            {
                action = action.Substring(0, dot);
            }

            return true;
        }
    }
}
