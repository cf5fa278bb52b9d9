using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    /// <summary>
    /// Rolls and steers a vehicle's wheels. Each wheel is put in its own holder, and spinning and
    /// steering are set on the holder, so the wheel keeps its own placement inside it.
    /// </summary>
    public sealed class VehicleWheels : MonoBehaviour
    {
        private CarPhysics _car;
        private Transform[] _holders;
        private bool[] _steers;
        private float _radius;
        private float _roll;

        /// <summary>
        /// Puts each wheel in its own holder; steers says which ones turn with the steering.
        /// </summary>
        public void Init(CarPhysics car, Transform[] wheels, bool[] steers, float radius)
        {
            _car = car;
            // The radius is at least 0.05 so the spin division never blows up.
            _radius = Mathf.Max(0.05f, radius);
            _steers = steers;
            _holders = new Transform[wheels.Length];
            for (int i = 0; i < wheels.Length; i++)
            {
                if (wheels[i] == null) continue;
                // The holder is placed at the wheel's world position with no turn of its own.
                // Reparenting with worldPositionStays keeps the wheel's pose, so spinning the
                // holder turns it about its centre.
                Transform holder = new GameObject(wheels[i].name + "Axle").transform;
                holder.SetParent(transform, false);
                holder.position = wheels[i].position;
                holder.localRotation = Quaternion.identity;
                wheels[i].SetParent(holder, true);
                _holders[i] = holder;
            }
        }

        private void Update()
        {
            if (_car == null || _car.Body == null) return;
            // One roll angle is shared by every wheel: distance / radius turned into degrees,
            // wrapped to 0–360.
            _roll = (_roll + _car.ForwardSpeed * Time.deltaTime / _radius * Mathf.Rad2Deg) % 360f;
            Quaternion spin = Quaternion.Euler(_roll, 0f, 0f);
            Quaternion turn = Quaternion.Euler(0f, _car.SteerAngle, 0f);
            for (int i = 0; i < _holders.Length; i++)
            {
                if (_holders[i] == null) continue;
                // Steering is applied outside the spin, so a steered wheel rolls about its turned
                // axle.
                _holders[i].localRotation = _steers[i] ? turn * spin : spin;
            }
        }
    }
}
