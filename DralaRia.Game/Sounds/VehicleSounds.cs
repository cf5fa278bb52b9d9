/*
 * Gives a vehicle that has car physics its engine, rolling, skid and hoof sounds, shaped by a
 * VehicleVoice preset. Add or Init must run first: Init caches the physics, hooks the horn event
 * and attaches the loops. Update then reads speed, throttle, boost, slip and ground contact each
 * frame. A driver getting in or out plays door and engine-start one-shots. Collisions play bump or
 * crash one-shots scaled by impact speed.
 */
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.Sounds
{
    // What a ride sounds like.
    public sealed class VehicleVoice
    {
        public string Engine;
        public string Horn;
        public string Footfall;
        public string Door = "vehicle.door";
        public float IdlePitch = 0.75f;
        public float TopPitch = 2f;

        // How loud the engine is while standing still; the electric scooter is silent then.
        public float IdleVolume = 0.45f;

        /// <summary>
        /// A car keeps the default door, idle volume and pitch range of 0.75 to 2.
        /// </summary>
        public static VehicleVoice Car => new() { Engine = "vehicle.engine.car", Horn = "vehicle.horn.car" };
        public static VehicleVoice Truck => new() { Engine = "vehicle.engine.truck", Horn = "vehicle.horn.truck", IdlePitch = 0.8f, TopPitch = 1.8f };
        /// <summary>
        /// An ambulance has no horn, so Honk does nothing for it.
        /// </summary>
        public static VehicleVoice Ambulance => new() { Engine = "vehicle.engine.ambulance", IdlePitch = 0.8f, TopPitch = 1.9f };
        public static VehicleVoice Scooter => new() { Engine = "vehicle.engine.electric", Horn = "vehicle.horn.scooter", Door = null, IdleVolume = 0f, IdlePitch = 0.6f, TopPitch = 1.6f };
        /// <summary>
        /// A horse has no engine or door; its footfall also stops rolling and skid loops from being
        /// attached.
        /// </summary>
        public static VehicleVoice Horse => new() { Footfall = "vehicle.hoof", Door = null };
    }

    // Engine, rolling and skid sounds follow the ride's own physics signals, smoothed for the
    // sound. What a crash is worth is the speed it had.
    [RequireComponent(typeof(CarPhysics))]
    public sealed class VehicleSounds : MonoBehaviour
    {
        // Below BumpSpeed a collision is silent; from CrashSpeed up it is a crash.
        private const float CrashSpeed = 5f;
        private const float BumpSpeed = 2f;

        private SoundLibrary _sounds;
        private CarPhysics _car;
        private VehicleVoice _voice;
        private LoopingSound _engine, _rolling, _skid;
        private bool _hadDriver;
        private float _rev;
        private float _gallop;

        // Adds the sounds to a vehicle that has car physics.
        public static VehicleSounds Add(GameObject vehicle, SoundLibrary sounds, VehicleVoice voice)
        {
            // Returns null, adding nothing, when there is no library or no CarPhysics.
            if (sounds == null || vehicle.GetComponent<CarPhysics>() == null) return null;
            var result = vehicle.AddComponent<VehicleSounds>();
            result.Init(sounds, voice);
            return result;
        }

        public void Init(SoundLibrary sounds, VehicleVoice voice)
        {
            _sounds = sounds;
            _voice = voice;
            _car = GetComponent<CarPhysics>();
            // The handler is removed in OnDestroy.
            _car.HornPressed += Honk;
            if (!string.IsNullOrEmpty(voice.Engine)) _engine = sounds.Attach(voice.Engine, gameObject);
            // Only footfall-less rides roll and skid.
            if (voice.Footfall == null)
            {
                _rolling = sounds.Attach("vehicle.rolling", gameObject);
                _skid = sounds.Attach("vehicle.skid", gameObject);
            }
        }

        public void Honk()
        {
            if (_sounds != null && !string.IsNullOrEmpty(_voice.Horn))
                _sounds.Play(_voice.Horn, transform.position);
        }

        private void Update()
        {
            if (_car == null || _car.Body == null || _voice == null) return;

            var driven = _car.HasDriver;
            if (driven != _hadDriver)
            {
                // Plays on both getting in and getting out.
                if (!string.IsNullOrEmpty(_voice.Door)) _sounds.Play(_voice.Door, transform.position);
                // The start sound needs an engine that is audible at idle, so the scooter skips
                // it.
                if (driven && _engine != null && _voice.IdleVolume > 0f)
                    _sounds.Play("vehicle.engine_start", transform.position);
                _hadDriver = driven;
            }

            var speed = Mathf.Abs(_car.ForwardSpeed);
            var top = Mathf.Max(1f, _car.Tuning.BoostSpeed);
            var effort = Mathf.Clamp01(Mathf.Abs(_car.Throttle));
            // For example, top 20, speed 10, full throttle and no boost gives 0.5 + 0.25 = 0.75.
            var target = Mathf.Clamp01(speed / top + effort * 0.25f + (_car.Boosting ? 0.1f : 0f));
            // Revs rise at 1.4 per second and fall at 0.9, so the engine winds down more slowly
            // than it winds up.
            _rev = Mathf.MoveTowards(_rev, target, Time.deltaTime * (target > _rev ? 1.4f : 0.9f));

            if (_engine != null)
            {
                // A driverless vehicle still sounds while it moves faster than 0.5.
                var running = driven || speed > 0.5f;
                // With rev 0.75 and full throttle, t = 0.8 and the car's gain is 0.45 + 0.55 × 0.8
                // = 0.89; its pitch is Lerp(0.75, 2, 0.75) ≈ 1.69.
                var gain = running ? Mathf.Lerp(_voice.IdleVolume, 1f, _rev * 0.8f + effort * 0.2f) : 0f;
                _engine.Set(gain, Mathf.Lerp(_voice.IdlePitch, _voice.TopPitch, _rev));
            }

            // Roll and scrub read nothing while the wheels are off the world.
            if (_rolling != null)
            {
                // Rolling reaches 0.9 volume at speed 12 and above; pitch runs from 0.7 to 1.4 as
                // speed approaches top.
                _rolling.Set(_car.IsGrounded ? Mathf.Clamp01(speed / 12f) * 0.9f : 0f,
                    0.7f + Mathf.Clamp01(speed / top) * 0.7f);
            }
            if (_skid != null)
            {
                // Side slip up to 3 is silent, and the screech is full from 8, so a slip of 5.5
                // gives 0.5.
                var screech = _car.IsGrounded ? Mathf.Clamp01((_car.SideSlip - 3f) / 5f) : 0f;
                _skid.Set(screech, 0.9f + screech * 0.2f);
            }

            if (_voice.Footfall != null && _car.IsGrounded && speed > 0.6f)
            {
                // The phase advances by 1.6 + 0.55 × speed per second, so at speed 10 about seven
                // footfalls sound each second.
                _gallop += Time.deltaTime * (1.6f + speed * 0.55f);
                if (_gallop >= 1f)
                {
                    _gallop -= 1f;
                    _sounds.Play(_voice.Footfall, transform.position, Mathf.Clamp01(0.5f + speed / 14f));
                }
            }
        }

        private void OnDestroy()
        {
            if (_car != null) _car.HornPressed -= Honk;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (_sounds == null) return;
            var speed = collision.relativeVelocity.magnitude;
            // Relative speed below 2 is silent.
            if (speed < BumpSpeed) return;
            var other = collision.collider.attachedRigidbody;
            // Light rigidbodies under mass 3 make no sound; static colliders have no rigidbody and
            // still do.
            if (other != null && other.mass < 3f) return;

            var point = collision.contactCount > 0 ? collision.GetContact(0).point : transform.position;
            if (speed >= CrashSpeed)
            {
                _sounds.Play("vehicle.crash", point, Mathf.Clamp01(speed / 14f));
                return;
            }

            // Between 2 and 5, volume is speed / 5, so a hit at 3 plays at 0.6.
            _sounds.Play("world.bump.metal", point, speed / CrashSpeed);
        }
    }
}
