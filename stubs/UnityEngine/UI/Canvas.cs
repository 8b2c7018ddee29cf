// Stand-in for UnityEngine's Canvas, CanvasGroup and Sprite, and UnityEngine.UI's CanvasScaler: plain, keeping what is set.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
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
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class Sprite : Object
    {
        public float pixelsPerUnit { get; internal set; } = 100f;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }
}
