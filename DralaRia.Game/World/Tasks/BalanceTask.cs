/*
 * Builds a pan balance with a foot, a post, a pivoting beam with a needle, a status lamp and two
 * kinematic pans. A crate labelled with the job's target rides on the left pan, and a table holds
 * one movable weight prop per size the job offers. On every physics step, FixedUpdate adds up the
 * kilos of the free weights resting on each pan and asks BalanceRules for a target tilt. It eases
 * the beam toward that tilt and moves both pans to the beam ends. While the rules report level,
 * nothing is held and the beam has settled, the lamp lights and a timer runs; once the timer
 * reaches LevelSeconds the task completes.
 */
using System.Collections.Generic;
using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.World.Tasks
{
    /// <summary>
    /// A pan balance. A crate on the left pan carries the job's target
    /// weight; the weights on the table go onto the pans until the beam
    /// levels. The pans follow the beam continuously instead of snapping,
    /// and the task completes once the scale has stayed level with nothing
    /// held for a moment.
    /// </summary>
    public sealed class BalanceTask : WorldTaskDevice
    {
        private const float PivotHeight = 1.9f; // high enough that the lower pan's arc stays above the foot
        /// <summary>
        /// Horizontal distance from the pivot to each pan's hang point, also used as the lever
        /// length when turning tilt into pan lift.
        /// </summary>
        private const float Arm = 1.4f;
        /// <summary>
        /// How far below the pivot each pan sits when the beam is flat.
        /// </summary>
        private const float PanDrop = 1.0f;
        private const float PanSize = 1.1f;
        /// <summary>
        /// Seconds the level state must last without a break before the task completes.
        /// </summary>
        private const float LevelSeconds = 1.2f;

        private Transform _beam;
        private Rigidbody _leftPan, _rightPan;
        private readonly List<Weight> _weights = new List<Weight>();
        private Renderer _lamp;
        private Material _lampOff, _lampOn;
        /// <summary>
        /// Displayed beam angle in degrees, eased toward the rules' target; a positive value raises
        /// the left pan and lowers the right.
        /// </summary>
        private float _tilt;
        /// <summary>
        /// Seconds the scale has been continuously level; any step that isn't level resets it to
        /// zero.
        /// </summary>
        private float _levelFor;

        protected override void Build()
        {
            var brass = Paint(new Color(0.86f, 0.66f, 0.28f), false);
            var bright = Paint(new Color(0.95f, 0.75f, 0.30f), false);
            var dark = Paint(new Color(0.70f, 0.50f, 0.20f), false);
            var base_ = Paint(new Color(0.42f, 0.26f, 0.15f), false);
            Shapes.Solid(PrimitiveType.Cylinder, "Foot", transform, new Vector3(0, 0.08f, 0), new Vector3(1.2f, 0.08f, 1.2f), base_);
            Shapes.Visual(PrimitiveType.Cylinder, "FootRim", transform, new Vector3(0, 0.17f, 0), new Vector3(1.0f, 0.02f, 1.0f), bright);
            Shapes.Visual(PrimitiveType.Cylinder, "FootStep", transform, new Vector3(0, 0.22f, 0), new Vector3(0.55f, 0.04f, 0.55f), dark);

            // The upright, banded with rings.
            Shapes.Solid(PrimitiveType.Cylinder, "Post", transform, new Vector3(0, PivotHeight / 2f, 0), new Vector3(0.22f, PivotHeight / 2f, 0.22f), bright);
            for (var r = 0; r < 3; r++)
                Shapes.Visual(PrimitiveType.Cylinder, "PostRing", transform, new Vector3(0, 0.45f + r * 0.5f, 0), new Vector3(0.28f, 0.025f, 0.28f), dark);
            Shapes.Visual(PrimitiveType.Sphere, "Finial", transform, new Vector3(0, PivotHeight + 0.2f, 0), Vector3.one * 0.2f, bright);

            // Every beam part is parented to this group at the pivot, so rotating the group swings
            // them all about the pivot.
            var beam = Shapes.Group("Beam", transform, new Vector3(0, PivotHeight, 0)).transform;
            _beam = beam;
            Shapes.Visual(PrimitiveType.Cube, "Bar", beam, Vector3.zero, new Vector3(3.1f, 0.14f, 0.18f), bright);
            Shapes.Visual(PrimitiveType.Cube, "BarTrim", beam, new Vector3(0, -0.08f, 0), new Vector3(2.8f, 0.03f, 0.2f), dark);
            Shapes.Visual(PrimitiveType.Cylinder, "Pivot", beam, Vector3.zero, new Vector3(0.24f, 0.12f, 0.24f), dark, Quaternion.Euler(90, 0, 0));
            foreach (var side in new[] { -1f, 1f })
                Shapes.Visual(PrimitiveType.Sphere, "End", beam, new Vector3(side * (Arm + 0.18f), 0, 0), Vector3.one * 0.2f, bright);

            // A needle to read the balance.
            Shapes.Visual(PrimitiveType.Cube, "Needle", beam, new Vector3(0, 0.35f, -0.1f), new Vector3(0.06f, 0.7f, 0.04f), Paint(new Color(0.9f, 0.25f, 0.25f), false));

            // The lamp hangs from the device rather than the beam, so it stays put while the beam
            // tilts.
            var lamp = Shapes.Visual(PrimitiveType.Sphere, "Lamp", transform, new Vector3(0, PivotHeight - 0.35f, -0.2f), Vector3.one * 0.22f, brass);
            _lamp = lamp.GetComponent<Renderer>();
            _lampOff = Paint(new Color(0.40f, 0.40f, 0.45f), false);
            _lampOn = Paint(new Color(0.40f, 1.00f, 0.45f), true);
            _lamp.sharedMaterial = _lampOff;

            // The pans are children of the device, not the beam, so they only translate;
            // FixedUpdate moves them to the beam ends each step, and the trays stay horizontal.
            _leftPan = Pan("PanLeft", -Arm, brass);
            _rightPan = Pan("PanRight", Arm, brass);

            // An empty wooden crate on the left pan, labelled with the
            // weight the job names.
            var box = Shapes.Group("Crate", _leftPan.transform, new Vector3(0, 0.3f, 0.2f)).transform;
            Shapes.Solid(PrimitiveType.Cube, "Box", box, Vector3.zero, new Vector3(0.55f, 0.5f, 0.55f), Paint(GreyboxPalette.Wood, false));
            var slat = Paint(new Color(0.5f, 0.33f, 0.18f), false);
            foreach (var y in new[] { -0.2f, 0.2f })
                Shapes.Visual(PrimitiveType.Cube, "Slat", box, new Vector3(0, y, 0), new Vector3(0.57f, 0.06f, 0.57f), slat);
            Shapes.Label(Context.Text.Format("task.kg", Task.Target.ToString()), box, new Vector3(0, 0, -0.29f), 0.4f, Color.white, false, Context.Fonts.Heavy);

            // A table to the side, with a weight for each size the job offers.
            Shapes.Solid(PrimitiveType.Cube, "Table", transform, new Vector3(0, 0.25f, -2.1f), new Vector3(2.4f, 0.5f, 0.9f), base_);
            Shapes.Visual(PrimitiveType.Cube, "TableTop", transform, new Vector3(0, 0.49f, -2.1f), new Vector3(2.5f, 0.04f, 1.0f), Paint(GreyboxPalette.Wood, false));
            Shapes.Visual(PrimitiveType.Cube, "Felt", transform, new Vector3(0, 0.515f, -2.1f), new Vector3(2.3f, 0.01f, 0.8f), Paint(new Color(0.2f, 0.45f, 0.3f), false));
            var sizes = Task.Weights.Count;
            for (var i = 0; i < sizes; i++)
            {
                var kg = Task.Weights[i];
                // Block size grows with kilos, so a 2 kg weight is 0.24 + 0.07 = 0.31 across.
                var scale = 0.24f + 0.035f * kg;
                // Weights are spread evenly across the table. For example, three sizes give a
                // spacing of 2.2/3 ≈ 0.73 and x positions of -0.73, 0 and 0.73, while a single
                // weight sits at 0. The y value puts each block's bottom on the felt top at 0.52.
                var at = new Vector3((i - (sizes - 1) / 2f) * (2.2f / Mathf.Max(sizes, 2)), 0.52f + scale / 2f, -2.1f);
                var g = Shapes.Group("Weight" + kg, transform, at).transform;
                // A weight is metal, with a handle whose span grows with it.
                var iron = Paint(new Color(0.30f, 0.32f, 0.38f), false);
                Shapes.Bevel("Block", g, Vector3.zero, Vector3.one * scale, scale * 0.12f, iron, false);
                var reach = scale * 0.22f;
                foreach (var side in new[] { -1f, 1f })
                    Shapes.Visual(PrimitiveType.Cube, "HandlePost", g, new Vector3(side * reach, scale / 2f + 0.05f, 0), new Vector3(0.04f, 0.1f, 0.05f), iron);
                Shapes.Visual(PrimitiveType.Cylinder, "Handle", g, new Vector3(0, scale / 2f + 0.11f, 0), new Vector3(0.05f, reach + 0.03f, 0.05f),
                    bright, Quaternion.Euler(0, 0, 90));
                // One label on each face of the block, front and back.
                Shapes.Label(Context.Text.Format("task.kg", kg), g, new Vector3(0, 0, -scale / 2f - 0.01f), scale * 0.6f, new Color(1f, 0.85f, 0.35f), false, Context.Fonts.Heavy);
                Shapes.Label(Context.Text.Format("task.kg", kg), g, new Vector3(0, 0, scale / 2f + 0.01f), scale * 0.6f, new Color(1f, 0.85f, 0.35f), true, Context.Fonts.Heavy);
                var prop = MakeProp(g.gameObject, Vector3.one * scale, 0.6f + 0.25f * kg, "task.weight");
                // Home is the table spot handed to ReturnIfLost each step.
                _weights.Add(new Weight { Body = prop, Kilos = kg, Home = at });
            }

            Sign(new Vector3(0, 0, 1.3f), 3.4f,
                Context.Text.Get("task.balance.sign"),
                new Color(0.25f, 0.42f, 0.7f), 0.2f);
        }

        private Rigidbody Pan(string name, float x, Material metal)
        {
            // The pan's origin is the tray centre, PanDrop below the pivot.
            var pan = Shapes.Group(name, transform, new Vector3(x, PivotHeight - PanDrop, 0)).transform;
            // A tray with a rim, hung from the beam by chains (struts).
            Shapes.Solid(PrimitiveType.Cube, "Tray", pan, Vector3.zero, new Vector3(PanSize, 0.08f, PanSize), metal);
            var rim = PanSize / 2f;
            Shapes.Solid(PrimitiveType.Cube, "RimF", pan, new Vector3(0, 0.1f, -rim), new Vector3(PanSize, 0.14f, 0.05f), metal);
            Shapes.Solid(PrimitiveType.Cube, "RimB", pan, new Vector3(0, 0.1f, rim), new Vector3(PanSize, 0.14f, 0.05f), metal);
            Shapes.Solid(PrimitiveType.Cube, "RimL", pan, new Vector3(-rim, 0.1f, 0), new Vector3(0.05f, 0.14f, PanSize), metal);
            Shapes.Solid(PrimitiveType.Cube, "RimR", pan, new Vector3(rim, 0.1f, 0), new Vector3(0.05f, 0.14f, PanSize), metal);

            var top = new Vector3(0, PanDrop - 0.06f, 0); // pan-local hang point, just under the beam
            Shapes.Visual(PrimitiveType.Sphere, "Ring", pan, top, Vector3.one * 0.1f, metal);
            // Struts run from the hang point to points just inside the rim corners.
            var span = rim - 0.06f;
            foreach (var sx in new[] { -1f, 1f })
                foreach (var sz in new[] { -1f, 1f })
                    WorldTaskDevice.Strut(pan, top, new Vector3(sx * span, 0.16f, sz * span), 0.025f, metal);

            // A kinematic body moved with MovePosition carries the weights resting on it without
            // being pushed by them. Interpolation smooths its motion between physics steps.
            var body = pan.gameObject.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            return body;
        }

        private void FixedUpdate()
        {
            // Nothing is built yet until Build has run.
            if (_beam == null) return;
            var left = 0; var right = 0;
            var held = false;
            foreach (var weight in _weights)
            {
                // A weight that ReturnIfLost handles this step counts toward neither pan.
                if (ReturnIfLost(weight.Body, weight.Home)) continue;
                // Holding any weight blocks completion, even if the sums balance.
                if (WorldTaskDevice.Held(weight.Body)) { held = true; continue; }
                // The else-if means a weight counts on at most one pan.
                if (OnPan(weight.Body, _leftPan)) left += weight.Kilos;
                else if (OnPan(weight.Body, _rightPan)) right += weight.Kilos;
            }

            var dt = Time.fixedDeltaTime;
            var tilt = BalanceRules.Tilt(Task.Target, left, right, 3f, 14f);
            // At 20 degrees per second and a 0.02 s step, the beam moves 0.4° per step, so a swing
            // of 14° takes 35 steps.
            _tilt = Mathf.MoveTowards(_tilt, tilt, 20f * dt);
            _beam.localRotation = Quaternion.Euler(0f, 0f, -_tilt);

            // The pans hang from the beam ends, so they rise and fall with it.
            var lifted = Mathf.Sin(_tilt * Mathf.Deg2Rad) * Arm;
            _leftPan.MovePosition(transform.TransformPoint(new Vector3(-Arm, PivotHeight - PanDrop + lifted, 0)));
            _rightPan.MovePosition(transform.TransformPoint(new Vector3(Arm, PivotHeight - PanDrop - lifted, 0)));

            // The eased angle must also be under half a degree, so the beam has to settle visibly
            // before the timer starts.
            var level = BalanceRules.Level(Task.Target, left, right) && !held && Mathf.Abs(_tilt) < 0.5f;
            _levelFor = level ? _levelFor + dt : 0f;
            _lamp.sharedMaterial = level ? _lampOn : _lampOff;
            if (_levelFor >= LevelSeconds) Complete();
        }

        private static bool OnPan(Rigidbody weight, Rigidbody pan)
        {
            // The pans only translate, so pan-local axes match the device's. The test box covers
            // ±0.55 in x and z, which is the rim half-width, and from just under the tray to 0.9
            // above it. It is measured at the weight body's position.
            var local = pan.transform.InverseTransformPoint(weight.position);
            const float Reach = 0.55f;
            return Mathf.Abs(local.x) < Reach && Mathf.Abs(local.z) < Reach && local.y > -0.05f && local.y < 0.9f;
        }

        private sealed class Weight
        {
            public Rigidbody Body;
            public int Kilos;
            public Vector3 Home;
        }
    }
}
