using DralaRia.Game.Controls;
using DralaRia.Game.Intro;
using DralaRia.Game.World;
using DralaRia.Persistence;
using UnityEngine;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>
    /// The page's own loading screen, drawn over the black gap between closing its
    /// curtain and the game being ready. The curtain still sits there through that
    /// seam; going from curtain straight to a black screen looked like a crash.
    ///
    /// It shows the same sky and the same rainbow bar as the web loader (loader/index.html),
    /// so the reload to load the city's asset bundles never changes the picture.
    /// </summary>
    public sealed class LoadingScreen : MonoBehaviour
    {
        // No headline of its own: it is in the title's voice, so it must be the title's
        // face too (the loader page's own display face, not a system font).
        private const string HeavyFont = "ZenvovanFonts/Nunito-Black";
        private static readonly Color SkyTop = new Color(0.45f, 0.72f, 0.98f);
        private static readonly Color SkyBottom = new Color(0.86f, 0.95f, 1f);
        private static readonly Color Ink = new Color(0.16f, 0.22f, 0.4f);
        private static readonly Color Track = new Color(1f, 1f, 1f, 0.75f);
        private static readonly Color[] Rainbow =
        {
            new Color(0.98f, 0.36f, 0.42f), new Color(1f, 0.62f, 0.25f), new Color(1f, 0.85f, 0.27f),
            new Color(0.45f, 0.82f, 0.38f), new Color(0.27f, 0.66f, 0.98f), new Color(0.62f, 0.45f, 0.95f)
        };

        /// <summary>How far along the loading is, between 0 (nothing yet) and 1 (ready).</summary>
        public float Progress { get; set; }

        // A web build's loading already filled the first piece of the bar, on the page.
        public const float WebStart = 0.5f;

        private GUIStyle _line;
        private GUIStyle _title;
        private Texture2D _sky, _rainbow;
        private TitleLogo _logo; // the same logo the title screen uses, or of the game's name
        private bool _loaded;

        // The bar moves towards progress at a steady pace rather than jumping to it, so
        // the bits between the real steps still read as loading and not as a stall. It is
        // clipped by progress, so it can never claim more than what is actually done.
        private float _shown;
        private const float CatchUp = 1.5f;

        private static float Start => Application.platform == RuntimePlatform.WebGLPlayer ? WebStart : 0f;

        public static LoadingScreen Show(GameObject host)
        {
            return host.AddComponent<LoadingScreen>();
        }

        /// <summary>Where this step of the game sits in all of it, as a 0-1 progress value.</summary>
        public const float ContentPart = 0.12f;
        public const float CityPart = 0.9f;

        /// <summary>"Loading..." in the player's language, like everything else in the game.</summary>
        public static string Loading(string language)
        {
            switch (language)
            {
                case "ca": return "Carregant...";
                case "de": return "Wird geladen...";
                case "fr": return "Chargement...";
                case "it": return "Caricamento...";
                case "pt": return "Carregando...";
                case "ru": return "Загрузка...";
                case "tr": return "Yükleniyor...";
                case "id": return "Memuat...";
                case "vi": return "Đang tải...";
                case "sw": return "Inapakia...";
                case "tl": return "Naglo-load...";
                case "en": return "Loading...";
                // Any code not listed, including an empty one, falls back to Spanish.
                default: return "Cargando...";
            }
        }

        private void OnGUI()
        {
            // Layout events are skipped so the bar's timing and drawing run once per frame.
            if (Event.current.type != EventType.Repaint) return; // GUI.* draws only in Repaint
            GUI.depth = -1000;
            Load();

            // The bar moves towards its target at a steady pace instead of jumping to it.
            var now = Time.realtimeSinceStartup;
            // The first frame has no previous draw to measure from, so it moves nothing; the step
            // is in real time, so a zero time scale does not freeze the bar.
            var elapsed = _lastDraw < 0f ? 0f : (now - _lastDraw) * CatchUp;
            _lastDraw = now;
            // Progress is clamped to 0-1 and mapped onto the part of the bar still left: on the
            // web, progress 0.5 shows as 0.75.
            _shown = Mathf.MoveTowards(_shown, Mathf.Lerp(Start, 1f, Mathf.Clamp01(Progress)), elapsed);

            float w = Screen.width, h = Screen.height;
            GUI.DrawTexture(new Rect(0, 0, w, h), _sky, ScaleMode.StretchToFill, false);

            // The game's logo when there is one, or the game's name in a heavy face - the
            // same thing the title screen shows, so loading never introduces a second look.
            var logoTop = h * 0.34f; // below it: the bar sits under the logo, as on the loader page
            if (_logo != null)
            {
                // Three-quarters of the space above the bar, capped at a measure that
                // cannot run into the track whatever the aspect - the picture's aspect
                // ignored, it filled its box edge to edge and cut itself off.
                var measure = Mathf.Min(w * 0.8f, logoTop * _logo.Aspect);
                // The height follows from the chosen width, so the logo keeps its aspect; it is
                // then drawn with its bottom at 42% of the screen height.
                logoTop = measure / _logo.Aspect;
                _logo.DrawStill(new Rect((w - measure) / 2f, h * 0.42f - logoTop, measure, logoTop));
            }
            else
            {
                _title.fontSize = Mathf.RoundToInt(h * 0.1f);
                GUI.Label(new Rect(0, h * 0.22f, w, h * 0.18f), "DralaRia", _title);
            }

            // The same bar as the loader page: a white track with the rainbow growing in it.
            float width = Mathf.Min(w * 0.6f, h * 1.1f), height = Mathf.Max(14f, h * 0.035f);
            var rect = new Rect((w - width) / 2f, h * 0.58f, width, height);
            float round = height / 2f, pad = Mathf.Max(3f, height * 0.16f);
            GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Track, 0, round);
            var fill = new Rect(rect.x + pad, rect.y + pad, rect.width - pad * 2f, rect.height - pad * 2f);
            // The fill is at least as wide as it is tall, so any start shows a round pip rather
            // than a sliver; at zero nothing is drawn at all.
            float filled = Mathf.Max(fill.height, fill.width * _shown); // never narrower than a pip
            if (_shown > 0f)
            {
                // The group clips the full-width rainbow to the filled width, so the colours stay
                // put as the bar grows instead of squeezing into it.
                GUI.BeginGroup(new Rect(fill.x, fill.y, filled, fill.height));
                GUI.DrawTexture(new Rect(0, 0, fill.width, fill.height), _rainbow, ScaleMode.StretchToFill, true, 0, Color.white, 0, fill.height / 2f);
                GUI.EndGroup();
            }

            _line.fontSize = Mathf.RoundToInt(h * 0.04f);
            GUI.Label(new Rect(0, rect.yMax + h * 0.03f, w, h * 0.07f),
                Loading(LanguageSetting.Code) + "  " + Mathf.RoundToInt(_shown * 100f) + "%", _line);

            if (!_told) { _told = true; PageLoadingGoes(); }
        }

        private bool _told;

        private static void PageLoadingGoes() { }

        private float _lastDraw = -1f;

        private void Load()
        {
            // Textures and styles are built on the first repaint, because GUI.skin is only usable
            // inside OnGUI.
            if (_loaded) return;
            _loaded = true;
            // The bar starts where the web page left off, so it never jumps back.
            _shown = Start;

            // The same sky the loader page uses, built with the same two colours.
            _sky = new Texture2D(1, 64) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };
            // Row 0 is the bottom of the texture, so the pale colour sits low and the deep blue at
            // the top.
            for (int i = 0; i < 64; i++)
                _sky.SetPixel(0, i, Color.Lerp(SkyBottom, SkyTop, i / 63f));
            _sky.Apply();

            _rainbow = new Texture2D(256, 1) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };
            for (int i = 0; i < 256; i++)
            {
                // Spreads the six colours over 256 pixels: pixel 255 gives t = 5, and j is capped
                // at 4 so Rainbow[j + 1] stays in range.
                float t = i / 255f * (Rainbow.Length - 1);
                int j = Mathf.Min(Mathf.FloorToInt(t), Rainbow.Length - 2);
                _rainbow.SetPixel(i, 0, Color.Lerp(Rainbow[j], Rainbow[j + 1], t - j));
            }
            _rainbow.Apply();

            _logo = TitleLogo.Load(); // null in the editor: the name in the heavy face is used instead
            var heavy = Resources.Load<Font>(HeavyFont);
            _title = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, font = heavy };
            _title.normal.textColor = Ink;
            _line = new GUIStyle(_title);
        }

        private void OnDestroy()
        {
            // The textures are hidden from the scene and unloading, so they would outlive this
            // component unless destroyed here.
            if (_sky != null) Destroy(_sky);
            if (_rainbow != null) Destroy(_rainbow);
        }
    }
}
