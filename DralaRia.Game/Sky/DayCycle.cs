using System;
using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.World;
using DralaRia.Progression.Sky;
using UnityEngine;

namespace DralaRia.Game.Sky
{
    /// <summary>The sky: the sim hands over day_clock values and the engine shows them.
    /// Keeping the clock in progression means any client can later agree on the hour;
    /// this class owns what an hour *looks like*.
    ///
    /// Cloud cover, rain and rainbows are eased rather than switched, and hurry along
    /// when the clock is hurrying. Everything is built from meshes in code, so no asset
    /// needs authoring in the editor.</summary>
    public sealed class DayCycle : MonoBehaviour
    {
        private const float InteriorsWestOf = -1300f;
        private const float FogEndsBy = 380f;
        private const float StarRadius = 300f;
        private const float MoonDistance = 270f;
        private const int CloudCount = 22;
        /// <summary>The ring the clouds move in. Drifting past its edge moves the
        /// cloud back to the other side.</summary>
        private const float CloudSpread = 260f;
        private const float WindSpeed = 2.2f;
        private const float RainTile = 24f;
        private const float RainFall = 16f;
        private const float RainbowDistance = 190f;
        private const float LampIntensity = 1.2f;
        private const string VeilShaderResource = "ZenvovanShaders/Text3D";

        private static readonly Color SunColour = new Color(1f, 0.94f, 0.82f);
        private static readonly Color DuskSun = new Color(1f, 0.6f, 0.36f);
        private static readonly Color MoonColour = new Color(0.62f, 0.72f, 1f);
        private static readonly Color DaySky = new Color(0.5f, 0.66f, 0.92f);
        private static readonly Color DayEquator = new Color(0.56f, 0.64f, 0.72f);
        private static readonly Color DayGround = new Color(0.42f, 0.46f, 0.54f);
        private static readonly Color NightSky = new Color(0.22f, 0.28f, 0.48f);
        private static readonly Color NightEquator = new Color(0.18f, 0.22f, 0.36f);
        private static readonly Color NightGround = new Color(0.13f, 0.14f, 0.22f);
        private static readonly Color DayHaze = new Color(0.58f, 0.78f, 0.98f);
        private static readonly Color DuskHaze = new Color(0.98f, 0.7f, 0.56f);
        private static readonly Color NightHaze = new Color(0.1f, 0.13f, 0.26f);
        private static readonly Color DayRainHaze = new Color(0.56f, 0.6f, 0.66f);
        private static readonly Color NightRainHaze = new Color(0.1f, 0.12f, 0.17f);
        private static readonly Color DayTint = new Color(0.32f, 0.52f, 0.98f);
        private static readonly Color NightTint = new Color(0.14f, 0.2f, 0.5f);
        private static readonly Color StormTint = new Color(0.52f, 0.56f, 0.62f);
        private static readonly Color RainCloud = new Color(0.52f, 0.55f, 0.6f);
        private static readonly Color[] RainbowColours =
        {
            new Color(0.95f, 0.25f, 0.25f),
            new Color(1f, 0.55f, 0.15f),
            new Color(1f, 0.9f, 0.2f),
            new Color(0.3f, 0.85f, 0.3f),
            new Color(0.25f, 0.6f, 1f),
            new Color(0.3f, 0.3f, 0.85f),
            new Color(0.6f, 0.3f, 0.85f),
        };

        private GameContext _context;
        private DayClock _clock;
        private WeatherForecast _weather;
        private SkyState _state;

        private Light _sun;
        private Material _sky;
        private Transform _stars;
        private Material _starMaterial;
        private Transform _moon;
        private Transform _cloudRoot;
        private Transform[] _clouds;
        private float[] _cloudSize;
        private Material _cloudMaterial;
        private Transform _rain;
        private Transform _rainbow;
        private readonly List<Light> _lamps = new List<Light>();
        private float _cover;
        private float _rainLevel;
        private float _rainbowLevel;
        private bool _rainbowTold;
        private bool _wasNight;
        private bool _wasDay;

        /// <summary>Weather chatter a client isn't here to hear — the clock runs
        /// whether a screen is open or not. Holds the latest news for two minutes
        /// so it reaches whoever walks back in.</summary>
        private string _heldKey;
        private string _heldIcon;
        private float _heldAt;

