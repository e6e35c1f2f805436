// Stand-in for the Unity engine: Camera with real projection maths from its transform and settings (it renders nothing), and RenderSettings.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Camera maps points between world, viewport and screen space by hand. Each conversion moves
    /// the point into the camera's local frame from its transform and scales x and y by half the
    /// view's height at that depth, taken from fieldOfView or orthographicSize, with aspect applied
    /// to the width. Viewport and pixel coordinates are linked through rect, over the target
    /// texture's size or the screen's. Every camera that is constructed joins a shared list, which
    /// main searches after dropping destroyed cameras.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        float m_Aspect;

        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        [field: SerializeField] public float farClipPlane { get; set; } = 1000f;
        [field: SerializeField] public bool orthographic { get; set; }
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;
        [field: SerializeField] public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        [field: SerializeField] public RenderTexture targetTexture { get; set; }
        [field: SerializeField] public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        [field: SerializeField] public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);
        [field: SerializeField] public int cullingMask { get; set; } = -1;

        public Camera() { lock (s_Cameras) s_Cameras.Add(this); }

        // The first enabled camera tagged MainCamera, else null.
        public static Camera main
        {
            get
            {
                lock (s_Cameras)
                {
                    s_Cameras.RemoveAll(c => c.m_Destroyed);
                    foreach (var c in s_Cameras)
                        if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                    return null;
                }
            }
        }

        Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                var r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                var r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { m_Aspect = value; }
        }

        // Half the height of the view at the given distance in front of the camera.
        float HalfHeight(float depth) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeight(local.z);
            float halfWidth = halfHeight * aspect;
            return new Vector3(0.5f + local.x / (2f * halfWidth), 0.5f + local.y / (2f * halfHeight), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeight(position.z);
            float halfWidth = halfHeight * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var v = ScreenToViewportPoint(pos);
            var origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }
}
