using System.Collections.Generic;
using Undying.Actor;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Undying.Tests
{
    /// <summary>
    /// The options that the interact system offers the player for the focused actor, on the buttons
    /// that press them, with Anling as main player and Cody beside her.
    /// </summary>
    public partial class PlayerInteractOptionTests : PlayerLevelTest
    {
        const int InteractLayer = 9;
        readonly InteractSystem interact;
        readonly AnlingMainCharacterController anling;
        readonly CodyPartnerController cody;

        // The interact system beside the level's; the main player's prefab holds the three options
        // these tests use.
        public PlayerInteractOptionTests()
        {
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

            var options = new GameObject("Options");
            var handle = options.AddComponent<MainPlayerInteractionHandle>();
            SetField(handle, "interactOptionProviders", new InteractOptionProvider[]
            {
                options.AddComponent<ToggleDeviceInteract>(), options.AddComponent<GetInCartInteract>()
            });
            SetField(handle, "additionalInteractOptions", new List<InteractOptionProvider> { options.AddComponent<GetOffCartInteract>() });
            (anling, cody) = SpawnPlayers(a => SetField(a, "interactionHandle", handle));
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
