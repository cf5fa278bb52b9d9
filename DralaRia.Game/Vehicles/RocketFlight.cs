/*
 * Runs a rocket ride as a small stage machine on a kinematic body. Jump, called through the seat,
 * starts the countdown and holds the rider in place. FixedUpdate advances the stages and moves the
 * body straight up and down above the pad. Update handles the engine roar, the flame flicker and
 * the parachute sway. Init must run first: until it sets the body, FixedUpdate does nothing.
 * Landing snaps the rocket back onto the pad and releases the seat.
 */
using UnityEngine;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;

namespace DralaRia.Game.Vehicles
{
    /// <summary>
    /// The rocket ride: count down, light, climb to the top, pause, and drop back under a parachute.
    /// The shell is one kinematic body.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class RocketFlight : MonoBehaviour, ISeatControl
    {
        public const float Height = 200f;
        private const float Countdown = 3f;
        private const float Thrust = 12f;
        private const float ClimbSpeed = 40f;
        private const float TopPause = 3f;
        private const float FallSpeed = 10f;
        private const float LandSpeed = 2.5f;

        private enum Stage { Ground, Counting, Climbing, Top, Falling }

        public bool Flying => _stage != Stage.Ground;

        private GameContext _context;
        private Seat _seat;
        private Rigidbody _body;
        private Transform _flame;
        private Transform _chute;
        private Sounds.SoundLibrary _sounds;
        private Sounds.LoopingSound _roar;
        /// <summary>
        /// This is the launch point, captured in Init. Every move keeps x and z here and measures
        /// height from here.
        /// </summary>
        private Vector3 _pad;

        private Stage _stage = Stage.Ground;
        private float _timer;
        private float _speed;
        /// <summary>
        /// Holds the last countdown number shown, so each number is announced only once.
        /// </summary>
        private int _lastCount;

        public void Init(GameContext context, Seat seat, Transform flame, Transform chute, Sounds.SoundLibrary sounds)
        {
            _context = context;
            _seat = seat;
            _flame = flame;
            _chute = chute;
            _sounds = sounds;
            _body = GetComponent<Rigidbody>();
            _body.isKinematic = true;
            _body.interpolation = RigidbodyInterpolation.Interpolate;
            _pad = transform.position;
            if (_flame != null) _flame.gameObject.SetActive(false);
            if (_chute != null) _chute.gameObject.SetActive(false);
            if (sounds != null)
            {
                _roar = sounds.Attach("vehicle.engine.truck", gameObject);
                // This uses the same Set call as Update, with a first argument of 0 as when the
                // engine is unlit.
                _roar?.Set(0f, 1f);
            }
        }

        /// <summary>
        /// Enter, Drive and Exit do nothing, so steering input has no effect and only Jump starts
        /// the ride.
        /// </summary>
        public void Enter() { }

        public void Drive(PlayerInputFrame frame, float dt) { }

        public void Exit() { }

        public bool Jump()
        {
            // This returns true even mid-flight, so the jump is always consumed while seated.
            if (_stage != Stage.Ground) return true;
            _stage = Stage.Counting;
            _timer = Countdown;
            _lastCount = 0;
            // A held seat makes Seat.Interact ignore the rider's attempt to stand, until landing
            // clears the hold.
            _seat.Held = true;
            return true;
        }

        private void Toast(string key, string icon = "star") => _context?.Players.ToastAll(_context.Text.Get(key), icon);

        private void FixedUpdate()
        {
            if (_body == null || _stage == Stage.Ground) return;

            float dt = Time.fixedDeltaTime;
            float rise = transform.position.y - _pad.y;

            switch (_stage)
            {
                case Stage.Counting:
                    _timer -= dt;
                    // Rounding up shows 3, then 2, then 1. For example, a timer of 2.98 reads 3.
                    // Zero is never shown, because the launch branch takes over at that point.
                    int count = Mathf.CeilToInt(_timer);
                    if (count != _lastCount && count > 0)
                    {
                        _lastCount = count;
                        _context?.Players.ToastAll(count.ToString(), "clock");
                        _sounds?.Play("ui.countdown", transform.position, 1f, 1f);
                    }
                    if (_timer <= 0f)
                    {
                        _stage = Stage.Climbing;
                        _speed = 0f;
                        if (_flame != null) _flame.gameObject.SetActive(true);
                        _sounds?.Play("ui.countdown_go", transform.position, 1f, 1f);
                        Toast("toast.rocket_launch");
                    }
                    break;

                case Stage.Climbing:
                    // Speed is the smallest of three values: speed that builds by Thrust each
                    // second, the ClimbSpeed cap, and a braking curve that slows the rocket at 12
                    // per second² to arrive at the top. For example, with 50 m left the curve
                    // gives √1200 + 0.5 ≈ 35.1, which is under the cap of 40.
                    _speed = Mathf.Min(_speed + Thrust * dt, ClimbSpeed, Mathf.Sqrt(2f * 12f * Mathf.Max(0f, Height - rise)) + 0.5f);
                    if (rise >= Height - 0.5f)
                    {
                        _stage = Stage.Top;
                        _timer = TopPause;
                        _speed = 0f;
                        if (_flame != null) _flame.gameObject.SetActive(false);
                        Toast("toast.rocket_top");
                    }
                    break;

                case Stage.Top:
                    _timer -= dt;
                    if (_timer <= 0f)
                    {
                        _stage = Stage.Falling;
                        if (_chute != null) _chute.gameObject.SetActive(true);
                    }
                    break;

                case Stage.Falling:
                    // Descent speed is FallSpeed from 20 m up and eases down to LandSpeed at the
                    // pad. For example, at 10 m the blend is 0.5, which gives 6.25 downward.
                    _speed = -Mathf.Lerp(LandSpeed, FallSpeed, Mathf.Clamp01(rise / 20f));
                    // If the next step would pass the pad, the rocket snaps onto it and returns
                    // early, so the move at the end of the method cannot push it below ground.
                    if (rise + _speed * dt <= 0f)
                    {
                        _body.MovePosition(_pad);
                        _stage = Stage.Ground;
                        _speed = 0f;
                        _seat.Held = false;
                        if (_chute != null) _chute.gameObject.SetActive(false);
                        Toast("toast.rocket_landed");
                        return;
                    }
                    break;
            }

            if (_stage == Stage.Counting) return;
            // During the Top stage the speed is zero, so the rocket hovers in place.
            _body.MovePosition(new Vector3(_pad.x, transform.position.y + _speed * dt, _pad.z));
        }

        private void Update()
        {
            bool lit = _stage == Stage.Climbing;
            if (_roar != null)
                _roar.Set(lit ? 0.9f : 0f, 0.45f);
            if (lit && _flame != null)
                _flame.localScale = new Vector3(1f, 0.85f + (Mathf.PerlinNoise(Time.time * 18f, 0f) * 0.4f), 1f);
            if (_chute != null && _stage == Stage.Falling)
                _chute.localRotation = Quaternion.Euler(Mathf.Sin(Time.time * 1.3f) * 4f, 0f, Mathf.Cos(Time.time * 1.1f) * 4f);
        }
    }
}
