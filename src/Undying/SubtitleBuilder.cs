/*
 * A fluent builder that collects subtitle settings, passes them to one HUD_Subtitle's Setup and
 * then shows it. Values persist between builds until Reset restores the defaults.
 */
namespace Undying
{
    public class SubtitleBuilder
    {
        private string _content;
        private int _size;
        private bool _isBlack;
        private float _fadeTime;
        private float _timer;

        private HUD_Subtitle _hudSubtitle;

        public SubtitleBuilder(HUD_Subtitle hudSubtitle)
        {
            _hudSubtitle = hudSubtitle;
        }

        public void Reset()
        {
            // The defaults are size 56, white text, no fade and a timer of -1, which means no
            // auto-hide. Before the first Reset, the fields hold zero values, including a size of
            // 0.
            _content = null;
            _size = 56;
            _isBlack = false;
            _fadeTime = 0;
            _timer = -1;
        }

        public SubtitleBuilder WithContent(string content)
        {
            _content = content;
            return this;
        }

        public SubtitleBuilder WithSize(int size)
        {
            _size = size;
            return this;
        }

        public SubtitleBuilder WithIsBlack(bool isBlack)
        {
            _isBlack = isBlack;
            return this;
        }
        
        public SubtitleBuilder WithTimer(float time)
        {
            _timer = time;
            return this;
        }

        public SubtitleBuilder WithFadeTime(float fadeTime)
        {
            _fadeTime = fadeTime;
            return this;
        }

        public void Build()
        {
            _hudSubtitle.Setup(_content,_size,_isBlack,_timer,_fadeTime);
            _hudSubtitle.Show();
        }
    }
}