        public void Init(GameContext context, Light sun)
        {
            _context = context;
            _clock = context.Story.Progress.Clock;
            _weather = new WeatherForecast(Environment.TickCount);
            _state = context.Sky;
            _sun = sun;
            _sky = RenderSettings.skybox;
            GreyboxPalette palette = context.Palette;

            _starMaterial = new Material(palette.Get(Color.white, true)) { name = "Stars" };
            _stars = SkyMeshes.Show("Stars", transform, SkyMeshes.StarField(700, StarRadius, 11), _starMaterial).transform;

            _moon = Shapes.Visual(PrimitiveType.Sphere, "Moon", transform, Vector3.zero, Vector3.one * 14f,
                palette.Get(new Color(0.95f, 0.95f, 0.88f), true), null, smooth: true).transform;
            NoShadows(_moon.gameObject);

            BuildClouds(palette);

            Transform rain = Shapes.Group("Rain", transform).transform;
            Mesh streaks = SkyMeshes.RainStreaks(900, new Vector3(44f, RainTile, 44f), 5);
            Material rainColour = palette.Get(new Color(0.72f, 0.82f, 0.96f), false);
            SkyMeshes.Show("Tile0", rain, streaks, rainColour);
            SkyMeshes.Show("Tile1", rain, streaks, rainColour).transform.localPosition = Vector3.up * RainTile;
            _rain = rain;

            BuildRainbow(palette);

            Shader veil = Resources.Load<Shader>(VeilShaderResource);
            if (veil != null)
            {
                Material material = new Material(veil) { name = "HorizonVeil", mainTexture = Texture2D.whiteTexture };
                GameObject veilObject = new GameObject("HorizonVeil");
                veilObject.transform.SetParent(transform, false);
                veilObject.AddComponent<HorizonVeil>().Init(material);
            }

            // Cover starts at the current weather rather than easing in from zero.
            _cover = Cover(_weather.Now);
            _wasNight = _clock.IsNight;
            _wasDay = _clock.IsDay;

            // The first frame is applied with zero time, so the sky matches the clock and cover
            // before any Update.
            Apply(Vector3.zero, 0f);
        }

        /// <summary>Hands over lights that belong to the world rather than the player.
        /// They stay off until darkness falls.</summary>
        public void AddLamps(IEnumerable<Light> lamps)
        {
            foreach (Light light in lamps)
            {
                if (light != null)
                {
                    _lamps.Add(light);
                }
            }
        }

        /// <summary>Says a clock thing now, or — if a player is busy in an activity —
        /// files it away for when they come back.</summary>
        private void Tell(string key, string icon)
        {
            // While any player has an activity open, nobody gets the toast now. It waits for
            // Update.
            if (InGame())
            {
                _heldKey = key;
                _heldIcon = icon;
                _heldAt = Time.time;
                return;
            }
            _context.Players.ToastAll(_context.Text.Get(key), icon);
        }

        private bool InGame()
        {
            // This counts as in an activity if any one player is; the other players wait too.
            foreach (Player.LocalPlayer player in _context.Players.All)
            {
                if (player != null && player.Activity.IsOpen)
                {
                    return true;
                }
            }
            return false;
        }

