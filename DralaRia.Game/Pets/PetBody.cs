using System.Collections.Generic;
using UnityEngine;
using DralaRia.Game.World;

namespace DralaRia.Game.Pets
{
    /// <summary>
    /// Makes the pet move: four-leg trot, tail wag, head bob and tricks. There is no rig, so the
    /// limbs are turned about the sockets the model already has, kept separate so a pet can be added
    /// or changed without going near anything else.
    /// </summary>
    public sealed class PetBody : MonoBehaviour
    {
        /// <summary>
        /// The order matters: the swing array and the hips use index 0 for front-left, 2 for
        /// rear-left, and 1 and 3 for the right side.
        /// </summary>
        static readonly string[] Legs = { "Leg_FL", "Leg_FR", "Leg_RL", "Leg_RR" };

        /// <summary>
        /// Each part's rotation relative to the pose node at rest. Turn applies its offset on top
        /// of this.
        /// </summary>
        readonly Dictionary<Transform, Quaternion> _rest = new Dictionary<Transform, Quaternion>();

        Transform _pose;                       //the posed node — rotates about the hips at the ground
        Transform _head, _tail;
        readonly Transform[] _legs = new Transform[4];
        Vector3 _rearHips;
        Vector3 _frontHips;

        float _phase;
        string _trick;
        float _trickTime;
        float _trickLength;

        /// <summary>How fast the creature is going, 0 stood still. Drives the trot.</summary>
        public float Speed { get; set; }

        /// <summary>How lively the wag is.</summary>
        public float Wag { get; set; } = 0.5f;

        public bool IsBusy => _trick != null;

        public void Init(PlacedModel model, Transform pose)
        {
            _pose = pose;
            _head = Keep(model.Part("Head"));
            _tail = Keep(model.Part("Tail"));

            for (int i = 0; i < Legs.Length; i++)
                _legs[i] = Keep(model.Part(Legs[i]));

            //the hips are wherever the top of each leg's socket is
            _rearHips  = Hips(_legs[2]);
            _frontHips = Hips(_legs[0]);
        }

        Transform Keep(Transform part)
        {
            if (part != null)
                _rest[part] = Quaternion.Inverse(_pose.rotation) * part.rotation;
            return part;
        }

        Vector3 Hips(Transform leg)
        {
            if (leg == null)
                return new Vector3(0f, 0.25f, 0f);
            return new Vector3(0f, _pose.InverseTransformPoint(leg.position).y, _pose.InverseTransformPoint(leg.position).z);
        }

        /// <summary>Plays one of the authored tricks. They do not stack: a new one cuts the old one off.</summary>
        public float Play(string trick)
        {
            _trick       = trick;
            _trickTime   = 0f;
            // Unknown names still play for 2.2 s, and fall through the switch with only the normal
            // trot and wag.
            _trickLength = trick switch
            {
                "spin"      => 1.4f,
                "jump"      => 1.4f,
                "roll_over" => 1.6f,
                "play_dead" => 2.8f,
                "dance"     => 2.8f,
                _           => 2.2f
            };
            return _trickLength;
        }

