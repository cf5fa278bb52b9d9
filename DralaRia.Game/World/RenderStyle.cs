using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The shared render look under URP: anti-aliasing, tonemapping, bloom, colour grading and
    /// a vignette. Chosen once and used by every scene.
    /// </summary>
    public static class RenderStyle
    {
        /// <summary>
        /// The bloom of the most recent volume, kept so ApplyQuality can retune it after the level
        /// changes; null until CreatePostProcessing has run under URP.
        /// </summary>
        static Bloom _bloom;

        public static bool IsUrp => GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset;

        /// <summary>Post-processing and anti-aliasing for the camera, wherever it lives.</summary>
        public static void ConfigureCamera(Camera camera)
        {
            RenderBudget.ConfigureCamera(camera);

            // The budget settings above apply under any pipeline; the URP camera data below exists
            // only when URP is the active pipeline.
            if (!IsUrp) return;

            var extra = camera.GetUniversalAdditionalCameraData();
            extra.renderPostProcessing = true;
            // Low everywhere, and Medium on the web, take the cheaper FXAA; every other case gets
            // SMAA.
            bool constrained = GraphicsQuality.Level == GraphicsLevel.Low
                || (GraphicsQuality.Web && GraphicsQuality.Level == GraphicsLevel.Medium);
            extra.antialiasing = constrained ? AntialiasingMode.FastApproximateAntialiasing : AntialiasingMode.SubpixelMorphologicalAntiAliasing;
        }

        /// <summary>Re-applies the shared volume for one render level.</summary>
        public static void ApplyQuality(GraphicsLevel level)
        {
            // Only on the web: bloom is off at Low unless the intro glow wants it, and it is
            // rendered cheaper below High.
            if (_bloom == null || !GraphicsQuality.Web) return;
            // Turning the component inactive switches bloom off without dropping the tuned
            // threshold, intensity and scatter.
            _bloom.active = level != GraphicsLevel.Low || GraphicsQuality.IntroGlow;
            _bloom.downscale.Override(level == GraphicsLevel.High ? BloomDownscaleMode.Half : BloomDownscaleMode.Quarter);
            _bloom.maxIterations.Override(level == GraphicsLevel.High ? 6 : 4);
        }

        /// <summary>
        /// The shared volume: tonemapping, bloom, colour grading, white balance and a mild
        /// vignette. Only meaningful under URP.
        /// </summary>
        public static void CreatePostProcessing(Transform parent)
        {
            if (!IsUrp) return;

            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.name = "ZenvovanCityLook";

            var toneMapping = profile.Add<Tonemapping>();
            toneMapping.mode.Override(TonemappingMode.Neutral);

            var bloom = profile.Add<Bloom>();
            bloom.threshold.Override(1.0f); // only what really glows rather than everything bright
            bloom.intensity.Override(0.45f);
            bloom.scatter.Override(0.65f);
            _bloom = bloom;
            // Runs after _bloom is set so the first volume already matches the current level; on
            // other platforms it returns at once and bloom keeps its defaults.
            ApplyQuality(GraphicsQuality.Level);

            // Colour: a clearly more alive world rather than the muted one it was.
            var grading = profile.Add<ColorAdjustments>();
            grading.postExposure.Override(0.0f);
            grading.contrast.Override(16f);
            grading.saturation.Override(14f);

            var balance = profile.Add<WhiteBalance>();
            balance.temperature.Override(6f);

            var vignette = profile.Add<Vignette>();
            vignette.intensity.Override(0.18f);
            vignette.smoothness.Override(0.45f);

            var go = new GameObject("PostProcessing");
            go.transform.SetParent(parent, false);
            var volume = go.AddComponent<Volume>();
            volume.isGlobal = true;
            // Above a default priority-0 global volume, so this look wins where both touch the
            // same settings.
            volume.priority = 1;
            volume.sharedProfile = profile;
        }
    }
}
