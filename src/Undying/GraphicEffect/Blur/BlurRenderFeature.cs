namespace Undying.GraphicEffect.Blur
{
    /// <summary>
    /// The screen blur of the renderer: drawn while BlurEnable is set.
    /// </summary>
    public class BlurRenderFeature
    {
        public static bool BlurEnable;
    }
}
