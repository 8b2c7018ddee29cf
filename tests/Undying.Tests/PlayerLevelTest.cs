using System;
using System.Linq;
using System.Reflection;
using Undying.Actor;
using Undying.Item;
using Undying.Service;
using Undying.Systems;
using Undying.World;
using UnityEngine;

namespace Undying.Tests
{
    /// <summary>
    /// Tests that play in a level: the systems a level uses, loaded as the game joins them, and the
    /// main player Anling spawned with Cody beside her, from prefabs made up for the test.
    /// </summary>
    public abstract class PlayerLevelTest : EngineTest
    {
        protected override void TearDown()
        {
            GameStateService.ChangeGameState(GameState.Boot);
            SingletonData.InteractDatabase = null;
            SingletonData.EnemyConfig = null;
            GameWorldBase.Instance = null;
        }

        // A level's system, its parts filled as a made-up prefab's are (setUp gives some first), loaded.
        protected T Load<T>(Action<T> setUp = null) where T : GameSystem.GameSystemBase
        {
            var system = base.Load<T>();
            setUp?.Invoke(system);
            Fill(system, null);
            system.Load();
            return system;
        }

        // The systems as a level joins them, the bag holding the given items, then both characters
        // spawned and bound to the world's actors; anlingSetUp fills parts of her prefab first.
        protected (AnlingMainCharacterController, CodyPartnerController) SpawnPlayers(Action<AnlingMainCharacterController> anlingSetUp, params ItemData[] items)
        {
            Load<PlayerSpawnSystem>();
            LoadItems(items);
            Load<CharacterAttributeSystem>();
            Load<LevelSystem>();
            InputService.PlayerInput.MainPlayer.Enable();
            GameWorldBase.Instance = new StoryModeGameWorld();
            Spawn<LevelBase>("Level");
            Spawn<UI.ScreenTranslation>("ScreenTranslation");
            Spawn<Screen_Transition>("ScreenTransition");
            Spawn<HUD_Tutorial>("HUD_Tutorial");

            var anling = Spawn("Anling", anlingSetUp);
            GameWorldBase.Instance.anling = anling.Get_NewActor();
            anling.TryBind(GameWorldBase.Instance.anling);
            var cody = Spawn<CodyPartnerController>("Cody", c => SetField(c, "aiAgent", c.gameObject.AddComponent<AIAgent>()));
            GameWorldBase.Instance.cody = cody.Get_NewActor();
            cody.TryBind(GameWorldBase.Instance.cody);
            return (anling, cody);
        }

        // A prefab made up for the test: each part that the prefab's fields name is a blank one,
        // or the part of that type that the prefab already holds.
        protected static T Spawn<T>(string name, Action<T> setUp = null) where T : Component
        {
            var root = new GameObject(name);
            root.SetActive(false);
            new GameObject("Model").AddComponent<Animator>().transform.SetParent(root.transform);
            root.AddComponent<Animator>();
            root.AddComponent<UnityEngine.AI.NavMeshAgent>();
            var component = root.AddComponent<T>();
            setUp?.Invoke(component);
            Fill(component, root.transform);
            foreach (var t in root.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            return component;
        }
    }
}
