// Stand-in for the Unity engine: Input on a machine with no keyboard, sensors or location service;
// the touch screen has the touches that the host sets for a frame, and the mouse the buttons that the
// host holds down (none unless it does).
namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum LocationServiceStatus { Stopped = 0, Initializing = 1, Running = 2, Failed = 3 }

    public enum KeyCode
    {
        None = 0, Space = 32, Alpha0 = 48,
        A = 97, D = 100, M = 109, Q = 113, S = 115, W = 119, Z = 122,
        KeypadPlus = 270, KeypadEnter = 271, F1 = 282, LeftShift = 304, LeftControl = 306
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
        public Vector2 position { get; set; }
    }

    public struct LocationInfo
    {
        public float latitude { get; }
        public float longitude { get; }
    }

    public class LocationService
    {
        public LocationServiceStatus status { get { return LocationServiceStatus.Stopped; } }
        public LocationInfo lastData { get { return default(LocationInfo); } }

        public void Start() { }
        public void Stop() { }
    }

    public static class Input
    {
        static readonly LocationService s_Location = new LocationService();
        static Touch[] s_Touches = new Touch[0];
        static bool[] s_MouseButtons = new bool[0];

        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static int touchCount { get { return s_Touches.Length; } }
        /// <summary>The touches of this frame; the host sets them, and null for none.</summary>
        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } set { s_Touches = value ?? new Touch[0]; } }
        /// <summary>The mouse buttons held down, by button (0 the left); the host sets them, and null for none.</summary>
        public static bool[] mouseButtons { get { return (bool[])s_MouseButtons.Clone(); } set { s_MouseButtons = value ?? new bool[0]; } }
        public static LocationService location { get { return s_Location; } }

        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetMouseButton(int button) { return button >= 0 && button < s_MouseButtons.Length && s_MouseButtons[button]; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
        public static float GetAxisRaw(string axisName) { return 0f; }
        public static void ResetInputAxes() { }

        // Asking for a touch that is not there gives an empty touch rather than an error.
        public static Touch GetTouch(int index) { return index >= 0 && index < s_Touches.Length ? s_Touches[index] : default(Touch); }
    }

    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) { return false; }
    }
}
