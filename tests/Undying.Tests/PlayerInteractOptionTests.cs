using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Undying.Actor;
using Undying.Interaction;
using Undying.Service;
using Undying.Systems;
using Undying.World;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Undying.Tests
{
    /// <summary>
    /// The options that the interact system offers the player for the focused actor, on the buttons
    /// that press them, with Anling as main player and Cody beside her.
    /// </summary>
    public partial class PlayerInteractOptionTests : EngineTest, IDisposable
    {
        const int InteractLayer = 9;
        readonly List<GameSystem.GameSystemBase> systems = new List<GameSystem.GameSystemBase>();
        readonly InteractSystem interact;
        readonly AnlingMainCharacterController anling;
        readonly CodyPartnerController cody;

        // The systems as a level joins them, then both characters spawned and bound to the world's
        // actors; the main player's prefab holds the three options these tests use.
        public PlayerInteractOptionTests()
        {
            Load<PlayerSpawnSystem>();
            LoadItems();
            Load<CharacterAttributeSystem>();
            Load<LevelSystem>();
            var interactData = ScriptableObject.CreateInstance<InteractDatabase>();
            SetField(interactData, "datas", new List<InteractData>
            {
                new InteractData { Interactid = "InteractData_Common_TurnOn", Loclizationkey = "UI/TurnOn" },
                new InteractData { Interactid = "InteractData_Common_TurnOff", Loclizationkey = "UI/TurnOff" }
            });
            SingletonData.InteractDatabase = interactData;
            interact = Load<InteractSystem>();
            SetField(interact, "INTERACT_LAYER_MASK", (LayerMask)(1 << InteractLayer));
            interact.StartRunning();
            InputService.PlayerInput.MainPlayer.Enable();
            GameWorldBase.Instance = new StoryModeGameWorld();
            Spawn<LevelBase>("Level");
            Spawn<UI.ScreenTranslation>("ScreenTranslation");
            Spawn<Screen_Transition>("ScreenTransition");
            Spawn<HUD_Tutorial>("HUD_Tutorial");

            var options = new GameObject("Options");
            var handle = options.AddComponent<MainPlayerInteractionHandle>();
            SetField(handle, "interactOptionProviders", new InteractOptionProvider[]
            {
                options.AddComponent<ToggleDeviceInteract>(), options.AddComponent<GetInCartInteract>()
            });
            SetField(handle, "additionalInteractOptions", new List<InteractOptionProvider> { options.AddComponent<GetOffCartInteract>() });
            anling = Spawn<AnlingMainCharacterController>("Anling", a => SetField(a, "interactionHandle", handle));
            GameWorldBase.Instance.anling = anling.Get_NewActor();
            anling.TryBind(GameWorldBase.Instance.anling);
            cody = Spawn<CodyPartnerController>("Cody", c => SetField(c, "aiAgent", c.gameObject.AddComponent<AIAgent>()));
            GameWorldBase.Instance.cody = cody.Get_NewActor();
            cody.TryBind(GameWorldBase.Instance.cody);
        }

        void IDisposable.Dispose()
        {
            foreach (var system in systems) system.Unload();
            GameStateService.ChangeGameState(GameState.Boot);
            SingletonData.InteractDatabase = null;
            GameWorldBase.Instance = null;
            Dispose();
        }

        T Load<T>() where T : GameSystem.GameSystemBase
        {
            var system = ScriptableObject.CreateInstance<T>();
            Fill(system, null);
            systems.Add(system);
            system.Load();
            return system;
        }

        // A prefab made up for the test: each part that the prefab's fields name is a blank one,
        // or the part of that type that the prefab already holds.
        static T Spawn<T>(string name, Action<T> setUp = null) where T : Component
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

        static void Fill(object target, Transform root, int depth = 0)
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
                        var part = ScriptableObject.CreateInstance(fieldType);
                        // A string constant asset holds its text, here the field's name.
                        if (part is UnityAtoms.BaseAtoms.StringConstant text) text.Value = field.Name;
                        field.SetValue(target, part);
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

        void Press(InputAction action)
        {
            StandIn.InputDriver.Trigger(action);
            StandIn.InputDriver.Release(action);
            StandIn.Engine.Run(120);
        }

        [Fact]
        public void AHeaterInReachOffersItsSwitchOnFirstActionAndThePressSwitchesItWhileOneOutOfReachOffersNothing()
        {
            var heater = new GameObject("Heater") { layer = InteractLayer };
            heater.transform.position = new Vector3(0, 0, 3);
            heater.AddComponent<BoxCollider>();
            var behaviour = heater.AddComponent<HeaterBehaviour>();
            var power = ScriptableObject.CreateInstance<HomePowerSource>();
            SetField(power, "forceProvidePower", true);
            SetField(behaviour, "homePowerSource", power);
            SetField(behaviour, "emissions", new MeshRenderer[0]);
            behaviour.Bind(new Heater { isOn = true });

            StandIn.Engine.Run(5);
            Assert.Null(interact.CurrentFocus);
            Assert.Empty(interact.CurrentInteractOptions);

            heater.transform.position = new Vector3(0, 0, 0.5f);
            StandIn.Engine.Run(5);
            Assert.Same(behaviour, interact.CurrentFocus);
            var option = Assert.Single(interact.CurrentInteractOptions);
            Assert.Equal("FirstAction", option.ButtonString);

            Press(InputService.PlayerInput.MainPlayer.SecondAction);
            Assert.True(behaviour.IsOn);
            Press(InputService.PlayerInput.MainPlayer.FirstAction);
            Assert.False(behaviour.IsOn);
        }

        [Fact]
        public void BothRidersGetInAFocusedRailCartOnFirstActionAndOutAgainOnCancel()
        {
            var cartObject = new GameObject("RailCart") { layer = InteractLayer };
            cartObject.SetActive(false);
            cartObject.transform.position = new Vector3(0, 0, 0.5f);
            cartObject.AddComponent<BoxCollider>();
            var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            timeline.CreateTrack<UnityEngine.Timeline.PlayableTrack>("MainAnling");
            timeline.CreateTrack<UnityEngine.Timeline.PlayableTrack>("PartnerCody");
            cartObject.AddComponent<UnityEngine.Playables.PlayableDirector>().playableAsset = timeline;
            var cart = cartObject.AddComponent<RailCartBehaviour>();
            Fill(cart, cartObject.transform);
            cartObject.SetActive(true);

            StandIn.Engine.Run(5);
            Assert.Same(cart, interact.CurrentFocus);
            Assert.Equal("FirstAction", Assert.Single(interact.CurrentInteractOptions).ButtonString);

            Press(InputService.PlayerInput.MainPlayer.FirstAction);
            Assert.Equal(new ICarrierUser[] { anling, cody }, cart.CarrierUsers);
            Assert.Equal("DriveRailCart", anling.CurrentState);
            Assert.Equal("DriveRailCart", cody.CurrentState);
            Assert.Equal("Cancel", Assert.Single(interact.CurrentInteractOptions).ButtonString);

            Press(InputService.PlayerInput.MainPlayer.Cancel);
            Assert.Empty(cart.CarrierUsers);
            Assert.False(anling.IsRideOnCarrier || cody.IsRideOnCarrier);
            Assert.Equal("Normal/Normal", anling.CurrentState);
            Assert.Equal("Normal/Normal", cody.CurrentState);
        }
    }
}