        private void Update()
        {
            if (_clock == null)
            {
                return;
            }

            // A client who walked back in gets the last thing said — once, and only
            // while it is still fresh.
            if (_heldKey != null && !InGame())
            {
                // Only the most recent held message is kept. Each Tell made during an activity
                // overwrites the one before, and one older than 120 seconds is dropped unsaid.
                if (Time.time - _heldAt < 120f)
                {
                    _context.Players.ToastAll(_context.Text.Get(_heldKey), _heldIcon);
                }
                _heldKey = null;
            }

            float dt = Time.deltaTime;
            // With no players the clock and forecast stand still, but the easing below keeps
            // running toward the current weather.
            bool seen = _context.Players.All.Count > 0;
            Vector3 focus = Focus();
            // West of the interiors line the weather is not shown or announced.
            bool overGreyboxNow = focus.x > InteriorsWestOf;
            bool paused = !seen;

            if (!paused)
            {
                float hours = _clock.Advance(dt);
                Weather was = _weather.Now;
                if (_weather.Advance(hours))
                {
                    // Each new rain may bring a new rainbow; the weather toast only
                    // comes over the greybox.
                    if (_weather.Now == Weather.Rain)
                    {
                        _rainbowTold = false;
                    }
                    if (overGreyboxNow)
                    {
                        WeatherChanged(was, _weather.Now);
                    }
                }
                if (!_wasNight && _clock.IsNight)
                {
                    Tell("toast.nightfall", "moon");
                }
                if (!_wasDay && _clock.IsDay)
                {
                    Tell("toast.morning", "sun");
                }
            }
            // The edge flags are refreshed every frame, including while paused, so one crossing
            // toasts only once.
            _wasNight = _clock.IsNight;
            _wasDay = _clock.IsDay;

            // Weather eases in; a hurrying clock hurries it along.
            float hurry = _clock.Hurrying ? 40f : 1f;
            _cover = Mathf.MoveTowards(_cover, Cover(_weather.Now), dt * 0.05f * hurry);
            // Rain only starts once cover has eased past 0.85. At 0.05 per second that takes 3
            // seconds from Cloudy and about 15 from Clear, both divided by 40 while the clock is
            // hurrying.
            float wantedRain = _weather.Now == Weather.Rain && _cover > 0.85f ? 1f : 0f;
            _rainLevel = Mathf.MoveTowards(_rainLevel, wantedRain, dt * 0.2f * hurry);

            // A rainbow belongs to a moment, not a state: sun through rain that is over.
            bool sunAndRainJustMet = _clock.Sun().Item1 > 4f && _clock.Daylight > 0.7f;
            // A bow needs the forecast's flag, a high sun in daylight, and rain that has almost
            // stopped. Because rain suppresses it, the bow shows once the rain level has eased
            // back below 0.1.
            bool wantBow = _weather.Rainbow && sunAndRainJustMet && _rainLevel < 0.1f;
            // The toast goes out once per rain spell. The flag is cleared only when a new rain
            // begins.
            if (wantBow && !_rainbowTold && seen && overGreyboxNow)
            {
                _rainbowTold = true;
                Tell("toast.weather_rainbow", "rainbow");
            }
            _rainbowLevel = Mathf.MoveTowards(_rainbowLevel, wantBow ? 1f : 0f, dt * 0.25f * hurry);

            Apply(focus, dt);
        }

        private void WeatherChanged(Weather was, Weather now)
        {
            if (now == Weather.Rain)
            {
                _rainbowTold = false; // each rain can own its own bow
                Tell("toast.weather_rain", "rain");
                return;
            }
            // Cloud only counts coming in from clear skies: leaving the rain is not
            // cloud weather arriving.
            if (now == Weather.Cloudy && was == Weather.Clear)
            {
                Tell("toast.weather_cloudy", "cloud");
            }
        }

        private static float Cover(Weather weather)
        {
            switch (weather)
            {
                case Weather.Cloudy: return 0.7f;
                case Weather.Clear: return 0.12f;
                default: return 1f;
            }
        }

