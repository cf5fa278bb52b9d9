// Stand-in for the Unity engine: Camera. It keeps its settings and its view and projection
// matrices; Render draws nothing but raises the camera callbacks.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        float? m_Aspect;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        /// <summary>
        /// The type here is always Game; in Unity, cameraType can also be set, and scene, preview
        /// and reflection cameras report their own type.
        /// </summary>
        public CameraType cameraType => CameraType.Game;

        public float aspect
        {
            get
            {
                if (m_Aspect.HasValue) return m_Aspect.Value;
                float w = targetTexture != null ? targetTexture.width : Screen.width * rect.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height * rect.height;
                return h > 0f ? w / h : 1f;
            }
            // Once set, this value is kept for good and the computed screen or texture ratio is
            // never used again; Unity's Camera.ResetAspect, which goes back to that ratio, has no
            // counterpart here.
            set => m_Aspect = value;
        }

        internal Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 view = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * view;
            }
        }

        internal Matrix4x4 projectionMatrix
        {
            get
            {
                var m = new Matrix4x4();
                float n = nearClipPlane, f = farClipPlane;
                if (orthographic)
                {
                    float hh = orthographicSize, hw = hh * aspect;
                    m.m00 = 1f / hw; m.m11 = 1f / hh; m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                    return m;
                }
                float t = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                m.m00 = t / aspect; m.m11 = t;
                m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n);
                m.m32 = -1f;
                return m;
            }
        }

        public static Camera main
        {
            get
            {
                foreach (var c in Live())
                    if (c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public static Camera[] allCameras => Live().ToArray();
        public static int allCamerasCount => Live().Count;

        public static int GetAllCameras(Camera[] cameras)
        {
            List<Camera> live = Live();
            int n = Math.Min(live.Count, cameras.Length);
            for (int i = 0; i < n; i++) cameras[i] = live[i];
            return n;
        }

        // Every camera not yet destroyed, so that finding the live ones does not scan the scene.
        static readonly List<Camera> s_Cameras = new List<Camera>();

        internal override void OnAttached() => s_Cameras.Add(this);
        internal override void OnDestroyed() => s_Cameras.Remove(this);

        static List<Camera> Live()
        {
            List<Camera> all = s_Cameras.FindAll(c => c.isActiveAndEnabled);
            all.Sort((a, b) => a.depth.CompareTo(b.depth));
            return all;
        }

        /// <summary>Runs the camera's callbacks; the picture itself stays blank.</summary>
        public void Render()
        {
            onPreCull?.Invoke(this);
            onPreRender?.Invoke(this);
            onPostRender?.Invoke(this);
        }
    }
}
