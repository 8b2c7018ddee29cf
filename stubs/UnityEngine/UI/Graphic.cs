// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Text, Image, RawImage; plain, keeping what is set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => RectTransform.Ensure(gameObject);

        // Fades the colour's alpha over the given time on the engine's frames.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var from = color.a;
            var t = 0f;
            void Step()
            {
                if (this == null)
                {
                    StandIn.Engine.OnFrame -= Step;
                    return;
                }
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                var c = color;
                c.a = duration <= 0f ? alpha : Mathf.Lerp(from, alpha, t / duration);
                color = c;
                if (t >= duration) StandIn.Engine.OnFrame -= Step;
            }
            if (duration <= 0f) Step();
            else StandIn.Engine.OnFrame += Step;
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
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public bool resizeTextForBestFit { get; set; }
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

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        float fillAmount_ = 1f;

        public float fillAmount
        {
            get => fillAmount_;
            set => fillAmount_ = Mathf.Clamp01(value);
        }
    }

    public class RawImage : MaskableGraphic
    {
    }
}
