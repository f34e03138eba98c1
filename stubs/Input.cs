// Stand-in for Unity's Camera (orthographic only), Screen and Input (touches, mouse and axes), fed
// each frame by the host instead of a device.
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { set { } }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Screen
    {
        /// <summary>Host: the screen's size in pixels.</summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;

        public static Camera main => StandIn.Live<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        private float PixelsPerUnit => Screen.height * 0.5f / orthographicSize;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var t = transform;
            return t.position
                + t.right * ((position.x - Screen.width * 0.5f) / PixelsPerUnit)
                + t.up * ((position.y - Screen.height * 0.5f) / PixelsPerUnit)
                + t.forward * position.z;
        }

        /// <summary>Host: where a world point shows on the screen, with z its distance along the view.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var d = position - transform.position;
            return new Vector3(
                Vector3.Dot(d, transform.right) * PixelsPerUnit + Screen.width * 0.5f,
                Vector3.Dot(d, transform.up) * PixelsPerUnit + Screen.height * 0.5f,
                Vector3.Dot(d, transform.forward));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            position.z = nearClipPlane;
            return new Ray(ScreenToWorldPoint(position), transform.forward);
        }
    }

    public static class Input
    {
        private static Touch[] s_touches = new Touch[0];
        private static bool s_held;
        private static bool s_wasHeld;

        /// <summary>Host: whether the device has a touch screen.</summary>
        public static bool touchSupported = true;
        public static Vector3 mousePosition;

        public static Touch[] touches => (Touch[])s_touches.Clone();
        public static int touchCount => s_touches.Length;
        public static Touch GetTouch(int index) => s_touches[index];

        public static bool GetMouseButtonDown(int button) => button == 0 && s_held && !s_wasHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && !s_held && s_wasHeld;

        /// <summary>There is no keyboard or joystick, so every axis rests at zero.</summary>
        public static float GetAxis(string axisName) => 0f;

        /// <summary>Host: the touches of the next frame; they last that one frame.</summary>
        public static void SetTouches(params Touch[] touches) => s_touches = touches;

        /// <summary>Host: the mouse for the next frame; the button's down and up show on the frame it changes.</summary>
        public static void SetMouse(Vector3 position, bool held)
        {
            mousePosition = position;
            s_held = held;
        }

        internal static void EndFrame()
        {
            s_touches = new Touch[0];
            s_wasHeld = s_held;
        }

        internal static void Reset()
        {
            EndFrame();
            s_held = s_wasHeld = false;
            touchSupported = true;
            mousePosition = Vector3.zero;
            Screen.width = 1280;
            Screen.height = 720;
        }
    }
}
