using System;
using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.Interaction;
using DralaRia.Game.World;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// The sea, made real for the player: swimming, tiring, warnings, and the wave that brings anyone
    /// who stays out too long back to the shore. Swim stops at a shallow beach instead of walking up it.
    /// </summary>
    public sealed class Swimmer : MonoBehaviour
    {
        /// <summary>
        /// Swim time limit in seconds, scaled by Stamina. At Stamina 1 the warning comes at 5 s and
        /// the wave at 9 s.
        /// </summary>
        const float Breath               = 9f;      //seconds you can swim before the wave
        const float WarnAt               = 5f;
        const float WaveSpeed            = 7f;
        const float WaveMinSeconds       = 4f;
        const float WaveMaxSeconds       = 9f;
        const float WaveStartDistance    = 30f;     //how far out the wave stands when it fades in
        const float ApproachSeconds      = 3.5f;    //it stands there for a moment — enough to spot it
        const float WaveLead             = 0.9f;    //it is a face of water, so it must start ahead of the swimmer
        const float StartDepth           = 1.1f;
        /// <summary>
        /// Entering the water needs depth over 1.1 but leaving only needs it under 0.9, so bobbing
        /// at the surface does not flick swimming on and off every step.
        /// </summary>
        const float StopDepth            = 0.9f;    //small hysteresis so the surface is easy to find

        Sea _sea;
        PlayerMotor _motor;
        LocalPlayer _local;
        PlayerHands _hands;
        DralaRia.Content.LocalizationTable _text;

        float _inWater;
        bool _warned;
        /// <summary>
        /// Starts far from any real teleport time, so the first check only matches if the motor
        /// reports this exact value.
        /// </summary>
        float _seenTeleport = -100f;

        //the wave: an approach, then the ride back onto the sand
        GameObject _wave;
        bool _riding;
        bool _approaching;
        float _approachTime;
        Vector3 _waveFrom;            //where the approach starts, on the horizon
        Quaternion _facing;           //the wall it travels as, pointing back towards the beach
        float _rideTime;
        float _rideSeconds;
        Vector3 _rideFrom;
        Pose _shore;

        public Sea Sea => _sea;

        /// <summary>Scales how long you can swim before the wave.</summary>
        public float Stamina { get; set; } = 1f;

        public void Init(Sea sea, PlayerMotor motor, LocalPlayer local, PlayerHands hands, DralaRia.Content.LocalizationTable text)
        {
            _sea   = sea;
            _motor = motor;
            _local = local;
            _hands = hands;
            _text  = text;
        }

        void FixedUpdate()
        {
            if (_sea == null || _motor == null || _motor.Body == null)
                return;

            //a trick or a nudge drops you over the edge wherever you were in the sea, so it must not
            //carry on swimming and ride the wave from the new spot
            if (!Mathf.Approximately(_motor.LastTeleportTime, _seenTeleport))
            {
                _seenTeleport = _motor.LastTeleportTime;
                LeaveTheSea();
            }

            // The wave stages run before the depth check because the ride carries the player
            // through shallow water, and swimming there must not stop it.
            if (_riding)
            {
                Ride(Time.fixedDeltaTime);
                return;
            }

            if (_approaching)
            {
                Approach(Time.fixedDeltaTime);
                return;
            }

            Vector3 position = _motor.Body.position;
            float depth = _sea.SurfaceY - position.y;
            // The depth threshold depends on the current state, which is what makes the hysteresis
            // work.
            bool inWater = _sea.Contains(position) && depth > (_motor.IsSwimming ? StopDepth : StartDepth);

            if (!inWater)
            {
                if (_motor.IsSwimming)
                    _motor.StopSwimming();

                //sitting somewhere dry should not count as having been out in the cold
                if (_motor.IsGrounded)
                    _inWater = Mathf.Max(0f, _inWater - Time.fixedDeltaTime * 3f);
                // The warning is re-armed only once the count has fully drained, so a quick dip
                // back in does not repeat the toast.
                if (_inWater <= 0f) _warned = false;
                return;
            }

            //a watertight seat keeps you out of the water altogether
            if (_motor.IsSeated && _motor.Seat.Watertight)
                return;

            // A seat that lets water in does not protect the player, so they are stood up and
            // swim.
            if (_motor.IsSeated)
                _motor.Stand(false);

            _inWater += Time.fixedDeltaTime;

            if (!_warned && _inWater > WarnAt * Stamina)
            {
                _warned = true;
                _local.Toasts.Push(_text.Get("swim.tired"), "ring");
            }

            _motor.Swim(_sea.SurfaceY, false);

            // At Stamina 0 both thresholds are zero, so the warning and the wave come on the first
            // wet step.
            if (_inWater > Breath * Stamina)
                CatchWave(position);
        }

        void CatchWave(Vector3 position)
        {
            // Anything held and any open dialogue are dropped before the player is taken out of
            // control.
            if (_hands != null) _hands.ReleaseAll();
            _local.Dialogue.Close();

            _shore = _sea.ShoreFor(position);

            //it creeps in along its own line — across the sea towards where the swimmer is now — so the
            //end point is known the moment it starts, and it arrives to cut the swimmer off
            Vector3 toShore = Flat(_shore.position) - Flat(position);
            // If the swimmer is within 0.1 of the shore point horizontally, there is no usable
            // direction, so the shore's own rotation is used.
            _facing = toShore.sqrMagnitude > 0.01f ? Quaternion.LookRotation(toShore.normalized, Vector3.up) : _shore.rotation;
            // The wave starts 30 units behind the swimmer, on the sea side along the line to the
            // shore.
            _waveFrom     = Flat(position) - _facing * Vector3.forward * WaveStartDistance;
            _approachTime = 0f;
            _approaching  = true;

            // Only one wave instance is made and then reused across rescues. It is destroyed with
            // this component.
            if (_wave == null && _sea.WaveTemplate != null)
                _wave = Instantiate(_sea.WaveTemplate, _sea.WaveTemplate.transform.parent);

            if (_wave != null)
            {
                _wave.transform.rotation = _facing;       //face it once — only the scale and height change after
                PlaceWave(_waveFrom, 0f, 0f);
                _wave.SetActive(true);
            }

            _local.Toasts.Push(_text.Get("swim.wave"), "ring");
        }

        //the wave arriving is the warning — it takes a few seconds and its face goes in front of the
        //swimmer, so it is easy to see
        void Approach(float dt)
        {
            _approachTime += dt;
            // Clamped, so any overshoot of the final step lands exactly on the target.
            float t = Mathf.Clamp01(_approachTime / ApproachSeconds);

            Vector3 position = _motor.Body.position;
            _motor.Swim(_sea.SurfaceY, false);

            Vector3 shouldBe = Flat(position) - _facing * Vector3.forward * WaveLead;   //always at least this far ahead
            // Using t squared, the wave covers 25% of the way by the halfway point, so it arrives
            // quickly at the end.
            Vector3 at       = Vector3.Lerp(_waveFrom, shouldBe, t * t);                //accelerate towards it
            float size       = Mathf.Lerp(0.15f, 1f, t);
            PlaceWave(at, size, 0f);

            if (t < 1f)
                return;

            _approaching = false;
            _riding      = true;
            _rideTime    = 0f;
            _rideFrom    = new Vector3(position.x, _sea.SurfaceY, position.z);

            float distance  = Vector3.Distance(Flat(_rideFrom), Flat(_shore.position));
            // Ride time is distance over speed, clamped to 4..9 s. For example, 42 units gives 6
            // s, 10 units gives 4 s, and 100 units gives 9 s.
            _rideSeconds = Mathf.Clamp(distance / WaveSpeed, WaveMinSeconds, WaveMaxSeconds);
        }

        /// <summary>The wave IS the water — you do not ride it or jump between waves, the sea lifts you and
        /// takes you in. The swimmer is picked up by the crest and set down on the shore.</summary>
        void Ride(float dt)
        {
            _rideTime += dt;
            // _rideSeconds is always at least 4 here, so the division cannot be by zero.
            float t = Mathf.Clamp01(_rideTime / _rideSeconds);

            //ease in, glide, then land heavier so it reads as a landing rather than stopping dead
            float through = t * t * t * (t * (6f * t - 15f) + 10f);
            Vector3 flat  = Vector3.Lerp(Flat(_rideFrom), Flat(_shore.position), through);

            //lifted up cresting, down on the sand — smoothly, so there is no hop between the two
            float lifted   = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 0.2f, t));
            // From t=0.7 the height blends down to the shore height, so the wave's lift and the
            // sand meet without a jump.
            float arrive   = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.7f, 1f, t));
            float height   = Mathf.Lerp(_sea.SurfaceY + 0.1f + lifted * 0.5f + Mathf.Sin(_rideTime * 2.2f) * 0.08f,
                                        _shore.position.y, arrive);

            Rigidbody body = _motor.Body;
            // If the body has drifted more than 3 units away horizontally, it is snapped into
            // place. Otherwise carrying moves it.
            if ((Flat(body.position) - flat).sqrMagnitude > 9f)
                body.position = new Vector3(flat.x, height, flat.z);
            _motor.CarryTo(new Vector3(flat.x, height, flat.z));

            // The swimming state is kept until the descent starts, so the player is not dropped
            // while still over water.
            if (arrive > 0f && _motor.IsSwimming)
                _motor.StopSwimming();          //only once it has brought you onto the sand

            PlaceWave(flat - _facing * Vector3.forward * WaveLead, Mathf.Lerp(1f, 0.35f, arrive), arrive);

            if (t >= 1f)
                BackOnShore();
        }

        void PlaceWave(Vector3 flat, float size, float breaking)
        {
            if (_wave == null) return;
            // A smaller wave sits up to 0.25 lower, and breaking sinks it up to 2.6 below the
            // surface.
            _wave.transform.position = new Vector3(flat.x, _sea.SurfaceY - 0.25f * (1f - size) - 2.6f * breaking, flat.z);
            _wave.transform.localScale = new Vector3(Mathf.Lerp(0.6f, 1.0f, size), size, Mathf.Lerp(0.7f, 1.0f, size));
        }

        void BackOnShore()
        {
            _riding      = false;
            _approaching = false;
            if (_wave != null)
                _wave.SetActive(false);
            // Carrying has to end here, or the motor keeps pulling the player towards the last
            // point.
            _motor.StopBeingCarried();
            _motor.StopSwimming();

            _inWater = 0f;
            _warned  = false;
            _local.Toasts.Push(_text.Get("swim.rescued"), "ring");
        }

        //a trick or a nudge drops the player over the edge anywhere — that is not swimming about, so
        //whatever was in progress is over: end the ride, quieten the wave and start the clock again
        void LeaveTheSea()
        {
            // The wave's own state is only unwound if a wave was in progress. Swimming and the
            // clock are always reset.
            if (_riding || _approaching)
            {
                _riding = _approaching = false;
                if (_wave != null)
                    _wave.SetActive(false);
                _motor.StopBeingCarried();
            }

            if (_motor.IsSwimming)
                _motor.StopSwimming();

            _inWater = 0f;
            _warned  = false;
        }

        /// <summary>
        /// Drops the height so distances and directions stay horizontal.
        /// </summary>
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

        void OnDestroy()
        {
            if (_wave != null) Destroy(_wave);
        }
    }
}
