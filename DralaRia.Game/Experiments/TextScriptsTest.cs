using UnityEngine;
using UnityEngine.TextCore.Text;
using UnityEngine.UIElements;

namespace DralaRia.Experiments
{
    /// <summary>
    /// Una prueba desechable de los sistemas de escritura que el juego real
    /// todavía no soporta: CJK (chino/japonés/coreano), árabe (que va de
    /// derecha a izquierda) y devanagari (hindi, y parecidos).
    ///
    /// Para UI Toolkit la fuente se convierte en runtime con
    /// <see cref="FontAsset.CreateFontAsset"/> y se pinta con el generador de
    /// texto avanzado.
    ///
    /// Hay dos cajas en pantalla para poder comparar en una sola ejecución.
    /// La de la izquierda es en UI Toolkit. La de la derecha es en IMGUI
    /// adrede, y también muestra que un mismo script camina distinto según
    /// el sistema que lo pinta.
    ///
    /// No es un componente que se deje agregado en la escena de inicio. Es para
    /// correrlo unos minutos en una escena aparte y después borrarlo.
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public sealed class TextScriptsTest : MonoBehaviour
    {
        // Las fuentes viven en Resources y se cargan por nombre: no ocupan
        // lugar en el editor y, sobre todo, no hacen falta para que el juego
        // funcione. Si se borra este script, se borran juntas y no queda nada.
        private const string FontFolder = "ZenvovanTestFonts/";
        private const string LatinFont = "ZenvovanFonts/Nunito-Bold";

        private static readonly Sample[] Samples =
        {
            new Sample(
                "Chino",
                "NotoSansSC-Bold",
                false,
                "学习人生：一生都在学习。",
                "你好，你叫什么名字？ 2026年"),
            new Sample(
                "Árabe",
                "NotoSansArabic-Bold",
                true,
                "ليرني لايف: حياة كاملة للتعلّم.",
                "مرحبًا، ما اسمك؟ عام 2026"),
            new Sample(
                "Hindi",
                "NotoSansDevanagari-Bold",
                false,
                "लर्नी लाइफ़: सीखने के लिए पूरी ज़िंदगी।",
                "नमस्ते, तुम्हारा नाम क्या है? 2026"),
        };

        /// <summary>
        /// Both systems share this size, so glyph sizes can be compared directly.
        /// </summary>
        private const int TextSize = 40;

        private Font[] _fonts;
        private Font _latin;

        // IMGUI
        private GUIStyle[] _styles;
        private GUIStyle _heading;

        private void OnEnable()
        {
            _latin = Resources.Load<Font>(LatinFont);

            _fonts = new Font[Samples.Length];
            for (int i = 0; i < Samples.Length; i++)
            {
                // The path is the folder prefix plus the sample's font name, for example
                // "ZenvovanTestFonts/NotoSansSC-Bold".
                _fonts[i] = Resources.Load<Font>(FontFolder + Samples[i].Font);
            }

            VisualElement root = GetComponent<UIDocument>().rootVisualElement;
            // Clearing first keeps a disable/enable cycle from stacking a second copy of every
            // label.
            root.Clear();

            // Toda la caja izquierda fija, de la mitad del ancho como en IMGUI,
            // para que las dos columnas queden parejas y se puedan comparar.
            root.style.position = Position.Absolute;
            root.style.left = 0f;
            root.style.top = 0f;
            root.style.bottom = 0f;
            root.style.width = Length.Percent(50f);
            root.style.paddingLeft = 30f;
            root.style.paddingTop = 20f;
            root.style.backgroundColor = new Color(0.08f, 0.1f, 0.16f);

            root.Add(Heading("UI Toolkit, texto avanzado (lo nuevo)"));

            for (int i = 0; i < Samples.Length; i++)
            {
                Sample sample = Samples[i];
                root.Add(Heading(sample.Name));

                // When a font is missing, a placeholder heading replaces its lines and the loop
                // continues, so the other scripts still render. IMGUI gets a null font for that
                // sample and falls back to its default font.
                if (_fonts[i] == null)
                {
                    root.Add(Heading($"(falta la fuente {sample.Font})"));
                    continue;
                }

                // A new font asset is built from the loaded Font every time OnEnable runs, once
                // per sample that has a font.
                FontAsset asset = FontAsset.CreateFontAsset(_fonts[i]);
                FontDefinition definition = FontDefinition.FromSDFFont(asset);

                foreach (string line in sample.Lines)
                {
                    var label = new Label(line);

                    // UI Toolkit, con el generador de texto avanzado.
                    label.style.unityFontDefinition = definition;
                    label.style.unityTextGenerator = TextGeneratorType.Advanced;
                    label.style.fontSize = TextSize;
                    label.style.color = Color.white;
                    label.style.marginBottom = 6f;

                    // Árabe se lee de derecha a izquierda y se alinea a la
                    // derecha.
                    if (sample.RightToLeft)
                    {
                        // The RTL direction, the right alignment and a right margin that mirrors
                        // the 30 px left padding all apply together to right-to-left samples only.
                        label.languageDirection = LanguageDirection.RTL;
                        label.style.unityTextAlign = TextAnchor.MiddleRight;
                        label.style.marginRight = 30f;
                    }

                    root.Add(label);
                }
            }
        }

        private Label Heading(string text)
        {
            var label = new Label(text);

            // Without the Latin font, headings keep the default font instead of failing.
            if (_latin != null)
            {
                label.style.unityFont = _latin;
            }

            label.style.fontSize = 26f;
            label.style.color = new Color(1f, 0.85f, 0.4f);
            label.style.marginTop = 14f;
            return label;
        }

        // IMGUI: para cada renglón se usa el estilo que corresponde a su
        // idioma en lugar de cambiar uno solo antes de cada dibujo.
        private void OnGUI()
        {
            // The styles are built on the first OnGUI call and then reused. They read _fonts,
            // which OnEnable has already filled by then.
            if (_styles == null)
            {
                _heading = new GUIStyle
                {
                    font = _latin,
                    fontSize = 26,
                    normal = { textColor = new Color(1f, 0.85f, 0.4f) },
                };

                _styles = new GUIStyle[Samples.Length];
                for (int i = 0; i < Samples.Length; i++)
                {
                    _styles[i] = new GUIStyle
                    {
                        font = _fonts[i],
                        fontSize = TextSize,
                        normal = { textColor = Color.white },
                        alignment = Samples[i].RightToLeft ? TextAnchor.UpperRight : TextAnchor.UpperLeft,
                    };
                }
            }

            // La mitad derecha de la pantalla, al lado de las de UI Toolkit,
            // para poder comparar las dos bajo las mismas cadenas.
            float left = (Screen.width / 2f) + 30f;
            // The box starts 30 px past the midpoint and leaves 30 px on the right. On a 1920-wide
            // screen, left is 990 and width is 900.
            float width = (Screen.width / 2f) - 60f;
            float y = 34f;

            GUI.Label(new Rect(left, y, width, 40f), "IMGUI (lo que usa el juego hoy)", _heading);
            // Vertical layout: the title takes 34 + 54, so the first heading sits at 88. Each
            // sample adds 40 + 2 × 60 = 160, so the three samples end at y = 568.
            y += 54f;

            for (int i = 0; i < Samples.Length; i++)
            {
                GUI.Label(new Rect(left, y, width, 40f), Samples[i].Name, _heading);
                y += 40f;

                foreach (string line in Samples[i].Lines)
                {
                    GUI.Label(new Rect(left, y, width, 60f), line, _styles[i]);
                    y += 60f;
                }
            }
        }

        private readonly struct Sample
        {
            /// <summary>
            /// The lines come in as params, so each sample can carry any number of strings. Both
            /// columns draw every one of them.
            /// </summary>
            public Sample(string name, string font, bool rightToLeft, params string[] lines)
            {
                Name = name;
                Font = font;
                RightToLeft = rightToLeft;
                Lines = lines;
            }

            public string Name { get; }
            public string Font { get; }
            public bool RightToLeft { get; }
            public string[] Lines { get; }
        }
    }
}
