// Stand-in for the Unity engine: UnityEngine.Rendering and the Universal Render Pipeline types.
// No render pipeline asset is active (GraphicsSettings.currentRenderPipeline is null), so the
// game takes its built-in-pipeline path; the types hold what is set.
// URP's own ShadowResolution is left out on purpose: the game imports both namespaces and means
// UnityEngine.ShadowResolution.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
    public enum GraphicsDeviceType { Null = 4 }
    public enum VertexAttribute { Position = 0, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5, TexCoord6, TexCoord7 }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline => null;
    }

    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        /// <summary>
        /// This stub never raises these events. Unity raises them around each camera's rendering,
        /// but only while a scriptable render pipeline is active.
        /// </summary>
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
    }

    public class VolumeParameter<T>
    {
        public bool overrideState;
        public T value;

        public VolumeParameter() { }
        public VolumeParameter(T value) { this.value = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// The overrides argument is ignored, and a second component of the same type is simply
        /// added. Unity's Add sets every parameter's override state to that argument and throws
        /// when the profile already holds the type.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T component = CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }

    public class Volume : Behaviour
    {
        public bool isGlobal = true;
        public float priority;
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntiAliasing = 2 }
    public enum BloomDownscaleMode { Half = 0, Quarter = 1 }
    public enum TonemappingMode { None = 0, Neutral = 1, ACES = 2 }

    public sealed class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale { get; set; } = 1f;
        public int mainLightShadowmapResolution { get; set; } = 2048;
        public bool supportsHDR { get; set; } = true;
        public int shadowCascadeCount { get; set; } = 4;
        public float shadowDistance { get; set; } = 50f;
        public int msaaSampleCount { get; set; } = 1;
        public ScriptableRendererData[] rendererDataList { get; } = new ScriptableRendererData[0];
    }

    public abstract class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures { get; } = new List<ScriptableRendererFeature>();
    }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        bool m_Active = true;
        public bool isActive => m_Active;
        public void SetActive(bool active) => m_Active = active;
    }

    public sealed class ScreenSpaceAmbientOcclusion : ScriptableRendererFeature { }

    public sealed class UniversalAdditionalCameraData : Component
    {
        public bool renderPostProcessing { get; set; }
        public AntialiasingMode antialiasing { get; set; }
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public VolumeParameter<TonemappingMode> mode = new VolumeParameter<TonemappingMode>();
    }

    public sealed class Bloom : VolumeComponent
    {
        public VolumeParameter<float> threshold = new VolumeParameter<float>(0.9f);
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
        public VolumeParameter<float> scatter = new VolumeParameter<float>(0.7f);
        public VolumeParameter<int> maxIterations = new VolumeParameter<int>(6);
        public VolumeParameter<BloomDownscaleMode> downscale = new VolumeParameter<BloomDownscaleMode>();
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public VolumeParameter<float> postExposure = new VolumeParameter<float>();
        public VolumeParameter<float> contrast = new VolumeParameter<float>();
        public VolumeParameter<float> saturation = new VolumeParameter<float>();
    }

    public sealed class WhiteBalance : VolumeComponent
    {
        public VolumeParameter<float> temperature = new VolumeParameter<float>();
    }

    public sealed class Vignette : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>();
        public VolumeParameter<float> smoothness = new VolumeParameter<float>(0.2f);
    }
}