        private void Apply(Vector3 focus, float dt)
        {
            float day = _clock.Daylight;
            float over = _cover;
            float sunLevel = _rainLevel;
            // This is 0 at full night and full day and peaks at 1 when day is 0.5, so warm dusk
            // tints are strongest at the changeover.
            float dusk = day > 0f && day < 1f ? Mathf.Sin(day * Mathf.PI) : 0f;
            (float sunAltitude, float sunAzimuth) = _clock.Sun();
            (float moonAltitude, float moonAzimuth) = _clock.Moon();
            bool sunUp = day >= 0.5f;
            // The sun lights the scene from day 0.5 upward and the moon below it. The altitudes
            // are floored at 6° and 14° so the light's angle never reaches the horizon.
            Vector3 toBody = sunUp
                ? Direction(Mathf.Max(sunAltitude, 6f), sunAzimuth)
                : Direction(Mathf.Max(moonAltitude, 14f), moonAzimuth);

            // The light never sinks below a few degrees, so a low sun or moon does not
            // throw endless shadows across the ground.
            _sun.transform.rotation = Quaternion.LookRotation(-toBody);
            // The light dims near day 0.5, which is the switch between sun and moon, so the swap
            // happens while the light is dim. At day 0.5 it is 0.2; at day 0.4 it is 0.2 + 0.8 *
            // 0.4 = 0.52; at 0.25 or 0.75 and beyond it is fully 1.
            float peek = Mathf.Lerp(0.2f, 1f, Mathf.Clamp01(Mathf.Abs(day - 0.5f) * 4f));
            _sun.color = sunUp ? Color.Lerp(SunColour, DuskSun, dusk * 0.8f) : MoonColour;
            _sun.intensity = (sunUp ? 1.4f : 0.5f) * peek * (1f - 0.5f * over);
            // Overcast is soft shadow, not none and not the same as night.
            _sun.shadowStrength = 0.82f * (1f - 0.6f * over);

            // Overcast: same hues, less of them.
            float dim = over * 0.5f;
            RenderSettings.ambientSkyColor = Overcast(Color.Lerp(NightSky, DaySky, day), dim);
            RenderSettings.ambientEquatorColor = Overcast(Color.Lerp(NightEquator, DayEquator, day), dim);
            RenderSettings.ambientGroundColor = Overcast(Color.Lerp(NightGround, DayGround, day), dim);
            RenderSettings.fogColor = Color.Lerp(
                Color.Lerp(Color.Lerp(NightHaze, DayHaze, day), DuskHaze, dusk * 0.6f),
                Color.Lerp(NightRainHaze, DayRainHaze, day), over * 0.7f);
            RenderSettings.fogStartDistance = Mathf.Lerp(Mathf.Lerp(150f, 90f, day), 45f, sunLevel);
            // Rain pulls the fog in; its end never passes FogEndsBy, so the veil sits
            // past it.
            const float veilSafeFogEnd = FogEndsBy;
            // This is the only bound on the fog end that the veil depends on. Raising FogEndsBy
            // past MaxRadius + 15 leaves a gap between the veil and the fog.
            RenderSettings.fogEndDistance = Mathf.Min(
                Mathf.Lerp(Mathf.Lerp(560f, 340f, day), 220f, sunLevel),
                veilSafeFogEnd);

            if (_sky != null)
            {
                _sky.SetFloat("_Exposure", Mathf.Lerp(0.18f, LampIntensity, day) * (1f - 0.35f * over));
                _sky.SetColor("_SkyTint", Color.Lerp(Color.Lerp(NightTint, DayTint, day), StormTint, over * 0.7f));
                _sky.SetFloat("_AtmosphereThickness", 0.6f + dusk * 0.5f);
                _sky.SetColor("_GroundColor", RenderSettings.fogColor);
                _sky.SetFloat("_SunSize", sunUp ? 0.045f * (1f - 0.8f * over) : 0f);
            }

            // Cloud cover hides the stars.
            float starsLevel = (1f - day) * (1f - 0.9f * over);
            // Stars fade with daylight and with cover. Below 0.02 the whole field is switched off
            // rather than drawn invisible.
            _stars.gameObject.SetActive(starsLevel > 0.02f);
            _stars.position = focus;
            _starMaterial.color = Color.Lerp(NightTint, Color.white, starsLevel);
            _starMaterial.SetColor("_EmissionColor", Color.white * 0.9f * starsLevel);

            // The moon hides once it is more than 3° below the horizon or once day passes 0.9.
            _moon.gameObject.SetActive(moonAltitude > -3f && day < 0.9f);
            _moon.position = focus + Direction(moonAltitude, moonAzimuth) * MoonDistance;

            Clouds(dt, over, sunLevel);

            // Rain is a sheet falling around the camera; it and the rainbow are only
            // shown over the greybox.
            bool overGreybox = focus.x > InteriorsWestOf;
            // Rain streaks appear only above a level of 0.25, so a light fade-in shows no sheet.
            bool visible = sunLevel > 0.25f && overGreybox;
            _rain.gameObject.SetActive(visible);
            if (visible)
            {
                // Two tiles of matching streaks scroll past the camera one after the other.
                _rain.position = new Vector3(focus.x, focus.y - 6f - Mathf.Repeat(Time.time * RainFall, RainTile), focus.z);
            }
            _rainbow.gameObject.SetActive(_rainbowLevel > 0.01f && overGreybox);
            if (_rainbow.gameObject.activeSelf)
            {
                // The bow stands opposite the sun's azimuth, 190 units out. Its centre is 28 units
                // below ground, so less than a half-ring shows.
                Vector3 away = Direction(0f, sunAzimuth + 180f); // opposite the sun, at the horizon
                _rainbow.position = new Vector3(focus.x, -28f, focus.z) + away * RainbowDistance;
                _rainbow.rotation = Quaternion.LookRotation(away);
                // SmoothStep keeps the bow from popping at both ends of its fade.
                _rainbow.localScale = Vector3.one * Mathf.SmoothStep(0f, 1f, _rainbowLevel);
            }

            // Lamps come on as night falls.
            float night = Mathf.Clamp01((0.75f - day) * 4f);
            _context.Palette.SetNight(night);
            foreach (Light lamp in _lamps)
            {
                if (lamp == null) continue;
                // Lamps are disabled, not just dimmed to zero, once the ramp falls under 0.01.
                lamp.enabled = night > 0.01f;
                lamp.intensity = LampIntensity * night;
            }

            _state.Night = 1f - day;
            // Rain is reported as none west of the interiors line, matching what is drawn.
            _state.Rain = overGreybox ? sunLevel : 0f;
            _state.Weather = _weather.Now;
        }

