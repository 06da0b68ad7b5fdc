// Stand-in of the Unity engine's Camera, Screen and Cursor: a pinhole (or orthographic) projection
// over the whole screen, just what the Welnerix scripts call. It is not Unity.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;

        /// <summary>The first active, enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                return GameObject.all.ToArray().Where(g => g.activeInHierarchy && g.tag == "MainCamera")
                    .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.isActiveAndEnabled);
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        /// <summary>Pixels per unit at depth 1 (perspective) or per world unit (orthographic).</summary>
        float Scale { get { return orthographic ? pixelHeight / 2f / orthographicSize : pixelHeight / 2f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f); } }

        /// <summary>Screen pixels (origin bottom left) and, in z, the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float k = orthographic ? Scale : Scale / l.z;
            return new Vector3(pixelWidth / 2f + l.x * k, pixelHeight / 2f + l.y * k, l.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 s = WorldToScreenPoint(p);
            return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        }

        /// <summary>The point at depth p.z in front of the camera that shows at screen point (p.x, p.y).</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 l = new Vector3((p.x - pixelWidth / 2f) / Scale, (p.y - pixelHeight / 2f) / Scale, 1f);
            l = orthographic ? new Vector3(l.x, l.y, p.z) : l * p.z;
            return transform.position + transform.rotation * l;
        }

        /// <summary>The ray from the near clip plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, dir);
        }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState = CursorLockMode.None;
        public static bool visible = true;
    }
}
