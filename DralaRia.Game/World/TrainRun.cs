/*
 * Moves a chain of carriages along a rail path on a timetable derived only from the physics clock
 * and a phase offset. Init turns the stops into legs, each made of a station dwell followed by a
 * run whose duration comes from a trapezoid speed profile, and sums them into one period. On every
 * physics tick, Front maps the clock to a front distance and a dwelling stop. Place then positions
 * each car and turns the wheels. FixedUpdate notices arrivals and departures, locks seats while
 * the train moves, and pushes players off the track ahead.
 */
using System;
using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.Sounds;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>One coupled chain of carriages that sets off, accelerates towards line speed, runs gently, slows down for
    /// the next station and waits there — a whole corridor with one timetable, like a real local line. The train is
    /// animated from the clock, never a live physics vehicle, so it keeps its schedule on every client.</summary>
    public sealed class TrainRun : MonoBehaviour
    {
        /// <summary>
        /// Acceleration, in metres per second squared, is used both for speeding up and for
        /// braking. Clearance is how far ahead of the nose, in metres, players are moved aside.
        /// </summary>
        const float Acceleration = 0.9f, Clearance = 7;
        GameContext _context; RailPath _path; Stop[] _stops; Car[] _cars; Seat[] _seats; Transform[] _wheels;
        /// <summary>
        /// Parallel per-leg arrays: the front distance at the start and end of the leg, the leg's
        /// start time within the period, and the run time, which excludes the dwell.
        /// </summary>
        float _wheelRadius, _speed, _wait, _phase, _length; float[] _from, _to, _starts, _runs; float _period;
        /// <summary>
        /// _waitingAt is the stop index being dwelt at, or -1 while moving. _front is the last
        /// placed front distance, which gives the step taken each tick.
        /// </summary>
        LoopingSound _chuff; int _waitingAt = -1; float _front;
        /// <summary>
        /// Time each player was last warned, used to space out the warnings.
        /// </summary>
        readonly Dictionary<LocalPlayer, float> _warned = new();
        public Action<int> Arrived { get; set; }
        public bool Moving { get; private set; }
        public float Period => _period;

        public sealed class Car
        {
            public Rigidbody Body;
            /// <summary>
            /// Distance along the path by which this car trails the train's front.
            /// </summary>
            public float Behind;
        }

        public struct Stop
        {
            public float Front;
            public string Arrival;
        }

        public void Init(GameContext context, RailPath path, Stop[] stops, Car[] cars, Seat[] seats, Transform[] wheels, float wheelRadius,
            float speed, float wait, float phase)
        {
            _context = context; _path = path; _stops = stops; _cars = cars; _seats = seats; _wheels = wheels;
            _wheelRadius = Mathf.Max(0.1f, wheelRadius); _speed = speed; _wait = wait; _phase = phase;
            // _length becomes the largest Behind plus 4, approximating the nose-to-tail span used
            // when clearing the track behind a reversing train.
            foreach (var car in cars) _length = Mathf.Max(_length, car.Behind + 4);
            // From the depot to a terminus and straight back, broken only by short station dwells; a loop runs
            // stop-to-stop around the lane for ever.
            var legs = path.Loop ? stops.Length : 2;
            _from = new float[legs]; _to = new float[legs]; _starts = new float[legs]; _runs = new float[legs];
            for (var leg = 0; leg < legs; leg++)
            {
                _from[leg] = stops[leg].Front;
                // Off the loop, leg 0 runs from stops[0] to stops[1] and leg 1 runs back, so only
                // the first two stops are used, and each leg's index equals the stop it dwells at.
                _to[leg] = path.Loop ? stops[(leg + 1) % stops.Length].Front : stops[1 - leg].Front;
                // On a loop of length 200, a leg from a stop at 180 to one at 20 becomes 180 to
                // 220, so every leg runs forwards.
                if (path.Loop && _to[leg] <= _from[leg]) _to[leg] += path.Length;
                _runs[leg] = RunTime(Mathf.Abs(_to[leg] - _from[leg]));
                _starts[leg] = _period;
                // Example with two legs, a 10 s wait and runs of 23.3 s each: the starts are 0 and
                // 33.3, and the period is 66.7 s.
                _period += _wait + _runs[leg];
            }
            if (context?.Sound is not null)
            {
                _chuff = context.Sound.Attach("vehicle.engine.truck", gameObject);
                _chuff?.Set(0, 1);
            }
            // Passing step 0 makes Place snap the cars into position rather than interpolate
            // towards it.
            var start = Front(Clock());
            _waitingAt = start.Stop;
            Place(start, 0);
            if (_waitingAt >= 0) Arrived?.Invoke(_waitingAt);
        }

        /// <summary>
        /// Wrapping fixedTime plus phase over the period places trains with equal settings
        /// identically. The floor of 1 avoids a zero-length repeat.
        /// </summary>
        float Clock() => Mathf.Repeat(Time.fixedTime + _phase, Mathf.Max(1, _period));

        /// <summary>How long one leg lasts: accelerate gently, cruise at line speed, brake for the stop.</summary>
        float RunTime(float distance)
        {
            var pull = _speed / Acceleration;
            var ramps = _speed * pull / 2;
            // With speed 6: pull is 6.67 s and each ramp is 20 m, so 100 m takes 13.3 + 60/6 =
            // 23.3 s. A 20 m leg never reaches line speed and takes 2·√(20/0.9) ≈ 9.4 s.
            return distance >= 2 * ramps ? 2 * pull + (distance - 2 * ramps) / _speed : 2 * Mathf.Sqrt(distance / Acceleration);
        }

        float Covered(float time, float distance)
        {
            var run = RunTime(distance);
            time = Mathf.Clamp(time, 0, run);
            // On a short leg the peak falls below line speed, so the speed curve is a triangle
            // with no cruise.
            var peak = Mathf.Min(_speed, Acceleration * run / 2);
            var rampTime = peak / Acceleration;
            if (time < rampTime) return Acceleration * time * time / 2;
            var rampDistance = peak * rampTime / 2;
            var cruise = run - 2 * rampTime;
            if (time < rampTime + cruise) return rampDistance + peak * (time - rampTime);
            var remaining = run - time;
            // Braking mirrors the start, measured back from the end of the run.
            return distance - Acceleration * remaining * remaining / 2;
        }

        (float Front, int Stop, bool Backwards) Front(float clock)
        {
            // Scanning from the last leg finds the latest leg that has already started at this
            // clock time.
            for (var leg = _starts.Length - 1; leg >= 0; leg--) if (clock >= _starts[leg])
            {
                var age = clock - _starts[leg];
                var backwards = _to[leg] < _from[leg];
                if (age < _wait) return (_from[leg], leg, backwards);
                var run = Mathf.Abs(_to[leg] - _from[leg]);
                var covered = Covered(age - _wait, run);
                return (_from[leg] + (backwards ? -covered : covered), -1, backwards);
            }
            return (_from[0], 0, false);
        }

        void FixedUpdate()
        {
            if (_path is null || _period <= 0) return;
            var front = Front(Clock());
            var step = front.Front - _front;
            // Wraps the step into ±half the lap, so a jump in front distance from 220 to 20 on a
            // 200 lap counts as 0 rather than -200.
            if (_path.Loop) step = Mathf.Repeat(step + _path.Length / 2, _path.Length) - _path.Length / 2;
            Place(front, step);
            if (front.Stop != _waitingAt)
            {
                if (front.Stop >= 0) Arrive(front.Stop);
                else _context?.Sound?.Play("vehicle.horn.truck", _cars[0].Body.position, 1, 0.75f);
                _waitingAt = front.Stop;
            }
            Moving = front.Stop < 0;
            foreach (var seat in _seats) if (seat != null) seat.Held = Moving;
            if (Moving) ClearTrack(front.Front, front.Backwards);
        }

        void Place((float Front, int Stop, bool Backwards) front, float step)
        {
            _front = front.Front;
            foreach (var car in _cars)
            {
                var pos = front.Front - car.Behind;
                var at = _path.At(pos);
                var rotation = Quaternion.LookRotation(_path.Direction(pos), Vector3.up);
                // A zero step teleports the body and its transform; otherwise MovePosition and
                // MoveRotation interpolate the move.
                if (step == 0) { car.Body.position = at; car.Body.rotation = rotation; car.Body.transform.SetPositionAndRotation(at, rotation); }
                else { car.Body.MovePosition(at); car.Body.MoveRotation(rotation); }
            }
            // Arc length over radius, converted to degrees: a 0.1 m step on a 0.5 m wheel turns it
            // about 11.5°.
            var spin = step / _wheelRadius * Mathf.Rad2Deg;
            if (Mathf.Abs(spin) > 0.0001f) foreach (var wheel in _wheels) if (wheel != null) wheel.Rotate(spin, 0, 0, Space.Self);
            var speed = Mathf.Abs(step) / Mathf.Max(0.0001f, Time.fixedDeltaTime);
            // Both values scale with speed relative to line speed: the first runs from 0 to 0.55
            // and the second from 0.6 to 1.1.
            _chuff?.Set(Mathf.Clamp01(speed / _speed) * 0.55f, 0.6f + 0.5f * Mathf.Clamp01(speed / _speed));
        }

        void Arrive(int stop)
        {
            Arrived?.Invoke(stop);
            if (_context is null) return;
            // The clamp keeps the index within the stops array.
            var sign = _stops[Mathf.Clamp(stop, 0, _stops.Length - 1)].Arrival;
            foreach (var player in _context.Players.All) if (player != null)
            {
                var motor = player.GetComponent<PlayerMotor>();
                // Only players sitting in one of this train's seats get the arrival sign.
                if (motor != null && motor.Seat != null && Array.IndexOf(_seats, motor.Seat) >= 0)
                    player.Toasts.Push(sign, "pin");
            }
        }

        /// <summary>Moves players standing on the track just ahead of the moving train aside and reminds them, at most
        /// every few seconds, to mind the train.</summary>
        void ClearTrack(float front, bool backwards)
        {
            if (_context is null) return;
            // When reversing, the check point lies half a metre past the tail instead of the nose.
            var ahead = backwards ? front - _length - 0.5f : front + 0.5f;
            var axis = _path.At(ahead);
            var along = _path.Direction(ahead) * (backwards ? -1 : 1);
            // A horizontal unit vector perpendicular to the direction of travel.
            var across = new Vector3(-along.z, 0, along.x).normalized;
            foreach (var player in _context.Players.All) if (player != null)
            {
                var motor = player.GetComponent<PlayerMotor>();
                if (motor == null || motor.IsSeated) continue;
                var offset = player.transform.position - axis;
                var ahead2 = Vector3.Dot(offset, along);
                var beside = Vector3.Dot(offset, across);
                // Only players inside a box are affected: from 1 m behind the point to Clearance
                // ahead, within 1.7 m to either side and 2.6 m up or down.
                if (ahead2 < -1 || ahead2 > Clearance || Mathf.Abs(beside) > 1.7f || Mathf.Abs(offset.y) > 2.6f) continue;
                var side = beside >= 0 ? 1 : -1;
                // Moves the player to 2.4 m from the axis on the side they already stand on. For
                // example, beside = 0.5 shifts them 1.9 m. A player exactly on the axis goes to
                // the positive side.
                motor.Teleport(player.transform.position + across * (side * 2.4f - beside), player.transform.rotation);
                if (!_warned.TryGetValue(player, out var last) || Time.time - last >= 6)
                {
                    _warned[player] = Time.time;
                    player.Toasts.Push(_context.Text.Get("train.mind"), "info");
                }
            }
        }
    }

    /// <summary>The locomotive's driver's seat. There is nothing to steer, because the train follows its own
    /// timetable.</summary>
    public sealed class TrainSeat : MonoBehaviour, ISeatControl
    {
        TrainRun _train;
        public void Init(TrainRun train) => _train = train;
        public void Enter() { }
        public void Drive(Controls.PlayerInputFrame frame, float dt) { }
        public void Exit() { }
        /// <summary>
        /// Returns true only while a linked train exists and is moving.
        /// </summary>
        public bool Jump() => _train != null && _train.Moving;
    }
}
