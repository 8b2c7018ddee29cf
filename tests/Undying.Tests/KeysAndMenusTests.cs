using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using SF;
using Undying.GameSystem;
using Undying.MiniGame.RabbitApocalypse;
using Undying.Save;
using Undying.UI;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class KeysAndMenusTests : EngineTest, IDisposable
    {
        readonly List<GameSystemBase> systems = new List<GameSystemBase>();

        T Load<T>() where T : GameSystemBase
        {
            var system = ScriptableObject.CreateInstance<T>();
            systems.Add(system);
            return system;
        }

        void IDisposable.Dispose()
        {
            foreach (var system in systems) system.Unload();
            InputService.ClearAllRebinding();
            PublicSave.Instance = null;
            EventService.TriggerImpl = null;
            EventService.RegisterImpl = null;
            EventService.UnregisterImpl = null;
            Dispose();
        }

        // A key pressed and let go.
        static void Press(string key)
        {
            foreach (var c in Keyboard.current.allControls)
            {
                if (c.name != key) continue;
                StandIn.InputDriver.Press(c);
                StandIn.InputDriver.Release(c);
            }
        }

        static void Frames(int count)
        {
            for (var i = 0; i < count; i++) StandIn.Engine.Step();
        }

        // The player input system as the game loads it, with the bag key's event.
        VoidEvent LoadPlayerInput()
        {
            var input = Load<PlayerInputSystem>();
            var bag = ScriptableObject.CreateInstance<VoidEvent>();
            SetField(input, "bagButtonEvent", bag);
            SetField(input, "switchActionButtonNames", new List<PlayerInputSystem.InputActionAndStringPair>());
            input.Load();
            return bag;
        }

        // The game's UI root with its dialogs, started.
        static GameUI LoadGameUI(params Component[] dialogs)
        {
            var root = new GameObject("GameUI");
            root.SetActive(false);
            root.AddComponent<Canvas>();
            var stack = new GameObject("Dialogs").AddComponent<UIStack>();
            stack.transform.SetParent(root.transform);
            foreach (var dialog in dialogs) dialog.transform.SetParent(stack.transform);
            SetField(root.AddComponent<SGameUI>(), "dialogUI", stack);
            SetField(root.AddComponent<GameUI>(), "anyDialogShowed", ScriptableObject.CreateInstance<BoolVariable>());
            root.SetActive(true);
            StandIn.Engine.Step();
            return GameUI.Instance;
        }

        [Fact]
        public void AnUnknownDialogIdLeavesTheOtherDialogsWorking()
        {
            var note = new GameObject("Dialog_Note").AddComponent<BaseUI>();
            var ui = LoadGameUI(note);

            Assert.Throws<KeyNotFoundException>(() => UIService.ShowEndForKOL());
            ui.Dialog.Show("Dialog_Note");
            Assert.True(note.IsShow);
            ui.Dialog.HideAll();

            Assert.False(note.IsShow);
        }

        [Fact]
        public void TheRabbitGamesFarmerSwingsWhenTheDirectionKeyIsLetGo()
        {
            LoadPlayerInput();
            var uiSystem = Load<UISystem>();
            SetField(uiSystem, "uiInputActionAsset", ScriptableObject.CreateInstance<InputActionAsset>());
            SetField(uiSystem, "inScreenTranslation", new BoolReference());
            uiSystem.Load();
            uiSystem.StartRunning();
            PublicSave.Instance = new PublicSave();
            var rabbit = new GameObject("Dialog_RabbitApocalypse").AddComponent<BaseUI>().gameObject.AddComponent<Dialog_RabbitApocalypse>();
            var farmer = new GameObject().AddComponent<Image>();
            farmer.gameObject.AddComponent<BoxCollider2D>();
            var swing = new Sprite[4];
            for (var i = 0; i < 4; i++) swing[i] = Sprite.Create(null, default, default);
            var still = Enumerable.Repeat(Sprite.Create(null, default, default), 4).ToArray();
            var attackBox = new GameObject().AddComponent<RA_AttackBoxCtrl>();
            SetField(attackBox, "_col", attackBox.gameObject.AddComponent<BoxCollider2D>());
            attackBox.gameObject.SetActive(false);
            var waveType = typeof(Dialog_RabbitApocalypse).GetNestedType("RabbitApocalypseData", BindingFlags.NonPublic);
            var waves = Array.CreateInstance(waveType, 1);
            waves.SetValue(Activator.CreateInstance(waveType), 0);
            foreach (var (field, value) in new (string, object)[]
            {
                ("farmer", farmer.transform), ("image_farmer", farmer), ("sp_Idle", still), ("sp_Charge", still),
                ("sp_Atk", swing), ("atkpos", new[] { 0, 1, 2, 3 }.Select(_ => new GameObject().AddComponent<RectTransform>()).ToArray()),
                ("AtkBox", attackBox), ("waveDatas", waves), ("pauseAction", new InputActionProperty(new InputAction("Pause"))),
                ("text_Count", farmer.gameObject.AddComponent<Text>()), ("text_HighScore", farmer.gameObject.GetComponent<Text>()),
                ("gameObject_GameOver", new GameObject()), ("root_ExplodeBomb", new GameObject().transform), ("stackRoot", new GameObject().transform)
            }) SetField(rabbit, field, value);
            LoadGameUI(rabbit).Dialog.Show("Dialog_RabbitApocalypse").SendData(Dialog_RabbitApocalypse.MiniGameName.DefenceRabbit, true);

            StandIn.InputDriver.Press(Keyboard.current.allControls.First(c => c.name == "d"));
            Assert.NotSame(swing[(int)InputDirection.Right], farmer.sprite);
            StandIn.InputDriver.Release(Keyboard.current.allControls.First(c => c.name == "d"));

            Assert.Same(swing[(int)InputDirection.Right], farmer.sprite);
        }

        [Fact]
        public void TheBagKeyReachesTheBagHandler()
        {
            var opened = 0;
            LoadPlayerInput().Register(() => opened++);

            Press("b");

            Assert.Equal(1, opened);
        }

        [Fact]
        public void ARebindRefusesADisallowedKeyAndTakesAnAllowedOne()
        {
            var opened = 0;
            LoadPlayerInput().Register(() => opened++);
            Load<EventBus.EventBusSystem>().Load();
            var invalid = 0;
            EventService.Register("InvalidKey", _ => invalid++);

            StandIn.Engine.Step();
            var rebind = InputService.Rebind("MainPlayer/Bag");
            Press("enter");
            Frames(3);
            Assert.Equal((1, UniTaskStatus.Pending), (invalid, rebind.Status));
            Press("p");
            Frames(3);

            Assert.Equal("P", rebind.GetAwaiter().GetResult());
            Press("b");
            Press("p");
            Assert.Equal(1, opened);
        }
    }
}
