using System.Collections.Generic;
using DralaRia.Game.Characters;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The 3D world's own toggle for the toon look. The menu still has its
    /// master switch; this one lets someone who finds it too loud keep their
    /// favourite styling everywhere else.
    ///
    /// It works by SHADER, not by rebuilding: the many transient Greybox
    /// materials are recreated all the time (selection tints flip
    /// shared-material instances), so a toggle that rebuilt them would fight
    /// that for ever. Instead there is one method, run on a material once and
    /// again after every recolour: it pairs each material's own base colour,
    /// texture and emission onto the toon shader, so whatever colour the
    /// caller hands in is what gets toonified. Toggling back re-picks the
    /// original shader only.
    /// </summary>
    public static class WorldToon
    {
        /// <summary>
        /// PlayerPrefs key for this switch; a missing key reads as 1, so the toon look starts on
        /// until the player turns it off.
        /// </summary>
        private const string Key = "zenvovan.toon.world";

        static readonly Color ShadeColour = new Color(0.8f, 0.76f, 0.9f, 1f);

        static readonly HashSet<Material> Known = new HashSet<Material>();
        /// <summary>
        /// Each material's shader from before its first toonify, so toggling back restores exactly
        /// that shader.
        /// </summary>
        static readonly Dictionary<Material, Shader> Original = new Dictionary<Material, Shader>();
        /// <summary>
        /// The first shader ever replaced, used as the fallback for materials that have no entry of
        /// their own in Original.
        /// </summary>
        static Shader _plain;
        /// <summary>
        /// Null until first read, so PlayerPrefs is queried once and Set can override it without
        /// reading again.
        /// </summary>
        static bool? _on;

        public static bool On
        {
            get
            {
                if (_on == null) _on = PlayerPrefs.GetInt(Key, 1) == 1;
                return _on.Value;
            }
        }

        public static void Set(bool on)
        {
            _on = on;
            PlayerPrefs.SetInt(Key, on ? 1 : 0);
            PlayerPrefs.Save();
            // Iterate over a copy because destroyed materials are removed from Known inside the
            // loop.
            foreach (var m in new List<Material>(Known))
            {
                // A destroyed Unity object compares equal to null, so stale entries are dropped
                // here.
                if (m == null) { Known.Remove(m); continue; }
                if (on) ToToon(m); else ToOriginal(m);
            }
        }

        /// <summary>Register a material the world paints itself (the recolour
        /// path goes through here) and apply the stored preference.</summary>
        public static void Adopt(Material material)
        {
            if (material == null) return;
            Known.Add(material);
            if (On) ToToon(material);
        }

        /// <summary>
        /// Runs again after every recolour; returns early when already on the toon shader or when
        /// that shader is unavailable.
        /// </summary>
        static void ToToon(Material material)
        {
            var toon = ToonLook.Shader;
            if (toon == null || material.shader == toon) return;
            // Only the first shader is recorded, so repeated calls never overwrite it with the
            // toon shader.
            if (!Original.ContainsKey(material)) Original[material] = material.shader;
            if (_plain == null) _plain = material.shader;

            // Reads URP property names first, then built-in ones, so either kind of source
            // material keeps its colour and texture.
            var baseColour = material.HasProperty("_BaseColor") ? material.GetColor("_BaseColor")
                : material.HasProperty("_Color") ? material.color
                : Color.white;
            var texture = material.HasProperty("_BaseMap") ? material.GetTexture("_BaseMap")
                : material.HasProperty("_MainTex") ? material.mainTexture
                : null;
            var scale = material.HasProperty("_BaseMap") ? material.GetTextureScale("_BaseMap")
                : material.HasProperty("_MainTex") ? material.mainTextureScale
                : Vector2.one;
            var offset = material.HasProperty("_BaseMap") ? material.GetTextureOffset("_BaseMap")
                : material.HasProperty("_MainTex") ? material.mainTextureOffset
                : Vector2.zero;
            // Emission only counts when its keyword is on; otherwise black, so a stale emission
            // colour doesn't glow under toon.
            var emission = material.IsKeywordEnabled("_EMISSION") && material.HasProperty("_EmissionColor")
                ? material.GetColor("_EmissionColor") : Color.black;

            // Values are captured before the swap, because changing the shader can drop properties
            // the new shader lacks.
            material.shader = toon;
            material.SetColor("_BaseColor", baseColour);
            material.SetTexture("_BaseMap", texture);
            material.SetTextureScale("_BaseMap", scale);
            material.SetTextureOffset("_BaseMap", offset);
            material.SetColor("_EmissionColor", emission);
            material.SetColor("_ShadeColor", ShadeColour);
            material.SetColor("_Shade2Color", Color.white);
            material.SetFloat("_LightTint", 1f);
            material.SetFloat("_Ambient", 0.45f);
            material.SetFloat("_FaceLight", 0f);
            material.SetFloat("_UseVertexColor", 0f);
            material.SetShaderPassEnabled("SRPDefaultUnlit", false);
        }

        /// <summary>
        /// Only the shader is restored; colour and texture values written by ToToon stay on the
        /// material.
        /// </summary>
        static void ToOriginal(Material material)
        {
            if (!Original.TryGetValue(material, out var shader) || shader == null) shader = _plain;
            if (shader == null || material.shader == shader) return;
            material.shader = shader;
        }
    }
}
