using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class TextFadeTests : EngineTest
    {
        // A text's fade effect: the fade-in leaves the text shown once its second is over, and the
        // fade-out leaves it hidden.
        [Fact]
        public void TheFadeInShowsTheTextAndTheFadeOutHidesIt()
        {
            var go = new GameObject("FadeText");
            var text = go.AddComponent<Text>();
            var fade = go.AddComponent<TextFadeEffect>();
            SetField(fade, "text", text);

            fade.PlayFadeIn();
            StandIn.Engine.Run(90);
            Assert.Equal(1f, text.color.a);

            fade.PlayFadeOut();
            StandIn.Engine.Run(90);
            Assert.Equal(0f, text.color.a);
        }
    }
}
