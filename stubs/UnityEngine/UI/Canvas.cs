// Stand-in for UnityEngine's Canvas, CanvasGroup and Sprite, and UnityEngine.UI's CanvasScaler: plain, keeping what is set.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int targetDisplay { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        float alpha_ = 1f;

        public float alpha
        {
            get => alpha_;
            set => alpha_ = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Only holds the value: unlike Unity's CanvasScaler, nothing here sets the canvas's
        /// scaleFactor from it, which stays as set (1 by default).
        /// </summary>
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }
}
