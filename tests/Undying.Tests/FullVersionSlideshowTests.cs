using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class FullVersionSlideshowTests : EngineTest
    {
        // The KOL build's background slideshow with an instant fade-in (0 s): the swaps keep coming,
        // one an interval, each showing the next picture on the other background.
        [Fact]
        public void WithAnInstantFadeIn_TheSlideshowKeepsSwapping()
        {
            var go = new GameObject("AccessFullVersion");
            go.SetActive(false);
            var slideshow = go.AddComponent<AccessFullVersionButton>();
            Fill(slideshow, go.transform);
            var setting = ScriptableObject.CreateInstance<GameSetting>();
            setting.isKOL = true;
            SetField(slideshow, "gameSetting", setting);
            SetField(slideshow, "interval", 1f);
            SetField(slideshow, "fadeIn_Time", 0f);
            SetField(slideshow, "fadeOut_Time", 0.5f);
            var pictures = new List<Sprite>();
            for (var i = 0; i < 3; i++) pictures.Add(Sprite.Create(null, default, default));
            SetField(slideshow, "pictureGroups", pictures);
            var background1 = new GameObject("BG1").AddComponent<Image>();
            var background2 = new GameObject("BG2").AddComponent<Image>();
            SetField(slideshow, "background1", background1);
            SetField(slideshow, "background2", background2);
            go.SetActive(true);

            StandIn.Engine.Run(60 * 3);

            Assert.Same(pictures[1], background1.sprite);
            Assert.Same(pictures[2], background2.sprite);
        }
    }
}
