/*
 * Runs a two-group flashing light bar with an optional siren, stepped by the car's HornPressed
 * event. State 0 is off, 1 is lights only and 2 is lights plus siren. Init must run before Update,
 * which reads the car every frame. Update turns the state into a double-flash pattern that
 * alternates between the groups. Show swaps lens materials and enables the point lights, and
 * OnDestroy unsubscribes from the horn.
 */
using DralaRia.Game.Sounds;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    /// <summary>The police cruiser's roof bar, driven by the horn button the game
    /// already has: one press puts the lights on, the next on with the siren,
    /// the third off again, so there is nothing new for the player to learn.</summary>
    public sealed class EmergencyLights : MonoBehaviour
    {
        const float Cycle = 0.6f;
        const float LampIntensity = 3f;

        CarPhysics _car;
        SoundLibrary _sounds;
        Renderer[] _groupA;
        Renderer[] _groupB;
        Material _on;
        Material _onB;
        Material _off;
        Light _lightA;
        Light _lightB;
        LoopingSound _siren;
        int _state;
        float _time;
        bool _litA;
        bool _litB;

        public bool LightsOn => _state > 0;
        public bool SirenOn => _state == 2;

        public void Init(
            CarPhysics car,
            SoundLibrary sounds,
            Renderer[] groupA,
            Renderer[] groupB,
            Material on,
            Material off,
            Vector3 lampA,
            string siren,
            Material onB = null)
        {
            // Without a second colour, both groups glow with the same material.
            _onB = onB != null ? onB : on;
            _car = car;
            _sounds = sounds;
            _groupA = groupA;
            _groupB = groupB;
            _on = on;
            _off = off;
            _lightA = Lamp("FlashLightA", lampA);
            // Lamp B mirrors lamp A across the local x axis.
            _lightB = Lamp("FlashLightB", new Vector3(-lampA.x, lampA.y, lampA.z));
            if (onB != null)
            {
                // Lamp B takes the onB colour pushed 20% toward white.
                _lightB.color = Color.Lerp(onB.color, Color.white, 0.2f);
            }
            // No siren loop unless the library has that sound.
            _siren = sounds != null && sounds.Has(siren) ? sounds.Attach(siren, gameObject) : null;
            _car.HornPressed += Next;
            Show(false, false);
        }

        public void Next()
        {
            _state = (_state + 1) % 3;
            // Restarting the cycle makes a new state begin with a fresh flash.
            _time = 0f;
            _sounds?.Play("vehicle.siren_chirp", transform.position, 1f, 1f);
        }

        Light Lamp(string name, Vector3 at)
        {
            Light light = new GameObject(name).AddComponent<Light>();
            light.transform.SetParent(transform, false);
            light.transform.localPosition = at;
            light.type = LightType.Point;
            light.color = new Color(0.25f, 0.45f, 1f);
            light.range = 10f;
            light.intensity = 0f;
            light.shadows = LightShadows.None;
            // Each lamp starts dark until Show lights it.
            light.enabled = false;
            return light;
        }

        void Update()
        {
            // Stepping out must not leave the siren wailing over an empty cab.
            if (_state == 2 && !_car.HasDriver)
            {
                // Stepping out leaves the lights running and drops only the siren.
                _state = 1;
            }
            _siren?.Set(_state == 2 ? 1f : 0f, 1f);

            if (_state == 0)
            {
                Show(false, false);
                return;
            }
            _time = (_time + Time.deltaTime) % Cycle;
            float half = Cycle * 0.5f;
            float phase = _time % half;
            // Each 0.3 s half gives two 0.07 s flashes, group A in the first half and B in the
            // second. Example: _time 0.35 gives phase 0.05, so B is lit.
            bool lit = phase < 0.07f || (phase > 0.12f && phase < 0.19f);
            Show(lit && _time < half, lit && _time >= half);
        }

        void Show(bool a, bool b)
        {
            // The lens glows like the bulb behind it instead of sitting dark next
            // to it: a point light throws onto the body, the lens has to glow too.
            if (a != _litA)
            {
                Paint(_groupA, a, _on);
            }
            if (b != _litB)
            {
                Paint(_groupB, b, _onB);
            }
            _litA = a;
            _litB = b;
            _lightA.enabled = a;
            _lightB.enabled = b;
            _lightA.intensity = a ? LampIntensity : 0f;
            _lightB.intensity = b ? LampIntensity : 0f;
        }

        void Paint(Renderer[] group, bool lit, Material on)
        {
            if (group == null)
            {
                return;
            }
            foreach (Renderer renderer in group)
            {
                if (renderer == null)
                {
                    continue;
                }
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    // Every material slot takes the lit or off material.
                    materials[i] = lit ? on : _off;
                }
                // The array must be assigned back for the change to reach the renderer.
                renderer.sharedMaterials = materials;
            }
        }

        void OnDestroy()
        {
            if (_car != null)
            {
                _car.HornPressed -= Next;
            }
        }
    }
}
