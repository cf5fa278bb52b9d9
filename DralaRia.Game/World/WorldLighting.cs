using DralaRia.Game.Bootstrap;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>One sun, a procedural sky, trilight ambient light and linear fog for the whole world.</summary>
    public static class WorldLighting
    {
        private static readonly Color SunColor = new Color(1f, 0.94f, 0.82f);
        private static readonly Color Haze = new Color(0.62f, 0.8f, 0.98f);

        /// <summary>Creates the directional sun under <paramref name="parent"/> and sets the world's
        /// render settings around it.</summary>
        public static Light Apply(Transform parent)
        {
            var go = new GameObject("Sun");
            var sun = go.AddComponent<Light>();
            // The sun is parented without keeping its world pose, so its rotation is set
            // afterwards in world space.
            go.transform.SetParent(parent, false);
            sun.type = LightType.Directional;
            sun.color = SunColor;
            sun.intensity = 1.4f;
            sun.shadows = LightShadows.Soft;
            sun.shadowStrength = 0.82f;
            sun.shadowBias = 0.04f;
            sun.shadowNormalBias = 0.3f;

            go.transform.rotation = Quaternion.Euler(50f, -38f, 0f);

            // The sun the render settings read from.
            RenderSettings.sun = sun;
            GraphicsQuality.Apply();

            // May be null when the shader is missing, which leaves the scene without a skybox.
            RenderSettings.skybox = SkyMaterial();
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(0.5f, 0.66f, 0.92f);
            RenderSettings.ambientEquatorColor = new Color(0.56f, 0.64f, 0.72f);
            RenderSettings.ambientGroundColor = new Color(0.42f, 0.46f, 0.54f);
            RenderSettings.ambientIntensity = 1.0f;

            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = Haze;
            // Fog begins at 90 m and is full at 340 m, a 250 m band of linear fade.
            RenderSettings.fogStartDistance = 90f;
            RenderSettings.fogEndDistance = 340f;
            return sun;
        }

        /// <summary>The game's own procedural sky, or nothing where the shader is missing.</summary>
        private static Material SkyMaterial()
        {
            // Shader.Find only finds shaders that are part of the build, so this can fail at run
            // time.
            var shader = Shader.Find("Skybox/Procedural");
            if (shader == null)
            {
                // No procedural skybox in this build.
                return null;
            }

            var sky = new Material(shader) { name = "ZenvovanSky" };
            // These property names belong to the procedural skybox shader; a misspelt name is
            // silently ignored.
            sky.SetFloat("_SunDisk", 2.0f);
            sky.SetFloat("_SunSize", 0.045f);
            sky.SetFloat("_SunSizeConvergence", 6f);
            sky.SetFloat("_AtmosphereThickness", 0.6f);
            sky.SetColor("_SkyTint", new Color(0.32f, 0.52f, 0.98f));
            sky.SetColor("_GroundColor", new Color(0.55f, 0.66f, 0.55f));
            sky.SetFloat("_Exposure", 1.2f);
            return sky;
        }
    }
}
