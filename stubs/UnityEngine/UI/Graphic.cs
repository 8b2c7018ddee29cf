// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Text, Image, RawImage; plain, keeping what is set.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        Material material_;

        public virtual Color color { get; set; } = Color.white;

        // The material set on the graphic, or the UI's shared default one.
        public virtual Material material
        {
            get => material_ != null ? material_ : defaultMaterial ??= new Material(Shader.Find("UI/Default"));
            set => material_ = value;
        }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => RectTransform.Ensure(gameObject);

        // The alpha the canvas renderer draws the graphic with, apart from its colour.
        internal float rendererAlpha = 1f;
        Action fade;

        // Fades the renderer's alpha over the given time on the engine's frames; a new fade replaces the running one.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (fade != null) StandIn.Engine.OnFrame -= fade;
            fade = null;
            if (duration <= 0f)
            {
                rendererAlpha = alpha;
                return;
            }
            var from = rendererAlpha;
            var t = 0f;
            void Step()
            {
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                rendererAlpha = Mathf.Lerp(from, alpha, t / duration);
                if (t < duration && this != null) return;
                StandIn.Engine.OnFrame -= fade;
                fade = null;
            }
            fade = Step;
            StandIn.Engine.OnFrame += fade;
        }

        public virtual void SetNativeSize()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        TextGenerator cached;

        public Text()
        {
            color = new Color(50f / 255f, 50f / 255f, 50f / 255f);
        }

        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }

        // The canvas's scale: how many screen pixels one unit of the text takes.
        public float pixelsPerUnit
        {
            get
            {
                var canvas = GetComponentInParent<Canvas>();
                return canvas == null ? 1f : canvas.scaleFactor;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            generationExtents = extents,
            fontSize = fontSize,
            lineSpacing = lineSpacing,
            richText = supportRichText,
            wrap = true,
            scaleFactor = 1f
        };

        // The generator holding the current text laid out in the current rectangle.
        public TextGenerator cachedTextGenerator
        {
            get
            {
                cached ??= new TextGenerator();
                cached.Populate(text, GetGenerationSettings(rectTransform.Size));
                return cached;
            }
        }

        public virtual float preferredWidth
        {
            get
            {
                var g = new TextGenerator();
                g.Populate(text, GetGenerationSettings(Vector2.zero));
                return g.Width;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                var g = new TextGenerator();
                g.Populate(text, GetGenerationSettings(new Vector2(rectTransform.Size.x, 0f)));
                return g.Height;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }

        // The sprite's size in pixels, at the canvas's 100 pixels per unit.
        public override void SetNativeSize()
        {
            if (sprite == null) return;
            rectTransform.sizeDelta = sprite.rect.size * (100f / sprite.pixelsPerUnit);
        }
        float fillAmount_ = 1f;

        public float fillAmount
        {
            get => fillAmount_;
            set => fillAmount_ = Mathf.Clamp01(value);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public override void SetNativeSize()
        {
            if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }
}
