using System;
using System.Collections.Generic;
using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// The time traveller's wristwatch: four digit faces and an era, turned or typed,
    /// and confirmed to travel to the year they show.
    /// </summary>
    public sealed class TimeDial
    {
        /// <summary>
        /// The selection index of the era face, just past the four digits.
        /// </summary>
        public const int EraPlace = 4;

        Action<int> _travel;
        Func<string, string> _wordFor;

        public bool IsOpen => _travel != null;

        /// <summary>
        /// Where the watch is shown. Cleared on close.
        /// </summary>
        public Transform Anchor { get; private set; }

        /// <summary>
        /// The trips offered while the watch is open.
        /// </summary>
        public IReadOnlyList<TimeTrip> Trips { get; private set; }

        /// <summary>
        /// The index of the face being set - 0 the thousands down to 3 the ones, and
        /// EraPlace the era.
        /// </summary>
        public int Selected { get; private set; }

        readonly int[] _digits = new int[4];

        public TimeEra Era { get; private set; }

        public bool BeforeChrist => Era == TimeEra.BeforeChrist;

        /// <summary>
        /// The year the four faces and the era show.
        /// </summary>
        public int Year => TimeYears.Compose(
            _digits[0] * 1000 + _digits[1] * 100 + _digits[2] * 10 + _digits[3], Era);

        public int Digit(int index) => _digits[index];

        /// <summary>
        /// The word the caller keeps for a pair, or null when there is none.
        /// </summary>
        public string WordFor(string pair) => _wordFor?.Invoke(pair);

        /// <summary>
        /// Opens the watch on the given year.
        /// </summary>
        public void Open(Transform anchor, IReadOnlyList<TimeTrip> trips,
            Func<string, string> wordFor, int startYear, Action<int> travel)
        {
            Anchor = anchor;
            Trips = trips;
            _wordFor = wordFor;
            _travel = travel;
            SetYear(startYear);
            // Opens on the tens digit.
            Selected = 2;
        }

        public void Close()
        {
            _travel = null;
            Anchor = null;
        }

        public void MoveSelection(int step)
        {
            Selected = Mathf.Clamp(Selected + step, 0, EraPlace);
        }

        /// <summary>
        /// One click of the selected face: a digit wraps round 0-9 without carrying,
        /// and the era face steps through the three eras.
        /// </summary>
        public void Turn(int step)
        {
            if (Selected == EraPlace)
            {
                // Adding 2 mod 3 steps back one, so a negative step goes through the eras in
                // reverse order.
                Era = (TimeEra)(((int)Era + (step >= 0 ? 1 : 2)) % 3);
                return;
            }
            // Adding 10 keeps the sum positive for steps down to -10; 0 turned by -1 gives 9.
            _digits[Selected] = (_digits[Selected] + step + 10) % 10;
        }

        /// <summary>
        /// One key's digit onto the face being typed, which carries on to the next.
        /// </summary>
        public void Type(int digit)
        {
            // Typing on the era face starts again at the thousands.
            if (Selected == EraPlace) Selected = 0;
            _digits[Selected] = Mathf.Clamp(digit, 0, 9);
            // The ones face stays selected, so further digits keep overwriting it.
            if (Selected < _digits.Length - 1) Selected++;
        }

        public void Confirm()
        {
            _travel?.Invoke(Year);
        }

        // The time the watch last refused a year.
        public float RefusedAt { get; private set; } = -10f;

        public void Refuse() => RefusedAt = Time.time;

        void SetYear(int year)
        {
            Era = TimeYears.EraOf(year);
            // Years beyond four digits are clamped to 9999; 753 fills the faces as 0, 7, 5, 3.
            year = Mathf.Clamp(TimeYears.Amount(year), 0, 9999);
            for (int place = 3; place >= 0; place--)
            {
                _digits[place] = year % 10;
                year /= 10;
            }
        }
    }
}
