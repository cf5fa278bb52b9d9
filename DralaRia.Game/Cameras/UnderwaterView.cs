using DralaRia.Game.World;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRia.Game.Cameras
{
    /// <summary>
    /// Makes the view read as underwater while the camera is below the sea surface: a blue fog and a
    /// blue background are swapped in just before this camera renders and the previous settings are
    /// restored right after. The restore is idempotent, because the post-render callbacks can run
    /// even when nothing was swapped.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public sealed class UnderwaterView : MonoBehaviour
    {
        /// <summary>The underwater fog and background colour.</summary>
        private static readonly Color Deep = new Color(0.04f, 0.32f, 0.62f);

        private const float Density = 0.07f;

        private UnityEngine.Camera _camera;
        private Sea _sea;
        private bool _swapped;
        private bool _fog;
        private FogMode _fogMode;
        private Color _fogColor;
        private float _fogDensity;
        private CameraClearFlags _clearFlags;
        private Color _background;

        public void Init(Sea sea)
        {
            _sea = sea;
            _camera = GetComponent<UnityEngine.Camera>();
        }

        /// <summary>
        /// Both checks are needed: under the surface height and also inside the sea's own area, so
        /// low ground away from the sea isn't tinted.
        /// </summary>
        public bool IsUnderwater => _sea != null && transform.position.y < _sea.SurfaceY && _sea.Contains(transform.position);

        private void OnEnable()
        {
            UnityEngine.Camera.onPreRender += BeforeRender;
            UnityEngine.Camera.onPostRender += AfterRender;
            // The scriptable pipeline's own begin/end camera events keep the swap matched when the
            // camera renders through a render pipeline.
            RenderPipelineManager.beginCameraRendering += BeforePipelineRender;
            RenderPipelineManager.endCameraRendering += AfterPipelineRender;
        }

        private void OnDisable()
        {
            UnityEngine.Camera.onPreRender -= BeforeRender;
            UnityEngine.Camera.onPostRender -= AfterRender;
            RenderPipelineManager.beginCameraRendering -= BeforePipelineRender;
            RenderPipelineManager.endCameraRendering -= AfterPipelineRender;
            // Restoring on disable puts the global fog back if the component goes off between
            // render and post-render.
            Restore();
        }

        private void BeforePipelineRender(ScriptableRenderContext context, UnityEngine.Camera camera)
        {
            BeforeRender(camera);
        }

        private void AfterPipelineRender(ScriptableRenderContext context, UnityEngine.Camera camera)
        {
            AfterRender(camera);
        }

        private void BeforeRender(UnityEngine.Camera camera)
        {
            // Only one swap is held at a time, so when both the built-in and pipeline events fire,
            // the second one can't capture the blue settings as the ones to restore.
            if (camera == _camera && !_swapped && IsUnderwater)
            {
                _swapped = true;
                // Captured rather than assumed, so the restore puts back exactly what was there.
                _fog = RenderSettings.fog;
                _fogMode = RenderSettings.fogMode;
                _fogColor = RenderSettings.fogColor;
                _fogDensity = RenderSettings.fogDensity;
                _clearFlags = _camera.clearFlags;
                _background = _camera.backgroundColor;

                RenderSettings.fog = true;
                RenderSettings.fogMode = FogMode.ExponentialSquared;
                RenderSettings.fogColor = Deep;
                RenderSettings.fogDensity = Density;

                // The sky never reaches the fog, so it is given the same colour.
                _camera.clearFlags = CameraClearFlags.SolidColor;
                _camera.backgroundColor = Deep;
            }
        }

        private void AfterRender(UnityEngine.Camera camera)
        {
            if (camera == _camera)
            {
                // RenderSettings is global, so it is put back after each render and other cameras
                // draw with the normal fog.
                Restore();
            }
        }

        private void Restore()
        {
            if (_swapped)
            {
                _swapped = false;
                RenderSettings.fog = _fog;
                RenderSettings.fogMode = _fogMode;
                RenderSettings.fogColor = _fogColor;
                RenderSettings.fogDensity = _fogDensity;
                if (_camera != null)
                {
                    _camera.clearFlags = _clearFlags;
                    _camera.backgroundColor = _background;
                }
            }
        }
    }
}
