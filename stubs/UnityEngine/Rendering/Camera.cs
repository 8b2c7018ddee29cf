// Stand-in for UnityEngine.Camera and Light: a camera whose point conversions are computed simply from its transform and lens.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        // The first enabled camera tagged MainCamera.
        public static Camera main => StandIn.Engine.Objects.ToArray()
            .Where(g => !g.destroyed && g.activeInHierarchy && g.CompareTag("MainCamera"))
            .SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled);

        // Only set while a camera renders; nothing renders here.
        public static Camera current => null;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var halfHeight = orthographic ? orthographicSize : Mathf.Max(local.z, 1e-5f) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (!orthographic && local.z < 0f) halfHeight = -Mathf.Max(-local.z, 1e-5f) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + local.x / (2f * halfHeight * aspect), 0.5f + local.y / (2f * halfHeight), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var halfHeight = orthographic ? orthographicSize : position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
            => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

        public Ray ScreenPointToRay(Vector3 position)
        {
            var v = new Vector3(position.x / pixelWidth, position.y / pixelHeight, 1f);
            if (orthographic) return new Ray(ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)), transform.forward);
            return new Ray(transform.position, ViewportToWorldPoint(v) - transform.position);
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;

        // The lights of the given type on active objects in the given layer.
        public static Light[] GetLights(LightType type, int layer) => StandIn.Engine.Objects.ToArray()
            .Where(g => !g.destroyed && g.activeInHierarchy && g.layer == layer)
            .SelectMany(g => g.components.OfType<Light>()).Where(l => l.type == type).ToArray();
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point,
        Area
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }
}
