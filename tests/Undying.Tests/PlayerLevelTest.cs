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
        protected new T Load<T>(Action<T> setUp = null) where T : GameSystem.GameSystemBase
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

        // Fills the empty serialized fields as the engine loads an asset: a string is empty, an
        // asset or serialized class blank, an array empty; parts come from root when given.
        protected static void Fill(object target, Transform root, int depth = 0)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = target.GetType(); type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(flags).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
                {
                    var value = field.GetValue(target);
                    var fieldType = field.FieldType;
                    if (depth > 3 || (value is UnityEngine.Object asset ? asset != null : value != null)) continue;
                    if (typeof(ScriptableObject).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
                    {
                        value = ScriptableObject.CreateInstance(fieldType);
                        field.SetValue(target, value);
                        Fill(value, null, depth + 1);
                    }
                    else if (fieldType == typeof(string))
                    {
                        field.SetValue(target, "");
                    }
                    else if (fieldType.IsArray)
                    {
                        field.SetValue(target, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (root != null && fieldType == typeof(GameObject))
                    {
                        field.SetValue(target, root.gameObject);
                    }
                    else if (root != null && typeof(Component).IsAssignableFrom(fieldType))
                    {
                        var part = root.GetComponentsInChildren(fieldType, true).FirstOrDefault(c => fieldType.IsAbstract || c.GetType() == fieldType);
                        var partType = fieldType.IsAbstract
                            ? fieldType.Assembly.GetTypes().FirstOrDefault(t => fieldType.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                            : fieldType;
                        if (part == null && partType != null)
                        {
                            var holder = new GameObject(field.Name);
                            holder.SetActive(false);
                            holder.transform.SetParent(root);
                            part = partType == typeof(Transform) ? holder.transform : holder.AddComponent(partType);
                            Fill(part, root, depth + 1);
                        }
                        field.SetValue(target, part);
                    }
                    else if (fieldType.IsClass && fieldType != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(fieldType))
                    {
                        // Asset references are made with an empty address.
                        var constructor = fieldType.GetConstructor(Type.EmptyTypes) ?? fieldType.GetConstructor(new[] { typeof(string) });
                        if (constructor == null) continue;
                        value = constructor.Invoke(constructor.GetParameters().Length == 0 ? null : new object[] { "" });
                        field.SetValue(target, value);
                        Fill(value, root, depth + 1);
                    }
                }
            }
        }
    }
}
