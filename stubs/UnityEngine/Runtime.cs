// A plain stand-in for the engine, not the engine: time, input, screen, application, log,
// inspector attributes, camera and physics, as far as the project's scripts use them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { Escape }
    public enum TouchPhase { Began, Ended }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly List<KeyCode> s_keysDown = new List<KeyCode>();
        static readonly List<Touch> s_touches = new List<Touch>();
        static bool s_mouseDown, s_mouseUp;

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => s_touches.Count;
        public static Touch GetTouch(int index) => s_touches[index];
        public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && s_mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_mouseUp;

        // Host side: input for the next frame, cleared once Engine.Step has run it.
        public static void PressKey(KeyCode key) => s_keysDown.Add(key);
        public static void AddTouch(int fingerId, Vector2 position, TouchPhase phase) =>
            s_touches.Add(new Touch { fingerId = fingerId, position = position, phase = phase });

        public static void PressMouse(Vector2 position)
        {
            mousePosition = position;
            s_mouseDown = true;
        }

        public static void ReleaseMouse(Vector2 position)
        {
            mousePosition = position;
            s_mouseUp = true;
        }

        internal static void EndFrame()
        {
            s_keysDown.Clear();
            s_touches.Clear();
            s_mouseDown = s_mouseUp = false;
        }
    }

    public enum ScreenOrientation { LandscapeLeft, Portrait }
    public enum FullScreenMode { Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        public static event Action quitting;
        /// <summary>False, as on a desktop; the host sets it to play a phone.</summary>
        public static bool isMobilePlatform { get; set; }
        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    // Inspector markers; they change nothing here.
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    public class DisallowMultipleComponent : Attribute { }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>Viewport in screen fractions.</summary>
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The first camera on an object active in the hierarchy.</summary>
        public static Camera main
        {
            get
            {
                var cameras = FindObjectsOfType<Camera>();
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        /// <summary>
        /// Orthographic, looking along +z from its position: the centre of the pixel rect (rect times
        /// the screen size) is the position, and its height spans twice orthographicSize.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float pixelWidth = rect.width * Screen.width, pixelHeight = rect.height * Screen.height;
            float unitsPerPixel = 2f * orthographicSize / pixelHeight;
            var p = transform.position;
            return new Ray(new Vector3(p.x + (pos.x - rect.x * Screen.width - pixelWidth / 2f) * unitsPerPixel,
                p.y + (pos.y - rect.y * Screen.height - pixelHeight / 2f) * unitsPerPixel, p.z), new Vector3(0f, 0f, 1f));
        }
    }

    public enum QueryTriggerInteraction { Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    /// <summary>An axis-aligned box around position + center.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest box on an object active in the hierarchy whose layer is in the mask;
        /// triggers are skipped only for Ignore.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Vector3 o = ray.origin, d = ray.direction, c = box.transform.position + box.center;
                float near = 0f, far = maxDistance;
                if (Slab(o.x, d.x, c.x, box.size.x, ref near, ref far) && Slab(o.y, d.y, c.y, box.size.y, ref near, ref far) &&
                    Slab(o.z, d.z, c.z, box.size.z, ref near, ref far) && (hitInfo.collider == null || near < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = box, point = o + d * near, distance = near };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Narrows [near, far] to where the ray is between the box's two faces on one axis.</summary>
        static bool Slab(float origin, float direction, float center, float size, ref float near, ref float far)
        {
            float low = center - size / 2f, high = center + size / 2f;
            if (direction == 0f) return origin >= low && origin <= high;
            float t1 = (low - origin) / direction, t2 = (high - origin) / direction;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }
    }
}
