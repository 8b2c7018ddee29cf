// Stand-in for the engine's colour-space conversions on Color.
namespace UnityEngine
{
    public partial struct Color
    {
        // Linear to gamma (sRGB) per channel; alpha unchanged.
        public Color gamma => new Color(ToGamma(r), ToGamma(g), ToGamma(b), a);

        static float ToGamma(float v) => v <= 0.0031308f ? 12.92f * v : 1.055f * Mathf.Pow(v, 1f / 2.4f) - 0.055f;
    }
}
