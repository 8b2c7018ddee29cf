using System.Linq;
using SF;
using Undying.Save;
using Undying.Service;
using Undying.UI;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class GameOverTests : PlayerLevelTest
    {
        protected override void TearDown()
        {
            base.TearDown();
            PublicSave.Instance = null;
        }

        // Anling falls in a dungeon: the game over screen comes up after its pause, and Enter on
        // it brings her back to life and sends her home.
        [Fact]
        public void AfterADeathInADungeonEnterOnTheGameOverScreenSendsAnlingHomeAlive()
        {
            StartInDungeon();

            AnlingService.ReduceHp(1000f, ReduceHpReasonType.Monster);
            StandIn.Engine.Run(240);
            var enter = Keyboard.current.allControls.First(c => c.name == "enter");
            StandIn.InputDriver.Press(enter);
            StandIn.InputDriver.Release(enter);

            Assert.False(GameWorldBase.Instance.anling.dead);
            Assert.Equal("AnLing_House_L1", GameWorldBase.Instance.anling.CurrentLevelId);
        }

        // A starving Anling falls in a fight: the game over screen adds her hunger as the second
        // cause.
        [Fact]
        public void TheGameOverScreenNamesTheHungerOfAStarvingAnlingWhoFallsInAFight()
        {
            var secondCause = StartInDungeon();
            AnlingService.SetAttributeValue("Hunger", 0);

            AnlingService.ReduceHp(1000f, ReduceHpReasonType.Monster);
            StandIn.Engine.Run(240);

            Assert.Equal("UI/GameOver/CauseSecondary", secondCause.text);
        }

        // The team in a dungeon with the systems and the game UI that a game over runs through;
        // gives the game over dialog's line for a second cause.
        Text StartInDungeon()
        {
            Load<LoadSaveSystem>();
            PublicSave.Instance = new PublicSave();
            Load<PlayerInputSystem>();
            Load<UISystem>(u =>
            {
                SetField(u, "uiInputActionAsset", ScriptableObject.CreateInstance<InputActionAsset>());
                SetField(u, "inScreenTranslation", new BoolReference());
            }).StartRunning();
            SharedEnumValueJobTests.LoadCodySkills();
            SetField(LevelBase.Instance.gameObject.AddComponent<LevelInfo>(), "levelType", LevelType.Dungeon);
            // The team in a dungeon, as the world's save holds it.
            GameWorldBase.Instance = new StoryModeGameWorld();
            GameWorldBase.Instance.anling = new GameCharacter.Anling { CurrentLevelId = "Dungeon_1" };
            GameWorldBase.Instance.cody = new GameCharacter.Cody { CurrentLevelId = "Dungeon_1" };
            Load<CharacterAttributeSystem>().StartRunning();
            Load<LevelSystem>();
            Load<GameOverSystem>(g => SetField(g, "maxRetryCount", ScriptableObject.CreateInstance<IntConstant>())).StartRunning();
            new GameObject("GameRuntime").AddComponent<GameRuntime>();
            // The game UI with the game over dialog, as their prefabs hold them.
            var root = new GameObject("GameUI");
            root.SetActive(false);
            root.AddComponent<Canvas>();
            var stack = new GameObject("Dialogs").AddComponent<UIStack>();
            stack.transform.SetParent(root.transform);
            var dialog = new GameObject("Dialog_GameOver");
            dialog.transform.SetParent(stack.transform);
            dialog.AddComponent<BaseUI>();
            var gameOver = dialog.AddComponent<Dialog_GameOver>();
            foreach (var cause in new[] { "med_root", "pill_root", "hunger_root", "lateNight_root", "general_root" })
            {
                var icon = new GameObject(cause);
                icon.transform.SetParent(dialog.transform);
                SetField(gameOver, cause, icon);
            }
            var secondCause = new GameObject("secondDesText").AddComponent<Text>();
            secondCause.transform.SetParent(root.transform);
            SetField(gameOver, "secondDesText", secondCause);
            Fill(gameOver, dialog.transform);
            SetField(root.AddComponent<SGameUI>(), "dialogUI", stack);
            SetField(root.AddComponent<GameUI>(), "anyDialogShowed", ScriptableObject.CreateInstance<BoolVariable>());
            root.SetActive(true);
            GameStateService.ChangeGameState(GameState.InGame);
            return secondCause;
        }
    }
}