        /// <summary>Less colour, not another colour: overcast is the same hues turned
        /// down, so night can never read as weather.</summary>
        private static Color Overcast(Color colour, float amount)
        {
            float grey = colour.grayscale;
            // For example, at amount 0.5 a colour goes halfway to its own grey and then keeps 85%
            // of its brightness.
            return Color.Lerp(colour, new Color(grey, grey, grey), amount) * (1f - 0.3f * amount);
        }

        private static Vector3 Direction(float elevation, float azimuth)
        {
            float up = elevation * Mathf.Deg2Rad;
            float south = azimuth * Mathf.Deg2Rad;
            return new Vector3(Mathf.Sin(south) * Mathf.Cos(up), Mathf.Sin(up), Mathf.Cos(south) * Mathf.Cos(up));
        }

        private void BuildClouds(GreyboxPalette palette)
        {
            _cloudMaterial = new Material(palette.Get(GreyboxPalette.White, false)) { name = "Clouds" };
            _cloudRoot = Shapes.Group("Clouds", transform).transform;
            _clouds = new Transform[CloudCount];
            _cloudSize = new float[CloudCount];
            // A fixed seed gives the same cloud layout every run, while the forecast at the top of
            // Init is seeded from the tick count and differs per run.
            System.Random random = new System.Random(3);
            for (int i = 0; i < CloudCount; i++)
            {
                float angle = i * 137.508f * Mathf.Deg2Rad; // golden angle: spread, no ring
                // The square-root spacing keeps the density even across the disc instead of
                // bunching clouds at the centre. Cloud 0 sits about 39 units out and cloud 21 sits
                // just inside 260.
                float distance = CloudSpread * Mathf.Sqrt((i + 0.5f) / CloudCount);
                Transform cloud = Shapes.Group("Cloud" + i, _cloudRoot,
                    new Vector3(Mathf.Cos(angle) * distance, 62f + (float)random.NextDouble() * 22f, Mathf.Sin(angle) * distance)).transform;
                int puffs = 4 + random.Next(4);
                for (int j = 0; j < puffs; j++)
                {
                    float size = 9f + (float)random.NextDouble() * 9f;
                    float along = (j - (puffs - 1) / 2f) * 7.5f + ((float)random.NextDouble() - 0.5f) * 4f;
                    float across = ((float)random.NextDouble() - 0.5f) * 9f;
                    NoShadows(Shapes.Visual(PrimitiveType.Sphere, "Puff", cloud,
                        new Vector3(along, size * 0.18f, across),
                        new Vector3(size, size * 0.62f, size * 0.85f), _cloudMaterial, null, smooth: true));
                }
                // Clouds start at zero scale. Clouds() grows only as many as the cover allows.
                cloud.localScale = Vector3.zero; // hidden until clouds mean cloudy
                _clouds[i] = cloud;
            }
        }

