using Undying.Storyline;
using Undying.World;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class MissionTipTests : EngineTest
    {
        // A tip of the mission tip HUD's pool showing a track, beside the HUD menu with its map icon.
        static MissionTipItem TrackTip(out RectTransform root)
        {
            GameWorldBase.Instance = new GameWorldBase();
            var menu = new GameObject("HUD_Menu");
            menu.SetActive(false);
            HUD_MenuV2.Instance = menu.AddComponent<HUD_MenuV2>();
            var icon = new GameObject("Icon_Map").AddComponent<RectTransform>();
            icon.gameObject.AddComponent<Animator>();
            SetField(HUD_MenuV2.Instance, "icon_map", icon);
            var go = new GameObject("MissionTip");
            go.SetActive(false);
            var tip = go.AddComponent<MissionTipItem>();
            root = new GameObject("Root").AddComponent<RectTransform>();
            SetField(tip, "root", root);
            SetField(tip, "centerRoot", new GameObject("Center").transform);
            Fill(tip, go.transform);
            go.SetActive(true);
            tip.SetMissionTip(new ConfigBasedMissionTip(new TrackTipConfig { title = "Craft a bench", des = "" }, null));
            return tip;
        }

        // The centre start's hidden frame and 0.3 s, its 2 s hold, 2 s flight and 1 s settling back.
        const int CenterStartFrames = 60 * 6;

        // The HUD gives a tip a centre start only while it has none running.
        [Fact]
        public void ACenterStartIsOverOnceTheTipHasFlownToTheMap()
        {
            var tip = TrackTip(out _);

            tip.StartCenter();
            StandIn.Engine.Run(CenterStartFrames);

            Assert.False(tip.IsCenterStarting);
        }

        // A second centre start of the same shown tip settles it back at full size as the first did.
        [Fact]
        public void ASecondCenterStartSettlesTheTipBackAtFullSize()
        {
            var tip = TrackTip(out var root);

            tip.StartCenter();
            StandIn.Engine.Run(CenterStartFrames);
            tip.StartCenter();
            StandIn.Engine.Run(CenterStartFrames);

            Assert.Equal(Vector3.one, root.localScale);
        }

        // The HUD gives a tip a start from the map only while it has none running.
        [Fact]
        public void AStartFromTheMapIsOverOnceTheTipIsBackInItsPlace()
        {
            var tip = TrackTip(out _);

            tip.StartFromMapCoroution();
            StandIn.Engine.Run(90);

            Assert.False(tip.IsStartingFromMap);
        }
    }
}
