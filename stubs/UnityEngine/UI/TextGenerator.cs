// Stand-in for UnityEngine.TextGenerator: lays text out in lines with a simple fixed-advance font (wide characters a full em, others half).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public Vector2 generationExtents;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public bool wrap;
        public float scaleFactor;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
    }

    public sealed class TextGenerator
    {
        readonly List<UILineInfo> lines_ = new List<UILineInfo>();

        public IList<UILineInfo> lines => lines_;
        public int lineCount => lines_.Count;
        public int characterCountVisible { get; private set; }
        internal float Width { get; private set; }
        internal float Height { get; private set; }

        internal static float Advance(char c, int fontSize) => c >= 0x2E80 ? fontSize : fontSize * 0.5f;

        public bool Populate(string str, TextGenerationSettings settings)
        {
            lines_.Clear();
            characterCountVisible = 0;
            str = str ?? "";
            var size = Mathf.Max(1, settings.fontSize);
            var lineHeight = size * (settings.lineSpacing <= 0f ? 1f : settings.lineSpacing);
            var maxWidth = settings.wrap && settings.generationExtents.x > 0f ? settings.generationExtents.x : float.MaxValue;
            var maxHeight = settings.generationExtents.y > 0f ? settings.generationExtents.y : float.MaxValue;
            var x = 0f;
            var widest = 0f;
            var start = 0;
            var visible = 0;
            var lineVisible = 0;
            var allVisible = true;

            bool EndLine(int next)
            {
                if (allVisible && (lines_.Count + 1) * lineHeight <= maxHeight + 0.01f) visible += lineVisible;
                else allVisible = false;
                lines_.Add(new UILineInfo { startCharIdx = start, height = Mathf.RoundToInt(lineHeight) });
                widest = Mathf.Max(widest, x);
                x = 0f;
                lineVisible = 0;
                start = next;
                return allVisible;
            }

            for (var i = 0; i < str.Length; i++)
            {
                var c = str[i];
                // Skips any span from '<' to the next '>', while Unity strips only the rich-text
                // tags it recognizes and shows any other text in angle brackets as it is.
                if (settings.richText && c == '<')
                {
                    var close = str.IndexOf('>', i);
                    if (close > i)
                    {
                        i = close;
                        continue;
                    }
                }
                if (c == '\n')
                {
                    lineVisible++;
                    EndLine(i + 1);
                    continue;
                }
                var a = Advance(c, size);
                // Breaks before whichever character would overflow, not at word boundaries as
                // Unity does when wrapping is on.
                if (x + a > maxWidth && x > 0f) EndLine(i);
                x += a;
                lineVisible++;
            }
            EndLine(str.Length);
            characterCountVisible = visible;
            Width = widest;
            Height = lines_.Count * lineHeight;
            return true;
        }
    }
}
