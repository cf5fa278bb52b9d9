using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A colour that fills the screen and fades — the reward burst. Drawn by <see cref="OnGUI"/>
    /// over the whole screen, and destroyed once it has faded.
    /// </summary>
    public sealed class ScreenFlash : MonoBehaviour
    {
        Color _color;
        float _hold;
        float _fade;
        float _age;

        public static void Show(Color color, float hold, float fade)
        {
            var go = new GameObject("ScreenFlash");
            var flash = go.AddComponent<ScreenFlash>();
            flash._color = color;
            flash._hold = hold;
            // Kept above zero because OnGUI divides by the fade; a zero fade would give a division
            // by zero.
            flash._fade = Mathf.Max(0.01f, fade);
        }

        void Update()
        {
            // Unscaled, so the flash still fades and is destroyed while the game is paused with a
            // time scale of zero.
            _age += Time.unscaledDeltaTime;
            if (_age > _hold + _fade) Destroy(gameObject);
        }

        void Awake()
        {
            useGUILayout = false;
        }

        void OnGUI()
        {
            // Drawn above the other IMGUI panels.
            GUI.depth = -1000;
            // Held at full strength, then an eased (squared) fade so the burst ends softly.
            float a = _age <= _hold ? 1f : 1f - Mathf.Clamp01((_age - _hold) / _fade);
            Color previous = GUI.color;
            // Squared alpha: halfway through the fade a is 0.5 and the drawn alpha is 0.25.
            GUI.color = new Color(_color.r, _color.g, _color.b, a * a);
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = previous;
        }
    }
}
