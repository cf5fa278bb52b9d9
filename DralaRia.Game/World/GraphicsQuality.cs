using DralaRia.Game.Characters;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Picks the graphics level adopted on each device and applies it to the quality settings and
    /// the render pipeline asset. A player selection persists after the first launch.
    /// </summary>
    public static class GraphicsQuality
    {
        private const string Key = "zenvovan.graphics";
        private const string ManualKey = "zenvovan.graphics.manual";

        /// <summary>
        /// Lowest line count the resolution cap ever goes down to.
        /// </summary>
        private const float FewestLines = 720f;

        /// <summary>
        /// Lowest detail multiplier <see cref="SetDynamicDetail"/> accepts.
        /// </summary>
        public const float LowestDynamicDetail = 0.55f;

        private static UniversalRenderPipelineAsset _asset;
        private static float _distance;
        private static float _scale;
        private static int _cascades;
        private static int _msaa;
        private static int _shadowMap;

        /// <summary>
        /// Display-resolution multiplier, folded into <see cref="ResolutionCap"/>.
        /// </summary>
        public static float DynamicScale { get; private set; } = 1f;

        /// <summary>
        /// Detail multiplier applied to the shadow distance.
        /// </summary>
        public static float DynamicDetail { get; private set; } = 1f;

        /// <summary>Low on mobile platforms, medium elsewhere.</summary>
        public static GraphicsLevel Default => Application.isMobilePlatform ? GraphicsLevel.Low : GraphicsLevel.Medium;

        /// <summary>
        /// A stored value outside 0 to 2 is clamped, so a corrupted or older preference still
        /// yields a valid level.
        /// </summary>
        public static GraphicsLevel Level => (GraphicsLevel)Mathf.Clamp(PlayerPrefs.GetInt(Key, (int)Default), 0, 2);

        /// <summary>Whether someone has made the choice. A phone's Low, for instance, is no one's deliberate choice.</summary>
        public static bool Chosen => PlayerPrefs.GetInt(ManualKey, 0) == 1;

        /// <summary>
        /// The render scale for the current display. Editor play keeps 1.0; these ceilings steer builds.
        /// </summary>
        public static float ResolutionCap =>
            Application.isEditor
                ? 1f
                : Mathf.Max(
                    Mathf.Min(1f, MaxLines(Level) / Mathf.Max(1f, Screen.height)) * DynamicScale,
                    Mathf.Min(1f, FewestLines / Mathf.Max(1f, Screen.height)));

        /// <summary>
        /// On the web, medium caps at 900 lines and low at the 720 floor; off the web, low caps at
        /// 900 and everything else at 1080.
        /// </summary>
        private static float MaxLines(GraphicsLevel level)
            => Web
                ? level == GraphicsLevel.Medium ? 900f : level == GraphicsLevel.Low ? FewestLines : 1080f
                : level == GraphicsLevel.Low ? 900f : 1080f;

        public static bool Web => Application.platform == RuntimePlatform.WebGLPlayer;

        /// <summary>
        /// Lowest value <see cref="SetDynamicScale"/> accepts.
        /// </summary>
        public static float LowestDynamicScale => 0.8f;

        /// <summary>
        /// Applies the detail multiplier. Changes under a hundredth are skipped; otherwise the level is
        /// reapplied and every camera reconfigured.
        /// </summary>
        public static void SetDynamicDetail(float detail)
        {
            // Clamped first so the skip test below compares against a value that could actually be
            // stored.
            detail = Mathf.Clamp(detail, LowestDynamicDetail, 1f);
            // Skipping tiny changes avoids reapplying settings and reconfiguring every camera for
            // a difference no one would see.
            if (Mathf.Abs(detail - DynamicDetail) < 0.01f)
            {
                return;
            }

            DynamicDetail = detail;
            // Detail only feeds the shadow distance, but the whole level is reapplied so every
            // setting stays consistent.
            Apply();
            foreach (var camera in Camera.allCameras)
            {
                RenderStyle.ConfigureCamera(camera);
            }
        }

        /// <summary>
        /// A level the game chose itself. Saved for the next launch, and clears the flag that marks a
        /// player's own choice.
        /// </summary>
        public static void ChooseAuto(GraphicsLevel level)
        {
            // Deleting the manual key rather than writing zero leaves Chosen false, the same as a
            // first launch.
            PlayerPrefs.SetInt(Key, (int)level);
            PlayerPrefs.DeleteKey(ManualKey);
            PlayerPrefs.Save();
            Apply();
            foreach (var camera in Camera.allCameras)
            {
                RenderStyle.ConfigureCamera(camera);
            }
        }

        public static void SetDynamicScale(float scale)
        {
            // For a 2160-line display on a non-web medium build, the cap is 1080 / 2160 = 0.5 at
            // full scale and 0.4 at 0.8, but the 720-line floor keeps it at 720 / 2160 ≈ 0.33 or
            // above.
            scale = Mathf.Clamp(scale, LowestDynamicScale, 1f);
            if (Mathf.Abs(scale - DynamicScale) < 0.01f)
            {
                return;
            }

            DynamicScale = scale;
            // Only the render scale changes here, so the pipeline asset is touched directly
            // instead of running a full Apply.
            if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
            {
                urp.renderScale = ResolutionCap;
            }
        }

        /// <summary>A choice someone makes themselves. Keeps the level for the next launch, unlike the dynamic scale.</summary>
        public static void Choose(GraphicsLevel level)
        {
            PlayerPrefs.SetInt(Key, (int)level);
            PlayerPrefs.SetInt(ManualKey, 1);
            PlayerPrefs.Save();
            Apply();
            foreach (var camera in Camera.allCameras)
            {
                RenderStyle.ConfigureCamera(camera);
            }
        }

        /// <summary>
        /// Cycles Low, Medium, High, then back to Low.
        /// </summary>
        public static GraphicsLevel Next() => (GraphicsLevel)(((int)Level + 1) % 3);

        /// <summary>How far along the camera the shadow map reaches.</summary>
        public static float ShadowDistance(GraphicsLevel level)
            => level switch
            {
                GraphicsLevel.High => 90f,
                GraphicsLevel.Medium => 60f,
                _ => 35f
            };

        /// <summary>Shadow map splits. Each one is a second read of the whole scene.</summary>
        public static int ShadowCascades(GraphicsLevel level)
            => level switch
            {
                GraphicsLevel.High => 4,
                GraphicsLevel.Medium when !Web => 2,
                _ => 1
            };

        /// <summary>
        /// Only medium differs on the web (45 instead of 60); other levels keep their usual
        /// distance.
        /// </summary>
        private static float WebShadowDistance(GraphicsLevel level)
            => level == GraphicsLevel.Medium ? 45f : ShadowDistance(level);

        /// <summary>Soft shadows on high, and on medium off the web.</summary>
        public static bool SoftShadows(GraphicsLevel level)
            => level == GraphicsLevel.High || (level == GraphicsLevel.Medium && !Web);

        /// <summary>
        /// Off only for low on the web.
        /// </summary>
        public static bool Hdr(GraphicsLevel level) => !Web || level != GraphicsLevel.Low;

        /// <summary>
        /// Values are in texels per side.
        /// </summary>
        public static int ShadowMap(GraphicsLevel level)
            => level == GraphicsLevel.Low ? 1024 : 2048;

        /// <summary>Four samples on high, a single sample otherwise.</summary>
        public static int Msaa(GraphicsLevel level)
            => level == GraphicsLevel.High ? 4 : 1;

        /// <summary>Screen space ambient occlusion: on for high, and for medium off the web.</summary>
        public static bool AmbientOcclusion(GraphicsLevel level)
            => level == GraphicsLevel.High || (level == GraphicsLevel.Medium && Application.platform != RuntimePlatform.WebGLPlayer);

        /// <summary>True while the screen is split between local players.</summary>
        public static bool Split { get; private set; }

        /// <summary>True at world launch only. The load curtain's fade needs HDR to leave pure black.</summary>
        public static bool IntroGlow { get; private set; }

        public static void SetIntroGlow(bool on)
        {
            if (IntroGlow == on)
            {
                return;
            }

            IntroGlow = on;
            Apply();
        }

        public static void SetSplit(bool split)
        {
            if (Split == split)
            {
                return;
            }

            Split = split;
            Apply();
            foreach (var camera in Camera.allCameras)
            {
                RenderStyle.ConfigureCamera(camera);
            }
        }

        /// <summary>
        /// The level's shadow distance scaled by the detail multiplier, halved while split.
        /// </summary>
        private static float ShadowDistanceNow(GraphicsLevel level)
        {
            // For example, medium off the web at detail 0.55 gives 60 × 0.55 = 33, and 16.5 while
            // split.
            var distance = (Web ? WebShadowDistance(level) : ShadowDistance(level)) * DynamicDetail;
            return Split ? distance * 0.5f : distance;
        }

        /// <summary>
        /// One cascade while the screen is split.
        /// </summary>
        private static int ShadowCascadesNow(GraphicsLevel level)
            => Split ? 1 : ShadowCascades(level);

        public static void Apply()
        {
            var level = Level;
            ToonLook.ApplyQuality(level);
            // These QualitySettings values mirror the pipeline ones below, so renderers outside
            // the pipeline asset see the same level.
            QualitySettings.shadows = SoftShadows(level) ? ShadowQuality.All : ShadowQuality.HardOnly;
            QualitySettings.shadowResolution = level == GraphicsLevel.High ? ShadowResolution.High : ShadowResolution.Medium;
            QualitySettings.shadowProjection = ShadowProjection.StableFit;
            QualitySettings.shadowCascades = ShadowCascadesNow(level);
            QualitySettings.shadowDistance = ShadowDistanceNow(level);
            // Quality settings take 0 for no anti-aliasing, whereas the pipeline asset below takes
            // 1 for a single sample.
            QualitySettings.antiAliasing = Msaa(level) > 1 ? Msaa(level) : 0;
            QualitySettings.lodBias = RenderBudget.LodBias(level);
            // Lights whose shadows are off stay off; only the hardness of existing shadows follows
            // the level.
            if (RenderSettings.sun != null && RenderSettings.sun.shadows != LightShadows.None)
            {
                RenderSettings.sun.shadows = SoftShadows(level) ? LightShadows.Soft : LightShadows.Hard;
            }

            // Without a Universal pipeline asset, only the quality settings above apply.
            if (GraphicsSettings.currentRenderPipeline is not UniversalRenderPipelineAsset urp)
            {
                return;
            }

            // Must run before any assignment to the asset, or the level's values would be saved as
            // the originals and restored on quit.
            Remember(urp);
            urp.shadowDistance = ShadowDistanceNow(level);
            urp.shadowCascadeCount = ShadowCascadesNow(level);
            urp.mainLightShadowmapResolution = ShadowMap(level);
            urp.msaaSampleCount = Msaa(level);
            urp.renderScale = ResolutionCap;
            // HDR stays on during the intro glow so the load fade can leave pure black.
            urp.supportsHDR = Hdr(level) || IntroGlow;
            RenderStyle.ApplyQuality(level);
            // Ambient occlusion is dropped while split, along with the extra cascades and half the
            // shadow distance.
            SetAmbientOcclusion(urp, AmbientOcclusion(level) && !Split);
        }

        /// <summary>
        /// Turns every screen space ambient occlusion feature of the asset's renderers on or off.
        /// </summary>
        private static void SetAmbientOcclusion(UniversalRenderPipelineAsset urp, bool on)
        {
            foreach (var data in urp.rendererDataList)
            {
                if (data == null)
                {
                    continue;
                }
                foreach (var feature in data.rendererFeatures)
                {
                    // Only features whose state differs are toggled, to avoid needless changes to
                    // the renderer data.
                    if (feature is ScreenSpaceAmbientOcclusion && feature.isActive != on)
                    {
                        feature.SetActive(on);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first ambient occlusion feature found is read; the rest are assumed to match
        /// it.
        /// </summary>
        private static bool AmbientOcclusionOn(UniversalRenderPipelineAsset urp)
        {
            foreach (var data in urp.rendererDataList)
            {
                if (data == null)
                {
                    continue;
                }
                foreach (var feature in data.rendererFeatures)
                {
                    if (feature is ScreenSpaceAmbientOcclusion)
                    {
                        return feature.isActive;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the asset's own values once, so they are restored when the application quits and
        /// the applied values never persist into the asset.
        /// </summary>
        private static void Remember(UniversalRenderPipelineAsset urp)
        {
            // Originals are saved once per asset; if the pipeline asset changes, the new one's
            // values are saved and one more quit handler is added.
            if (_asset == urp)
            {
                return;
            }
            _asset = urp;
            _distance = urp.shadowDistance;
            _cascades = urp.shadowCascadeCount;
            _shadowMap = urp.mainLightShadowmapResolution;
            _msaa = urp.msaaSampleCount;
            _scale = urp.renderScale;
            _hdr = urp.supportsHDR;
            _ambientOcclusion = AmbientOcclusionOn(urp);
            Application.quitting += Restore;
        }

        private static void Restore()
        {
            // Unsubscribing first keeps a repeated quit from restoring twice.
            Application.quitting -= Restore;
            if (_asset == null)
            {
                return;
            }

            _asset.shadowDistance = _distance;
            _asset.shadowCascadeCount = _cascades;
            _asset.mainLightShadowmapResolution = _shadowMap;
            _asset.msaaSampleCount = _msaa;
            _asset.renderScale = _scale;
            _asset.supportsHDR = _hdr;
            SetAmbientOcclusion(_asset, _ambientOcclusion);
            // Clearing the asset lets a later Apply save its values again.
            _asset = null;
        }

        /// <summary>
        /// These default to true but are always overwritten by Remember before Restore reads them.
        /// </summary>
        private static bool _ambientOcclusion = true;
        private static bool _hdr = true;
    }
}
