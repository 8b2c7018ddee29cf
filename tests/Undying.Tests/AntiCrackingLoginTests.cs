/*
 * Boots the game through SteamMain's boot script, with localization, a shared-secret config and
 * the runtime objects in place. Every web answer carries code 4006, and the test checks that the
 * boot sets SingletonSceneService.isCracking.
 */
using Undying.Locolization;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class AntiCrackingLoginTests : EngineTest
    {
        [Fact]
        public void AFlaggedLoginAnswerAtBootSetsIsCracking()
        {
            StandIn.Catalog.RegisterScene("SceneBootScreen");
            var setting = ScriptableObject.CreateInstance<GameSetting>();
            // With no language settings, the localization load has nothing to read.
            setting.LanguageSettings = new LanguageSetting[0];
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/DefaultLocalGroup/conf/GameSetting.asset", setting);
            ScriptableObject.CreateInstance<LocalizationSystem>().Load();
            var secrets = ScriptableObject.CreateInstance<SharedSecretConfig>();
            secrets.CommentWallSharedSecret = new SharedSecret { appId = "test-app", sharedSecret = secrets.MapToLongKey("made-up") };
            SetField(new GameObject("AntiCracking").AddComponent<AntiCracking>(), "secretData", secrets);
            new GameObject("GlobalRuntime").AddComponent<GlobalRuntime>();
            var boot = new GameObject("Boot");
            SetField(boot.AddComponent<SteamMain>(), "bootScript", boot.AddComponent<BootScript>());
            // Every web request made during the run gets this body.
            StandIn.Web.Answer = "{\"code\":4006}";

            // The static flag is cleared before the run, then read and cleared again, so other
            // tests never see it set.
            SingletonSceneService.isCracking = false;
            StandIn.Engine.Run(10);
            var flagged = SingletonSceneService.isCracking;
            SingletonSceneService.isCracking = false;

            Assert.True(flagged);
        }
    }
}