        private void Clouds(float dt, float cover, float rain)
        {
            // The number of clouds allowed to grow follows cover. Clear (0.12) gives 5, Cloudy
            // (0.7) gives 16, and rain (1) gives all 22. The clouds with the lowest indices appear
            // first.
            int shown = Mathf.RoundToInt(Mathf.Lerp(3f, CloudCount, cover));
            for (int i = 0; i < _clouds.Length; i++)
            {
                Transform cloud = _clouds[i];
                Vector3 position = cloud.localPosition;
                position.x += WindSpeed * (0.8f + 0.03f * (i % 7)) * dt;
                // Wind only moves clouds along +x, so only that edge wraps.
                if (position.x > CloudSpread) position.x -= CloudSpread * 2f;
                cloud.localPosition = position;
                // Clouds grow or shrink at 0.15 per second, about 6.7 seconds from nothing to full
                // size. This does not speed up with a hurrying clock.
                _cloudSize[i] = Mathf.MoveTowards(_cloudSize[i], i < shown ? 1f : 0f, dt * 0.15f);
                float size = _cloudSize[i];
                // The same cloud reads bigger under heavier cover: 1.4 times as large at full
                // cover.
                cloud.localScale = new Vector3(size, size, size) * (1f + 0.4f * cover);
                cloud.gameObject.SetActive(size > 0.01f);
            }
            // Clouds only darken once cover passes 0.7, reaching 0.6 grey at full cover, or sooner
            // while it rains.
            _cloudMaterial.color = Color.Lerp(GreyboxPalette.White, RainCloud, Mathf.Max(rain, (cover - 0.7f) * 2f));
        }

        /// <summary>A rainbow is seven coloured half-rings, built once and hidden until
        /// the rain breaks.</summary>
        private void BuildRainbow(GreyboxPalette palette)
        {
            _rainbow = Shapes.Group("Rainbow", transform).transform;
            for (int i = 0; i < RainbowColours.Length; i++)
            {
                // Each band is 4.2 wide. The seven bands fill radii 120 down to 90.6, with red
                // outermost.
                float outer = 120f - 4.2f * (i + 1);
                Mesh band = SkyMeshes.Annulus(outer, 120f - 4.2f * i, 48, 0f, 180f);
                SkyMeshes.Show("Band" + i, _rainbow, band, palette.Get(RainbowColours[i], true));
            }
            _rainbow.gameObject.SetActive(false);
        }


        private Vector3 Focus()
        {
            foreach (Player.LocalPlayer player in _context.Players.All)
            {
                // The first non-null player decides where the sky is centred. With none, the sky
                // centres on the origin.
                if (player != null) return player.transform.position;
            }
            return Vector3.zero;
        }

