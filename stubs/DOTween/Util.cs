// Stand-in for DG.Util, the bug reporter's helpers: a coroutine that keeps its last yielded value, screenshots, line painting on textures.
using System.Collections;
using UnityEngine;

namespace DG.Util
{
    // Runs a routine on the owner and keeps the last value it yielded (for example an uploaded card's id).
    public class CustomCoroutine
    {
        public Coroutine coroutine { get; }
        public object result;

        readonly IEnumerator target;

        public CustomCoroutine(MonoBehaviour owner, IEnumerator target)
        {
            this.target = target;
            coroutine = owner.StartCoroutine(Run());
        }

        IEnumerator Run()
        {
            while (target.MoveNext())
            {
                result = target.Current;
                yield return result;
            }
        }
    }

    public static class ScreenshotTool
    {
        // The screen's pixels as they are now, in a new texture of the screen's size.
        public static Texture2D TakeScreenshot()
        {
            var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            texture.Apply();
            return texture;
        }
    }

    public static class Drawing
    {
        // A line from one point to another: its width in pixels, its hardness (0..100: how much of the width is solid) and its colour.
        public class Stroke
        {
            public Vector2 start;
            public Vector2 end;
            public float width;
            public float hardness;
            public Color color;

            public void Set(Vector2 start, Vector2 end, float width, float hardness, Color color)
            {
                this.start = start;
                this.end = end;
                this.width = width;
                this.hardness = hardness;
                this.color = color;
            }
        }

        // Paints the stroke into the texture: solid in its core, fading out to its edge.
        public static void PaintLine(Stroke stroke, ref Texture2D texture)
        {
            var radius = Mathf.Max(0.5f, stroke.width / 2f);
            var core = radius * Mathf.Clamp01(stroke.hardness / 100f);
            var minX = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(stroke.start.x, stroke.end.x) - radius));
            var maxX = Mathf.Min(texture.width - 1, Mathf.CeilToInt(Mathf.Max(stroke.start.x, stroke.end.x) + radius));
            var minY = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(stroke.start.y, stroke.end.y) - radius));
            var maxY = Mathf.Min(texture.height - 1, Mathf.CeilToInt(Mathf.Max(stroke.start.y, stroke.end.y) + radius));
            var segment = stroke.end - stroke.start;
            var lengthSquared = segment.sqrMagnitude;
            for (var y = minY; y <= maxY; y++)
            {
                for (var x = minX; x <= maxX; x++)
                {
                    var p = new Vector2(x, y);
                    var t = lengthSquared > 0f ? Mathf.Clamp01(Vector2.Dot(p - stroke.start, segment) / lengthSquared) : 0f;
                    var distance = Vector2.Distance(p, stroke.start + segment * t);
                    if (distance > radius) continue;
                    var strength = distance <= core ? 1f : 1f - (distance - core) / (radius - core);
                    texture.SetPixel(x, y, Color.Lerp(texture.GetPixel(x, y), stroke.color, strength));
                }
            }
            texture.Apply();
        }
    }
}