        void LateUpdate()
        {
            if (_pose == null)
                return;

            float dt   = Time.deltaTime;
            float time = Time.time;

            //trotting: the gait speeds up with how fast it is going, capped so a sudden jump in
            //position does not spin the legs off into the air
            _phase += Mathf.Min(Speed, 8f) * dt * 6f;
            // The stride reaches its full 28 degrees at speed 2.
            float stride = Mathf.Clamp01(Speed / 2f) * 28f;

            //diagonal pairs — front-left with rear-right and the other pair opposite — which is what makes
            //a trot look like a trot
            float gait = Mathf.Sin(_phase) * stride;
            // Indices 0 and 3 (front-left, rear-right) move together, opposite to 1 and 2.
            float[] swing = { gait, -gait, -gait, gait };

            float bob = Mathf.Sin(_phase * 2f) * stride * 0.12f;          //up over the hips at each stride
            float wagAngle = Mathf.Sin(time * (8f + Wag * 8f)) * (10f + Wag * 25f);
            float tailDrop = 0f;

            Quaternion body = Quaternion.identity;
            Vector3 pivot   = Vector3.zero;
            Vector3 drop    = Vector3.zero;

            if (_trick != null)
            {
                _trickTime += dt;
                float t = Mathf.Clamp01(_trickTime / _trickLength);
                // Ramps in over the first 0.3 s and out over the last 0.3 s, so every trick starts
                // and ends at rest.
                float ease = Mathf.SmoothStep(0f, 1f, Mathf.Min(_trickTime / 0.3f, (_trickLength - _trickTime) / 0.3f));

                switch (_trick)
                {
                    case "sit":
                    case "paw":
                        //rear end going down, front still standing — sat on the hips
                        body  = Quaternion.Euler(-28f * ease, 0f, 0f);
                        pivot = _rearHips;
                        drop  = Vector3.down * _rearHips.y * 0.25f * ease;
                        // Rear legs fold to 80 degrees and front legs prop at 28 degrees.
                        swing[2] = swing[3] = -80f * ease;
                        swing[0] = swing[1] = 28f * ease;
                        bob = -12f * ease;
                        //the paw leg comes up a quarter of the way through, and waves
                        if (_trick == "paw" && t > 0.25f && t < 0.85f)
                            swing[1] = -95f * ease + Mathf.Sin(_trickTime * 10f) * 8f;
                        break;

                    case "spin":
                        body = Quaternion.Euler(0f, 360f * Mathf.SmoothStep(0f, 1f, t), 0f);
                        swing[0] = swing[3] = Mathf.Sin(_trickTime * 20f) * 20f;
                        swing[1] = swing[2] = -swing[0];
                        break;

                    case "jump":
                        // The absolute value of a full sine gives two hops of up to 0.45 each
                        // during the trick.
                        drop = Vector3.up * Mathf.Abs(Mathf.Sin(Mathf.PI * 2f * t)) * 0.45f;
                        swing[0] = swing[1] = -35f * drop.y / 0.45f;      //front legs reach
                        swing[2] = swing[3] = 35f * drop.y / 0.45f;       //back legs tuck
                        break;

                    case "bow":
                        body  = Quaternion.Euler(20f * ease, 0f, 0f);     //nose down
                        pivot = _rearHips;
                        swing[0] = swing[1] = -70f * ease;                //elbows back, low chest
                        wagAngle *= 1.6f;
                        tailDrop = -30f * ease;
                        break;

                    case "play_dead":
                        body  = Quaternion.Euler(0f, 0f, 88f * ease);     //rolled onto its side
                        drop  = Vector3.up * 0.13f * ease;                //so its belly is what a person sees
                        swing[0] = swing[2] = -20f * ease;
                        swing[1] = swing[3] = 20f * ease;
                        wagAngle *= 1f - ease;
                        break;

                    case "roll_over":
                        body  = Quaternion.Euler(0f, 0f, 360f * Mathf.SmoothStep(0f, 1f, t));   //one full roll, belly up
                        pivot = new Vector3(0f, _rearHips.y * 0.75f, 0f);
                        swing[0] = swing[1] = -40f * ease;                //front feet up as it goes
                        swing[2] = swing[3] = 40f * ease;
                        break;

                    case "dance":
                        body  = Quaternion.Euler(-55f * ease, Mathf.Sin(_trickTime * 5f) * 25f * ease, 0f);   //up on the hind legs, weaving
                        pivot = _rearHips;
                        drop  = Vector3.up * Mathf.Abs(Mathf.Sin(_trickTime * 9f)) * 0.05f * ease;
                        swing[0] = (-60f + Mathf.Sin(_trickTime * 14f) * 30f) * ease;
                        swing[1] = (-60f - Mathf.Sin(_trickTime * 14f) * 30f) * ease;
                        swing[2] = swing[3] = 55f * ease;
                        bob = 30f * ease;
                        break;
                }

                // The pose for the last frame is computed before the trick is cleared, with ease
                // back at 0.
                if (_trickTime >= _trickLength)
                    _trick = null;
            }

            _pose.localRotation = body;
            // Rotating about the pivot: move it back by what the rotation does to it, then apply
            // the drop on top.
            _pose.localPosition = pivot - body * pivot + drop;    //rotate about the hips, then lift

            for (int i = 0; i < 4; i++)
                Turn(_legs[i], Quaternion.Euler(swing[i], 0f, 0f));

            Turn(_head, Quaternion.Euler(bob, Mathf.Sin(time * 0.7f) * 8f, 0f));      //head leads the bob
            Turn(_tail, Quaternion.Euler(tailDrop, wagAngle, 0f));
        }

        void Turn(Transform part, Quaternion turn)
        {
            if (part == null)
                return;
            // The pose rotation, then the turn, then the stored rest rotation. The order makes the
            // turn happen in the pose's frame.
            part.rotation = _pose.rotation * turn * _rest[part];
        }
    }
}