        private static void NoShadows(GameObject go)
        {
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer == null) return;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }
    }

    /// <summary>The horizon veil: a tilted ring of haze colour round the rim of the
    /// view, always centred on the camera. Built from tilt rows rather than one flat
    /// ring, fading from opaque below the horizon to clear a few degrees above it. Its
    /// colour is the fog's.</summary>
    public sealed class HorizonVeil : MonoBehaviour
    {
        private const int Segments = 72;
        private const float MaxRadius = 340f;
        /// <summary>Tilt above the horizon and opacity, per vertex row.</summary>
        private static readonly (float degrees, float alpha)[] Rows =
        {
            (-35f, 1f), (0f, 1f), (1.5f, 0.8f), (4f, 0.4f), (7f, 0.12f), (10f, 0f),
        };

        private Material _material;
        private Renderer _renderer;

        public void Init(Material haze)
        {
            _material = haze;
            gameObject.AddComponent<MeshFilter>().sharedMesh = Wall();
            _renderer = gameObject.AddComponent<MeshRenderer>();
            _renderer.sharedMaterial = _material;
            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _renderer.receiveShadows = false;
            _renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            _renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            // The veil stays off until a camera passes the check in BeforeCull. This also stops it
            // drawing at a stale place.
            _renderer.enabled = false;
        }

        private void OnEnable()
        {
            // Both: a pipeline runs one and skips the other.
            Camera.onPreCull += BeforeCull;
            UnityEngine.Rendering.RenderPipelineManager.beginCameraRendering += BeforePipelineRender;
        }

        private void OnDisable()
        {
            Camera.onPreCull -= BeforeCull;
            UnityEngine.Rendering.RenderPipelineManager.beginCameraRendering -= BeforePipelineRender;
        }

        private void BeforePipelineRender(UnityEngine.Rendering.ScriptableRenderContext context, Camera camera)
        {
            BeforeCull(camera);
        }

        private void BeforeCull(Camera camera)
        {
            // A camera can fire before Init has run.
            if (_renderer == null) return;
            // Only perspective game cameras with a far view and linear fog get the
            // veil. Underwater the water is the wall and must not get its own tint.
            bool visible = camera.cameraType == CameraType.Game && !camera.orthographic
                && camera.farClipPlane > 360f && RenderSettings.fog && RenderSettings.fogMode == FogMode.Linear
                && !Underwater(camera);
            _renderer.enabled = visible;
            if (!visible) return;

            transform.position = camera.transform.position;
            // The rotation is reset because the rows are built level. Only the position follows
            // the camera.
            transform.rotation = Quaternion.identity;
            // Just inside the fog end, clamped.
            transform.localScale = Vector3.one * Mathf.Clamp(RenderSettings.fogEndDistance - 15f, 120f, MaxRadius);
            // Same colour as the fog.
            Color colour = RenderSettings.fogColor;
            // The veil's fade comes from vertex alpha, so the material colour stays opaque.
            colour.a = 1f;
            _material.color = colour;
        }

        private static bool Underwater(Camera camera)
        {
            global::DralaRia.Game.Cameras.UnderwaterView view = camera.GetComponent<global::DralaRia.Game.Cameras.UnderwaterView>();
            return view != null && view.IsUnderwater;
        }

        private static Mesh Wall()
        {
            Vector3[] vertices = new Vector3[(Segments + 1) * Rows.Length];
            Color[] colours = new Color[vertices.Length];
            Vector2[] uvs = new Vector2[vertices.Length];
            for (int segment = 0; segment <= Segments; segment++)
            {
                float azimuth = segment * Mathf.PI * 2f / Segments;
                for (int row = 0; row < Rows.Length; row++)
                {
                    int index = segment * Rows.Length + row;
                    // Each vertex sits on the unit circle at a height of tan(row angle), so once
                    // scaled by the radius every row is seen from the centre at exactly its tilt.
                    // For example, the 10° row rises to 0.176 and the -35° row drops to -0.70.
                    vertices[index] = new Vector3(Mathf.Cos(azimuth), Mathf.Tan(Rows[row].degrees * Mathf.Deg2Rad), Mathf.Sin(azimuth));
                    colours[index] = new Color(1f, 1f, 1f, Rows[row].alpha);
                    uvs[index] = new Vector2(0.5f, 0.5f);
                }
            }
            // There are two triangles per quad between neighbouring rows. The ring closes because
            // segment 72 repeats the position of segment 0.
            int[] triangles = new int[Segments * (Rows.Length - 1) * 6];
            int cursor = 0;
            for (int segment = 0; segment < Segments; segment++)
            {
                for (int row = 0; row < Rows.Length - 1; row++)
                {
                    int lo = segment * Rows.Length + row;
                    int hi = lo + Rows.Length;
                    triangles[cursor++] = lo; triangles[cursor++] = lo + 1; triangles[cursor++] = hi;
                    triangles[cursor++] = hi; triangles[cursor++] = lo + 1; triangles[cursor++] = hi + 1;
                }
            }
            // Bounds cover the whole ring, including its steepest rows.
            return new Mesh { name = "HorizonVeil", vertices = vertices, colors = colours, uv = uvs, triangles = triangles,
                bounds = new Bounds(Vector3.zero, new Vector3(2.2f, 2f, 2.2f)) };
        }
    }
}
