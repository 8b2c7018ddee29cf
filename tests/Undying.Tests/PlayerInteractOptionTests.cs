/*
 * Checks which interact options the main player is offered for the focused target and what
 * pressing them does, across heaters, rail carts, locks, placement, saves, the door's let's-go
 * option and the sight system. The constructor stages an interact database and starts an
 * InteractSystem that looks only at layer 9. It then spawns Anling and Cody sharing one
 * MainPlayerInteractionHandle, whose provider list several tests replace so that only the option
 * under test is offered. Each test builds its target half a metre ahead, runs a few frames for
 * focus to settle, then drives input through the input driver and runs more frames. Several tests
 * cancel Anling's current command partway through a one-second timeline and check that nothing was
 * spent, placed or left disabled.
 */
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
        /// <summary>
        /// Layer 9: the system's mask is 1 &lt;&lt; 9 = 512, so only targets given this layer can
        /// be focused.
        /// </summary>
        const int InteractLayer = 9;
        readonly InteractSystem interact;
        readonly AnlingMainCharacterController anling;
        readonly CodyPartnerController cody;

        // The interact system beside the level's; the main player's prefab holds the three options
        // these tests use.
        public PlayerInteractOptionTests()
        {
            // Two entries for the toggle option. Tests that need other options replace the datas
            // list and call InitDatabase again.
            var interactData = ScriptableObject.CreateInstance<InteractDatabase>();
            SetField(interactData, "datas", new List<InteractData>
            {
                new InteractData { Interactid = "InteractData_Common_TurnOn", Loclizationkey = "UI/TurnOn" },
                new InteractData { Interactid = "InteractData_Common_TurnOff", Loclizationkey = "UI/TurnOff" }
            });
            SingletonData.InteractDatabase = interactData;
            interact = Load<InteractSystem>();
            // A mask with only bit 9 set, matching InteractLayer.
            SetField(interact, "INTERACT_LAYER_MASK", (LayerMask)(1 << InteractLayer));
            interact.StartRunning();

            var options = new GameObject("Options");
            // The handle's two main providers, plus GetOffCartInteract as an additional option.
            // That additional option is the Cancel the rail cart test sees once both players ride.
            var handle = options.AddComponent<MainPlayerInteractionHandle>();
            SetField(handle, "interactOptionProviders", new InteractOptionProvider[]
            {
                options.AddComponent<ToggleDeviceInteract>(), options.AddComponent<GetInCartInteract>()
            });
            SetField(handle, "additionalInteractOptions", new List<InteractOptionProvider> { options.AddComponent<GetOffCartInteract>() });
            (anling, cody) = SpawnPlayers(a => SetField(a, "interactionHandle", handle));
        }

        /// <summary>
        /// A tap: trigger and release back to back, then 120 frames, enough in these tests for a
        /// one-second timeline to play through.
        /// </summary>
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
            // Three metres ahead is out of reach, so the heater gets no focus and offers no
            // options.
            heater.transform.position = new Vector3(0, 0, 3);
            heater.AddComponent<BoxCollider>();
            var behaviour = heater.AddComponent<HeaterBehaviour>();
            var power = ScriptableObject.CreateInstance<HomePowerSource>();
            SetField(power, "forceProvidePower", true);
            SetField(behaviour, "homePowerSource", power);
            SetField(behaviour, "emissions", new MeshRenderer[0]);
            // Bound to a heater that starts switched on.
            behaviour.Bind(new Heater { isOn = true });

            StandIn.Engine.Run(5);
            Assert.Null(interact.CurrentFocus);
            Assert.Empty(interact.CurrentInteractOptions);

            // Half a metre ahead is in reach; one option appears, on FirstAction.
            heater.transform.position = new Vector3(0, 0, 0.5f);
            StandIn.Engine.Run(5);
            Assert.Same(behaviour, interact.CurrentFocus);
            var option = Assert.Single(interact.CurrentInteractOptions);
            Assert.Equal("FirstAction", option.ButtonString);

            // SecondAction is not the heater's button, so the heater stays on. FirstAction then
            // turns it off.
            Press(InputService.PlayerInput.MainPlayer.SecondAction);
            Assert.True(behaviour.IsOn);
            Press(InputService.PlayerInput.MainPlayer.FirstAction);
            Assert.False(behaviour.IsOn);
        }

        [Fact]
        public void BothRidersGetInAFocusedRailCartOnFirstActionAndOutAgainOnCancel()
        {
            var cartObject = new GameObject("RailCart") { layer = InteractLayer };
            // The cart stays inactive while its collider, director and fields are set. It is then
            // activated with all of them in place.
            cartObject.SetActive(false);
            cartObject.transform.position = new Vector3(0, 0, 0.5f);
            cartObject.AddComponent<BoxCollider>();
            var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            // One playable track for each rider, named for Anling's and Cody's parts.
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
            // Both riders are on, Anling first and Cody second, both in DriveRailCart, and the one
            // option offered is now Cancel.
            Assert.Equal(new ICarrierUser[] { anling, cody }, cart.CarrierUsers);
            Assert.Equal("DriveRailCart", anling.CurrentState);
            Assert.Equal("DriveRailCart", cody.CurrentState);
            Assert.Equal("Cancel", Assert.Single(interact.CurrentInteractOptions).ButtonString);

            // Cancel takes both off the cart and returns each to Normal/Normal.
            Press(InputService.PlayerInput.MainPlayer.Cancel);
            Assert.Empty(cart.CarrierUsers);
            Assert.False(anling.IsRideOnCarrier || cody.IsRideOnCarrier);
            Assert.Equal("Normal/Normal", anling.CurrentState);
            Assert.Equal("Normal/Normal", cody.CurrentState);
        }

        [Fact]
        public void ATappedLockOpensAndSpendsItsPickWhileAPickInterruptedMidwayLeavesItLockedAndThePickKept()
        {
            // A door that takes one pick and plays the lock pick timeline, a second long, on
            // Anling's open lock option; the door's interaction is a tap, not a hold.
            SetField(SingletonData.InteractDatabase, "datas", new List<InteractData>
            {
                new InteractData { Interactid = "InteractData_Unlock_LockedDoor", Pcmainbutton = "FirstAction", Loclizationkey = "UI/Unlock" }
            });
            // Re-indexes after the datas list is replaced; this entry puts the lock's option on
            // FirstAction.
            SingletonData.InteractDatabase.InitDatabase();
            // The team bag starts with two picks.
            StartTeamBag("Pick", 2, "Pick");
            var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            // One clip, one second long, on the LockpickUnlock track.
            timeline.CreateTrack<UnityEngine.Timeline.PlayableTrack>("LockpickUnlock").CreateClip<UnityEngine.Timeline.ControlPlayableAsset>().duration = 1;
            var director = new GameObject("LockPick").AddComponent<UnityEngine.Playables.PlayableDirector>();
            director.playableAsset = timeline;
            var openLock = Spawn<OpenLockInteract>("OpenLock", o => SetField(o, "lockPickUnlockDirector", director));
            // From here on, only the open lock option is offered.
            SetField(Object.FindObjectOfType<MainPlayerInteractionHandle>(), "interactOptionProviders", new InteractOptionProvider[] { openLock });
            var door = new GameObject("Door") { layer = InteractLayer };
            door.SetActive(false);
            door.transform.position = new Vector3(0, 0, 0.5f);
            door.AddComponent<BoxCollider>();
            var doorLock = door.AddComponent<Lock>();
            SetField(doorLock, "interactId", "InteractData_Unlock_LockedDoor");
            SetField(doorLock, "unlockNeedItemId", "Pick");
            SetField(doorLock, "unlockAnimationType", UnlockAnimationType.LockPick);
            Fill(doorLock, door.transform);
            door.SetActive(true);
            doorLock.Bind(doorLock.Get_NewActor());
            StandIn.Engine.Run(5);
            Assert.Same(doorLock, interact.CurrentFocus);

            // Held down, then interrupted halfway through the pick: the command is aborted.
            StandIn.InputDriver.Trigger(InputService.PlayerInput.MainPlayer.FirstAction);
            // After 30 frames, about halfway through the one-second timeline, the lock reads as
            // unlocking.
            StandIn.Engine.Run(30);
            Assert.True(doorLock.Unlocking);
            // The command is cancelled while the key is still held; the release comes afterward.
            anling.CancelCurrentCommand();
            StandIn.Engine.Run(5);
            StandIn.InputDriver.Release(InputService.PlayerInput.MainPlayer.FirstAction);
            StandIn.Engine.Run(120);
            // Still locked, and both picks are still in the bag.
            Assert.False(doorLock.Unlocked);
            Assert.Equal(2, InventoryService.CommonInventory.GetCanProvideCount("Pick"));

            // A full tap opens the lock and spends a pick, so the count goes from 2 to 1.
            Press(InputService.PlayerInput.MainPlayer.FirstAction);
            Assert.True(doorLock.Unlocked);
            Assert.Equal(1, InventoryService.CommonInventory.GetCanProvideCount("Pick"));
        }

        [Fact]
        public void CodySentToOpenADoorLockFromTheOtherSideThanAnlingGoesToTheAnchorOnHisSide()
        {
            // A door with an anchor on each side, each facing the door; Anling on the near side,
            // Cody on the far one, his open lock action working on the door.
            var door = new GameObject("Door");
            door.transform.position = new Vector3(0, 0, 2);
            var doorLock = door.AddComponent<Lock>();
            var near = new GameObject("Near").transform;
            near.SetPositionAndRotation(new Vector3(0, 0, 1), Quaternion.LookRotation(Vector3.forward));
            var far = new GameObject("Far").transform;
            // The door is at z 2. The near anchor at z 1 faces forward toward it, and the far
            // anchor at z 3 faces back toward it.
            far.SetPositionAndRotation(new Vector3(0, 0, 3), Quaternion.LookRotation(Vector3.back));
            SetField(doorLock, "positivePlayerAnchor", near);
            SetField(doorLock, "NegativePlayerAnchor", far);
            anling.transform.position = Vector3.zero;
            // Cody at z 4 is beyond the door on the far side, while Anling at the origin is on the
            // near side.
            cody.transform.position = new Vector3(0, 0, 4);
            var openLock = new GameObject("OpenLock").AddComponent<OpenLockAction>();
            // The action is parented to Cody, so it works for him.
            openLock.transform.SetParent(cody.transform);
            openLock.Agent.SetGoalTarget("Work", door);

            // Cody's action anchor is the far one, the one on his side, while the lock's
            // AnlingAnchor stays the near one.
            Assert.Equal(far.position, openLock.ActionAnchor.position);
            Assert.Same(near, doorLock.AnlingAnchor);
        }

        [Fact]
        public void APlacementInterruptedDuringItsAnimationKeepsTheItemWhileOnePlayedThroughPlacesIt()
        {
            // Anling's placement animation, a second long; the trap is used from the bag's option.
            StartTeamBag("Trap", 2, "Trap");
            var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            timeline.CreateTrack<UnityEngine.Timeline.PlayableTrack>("Place").CreateClip<UnityEngine.Timeline.ControlPlayableAsset>().duration = 1;
            var player = Spawn<TimelineAnimationPlayerV2>("PlaceAnimation");
            player.Director.playableAsset = timeline;
            SetField(anling, "placementAnimationPlayer", player);
            var placed = new List<string>();
            // Records each placed item id instead of placing anything, and returns null.
            ItemService.PlaceItemImpl = (item, position) => { placed.Add(item.itemId); return null; };
            var option = new GameObject("Place").AddComponent<AnlingPlaceInteract>();

            option.OnInteract(InventoryService.CommonInventory.GetOneItemByItemId("Trap"));
            // Ten frames into the one-second animation, the command is cancelled.
            StandIn.Engine.Run(10);
            anling.CancelCurrentCommand();
            StandIn.Engine.Run(120);
            // Both traps are kept and nothing is placed.
            Assert.Equal(2, InventoryService.CommonInventory.GetCanProvideCount("Trap"));
            Assert.Empty(placed);

            // Played through this time: the bag goes from 2 traps to 1 and one Trap is placed.
            option.OnInteract(InventoryService.CommonInventory.GetOneItemByItemId("Trap"));
            StandIn.Engine.Run(120);
            Assert.Equal(1, InventoryService.CommonInventory.GetCanProvideCount("Trap"));
            Assert.Equal(new[] { "Trap" }, placed);
        }

        // An interactable half a metre ahead of Anling, on the interact layer.
        static T TargetAhead<T>(string name) where T : Component
        {
            var target = new GameObject(name) { layer = InteractLayer };
            target.transform.position = new Vector3(0, 0, 0.5f);
            target.AddComponent<BoxCollider>();
            return target.AddComponent<T>();
        }

        [Fact]
        public void TheDoorsLetsGoIsOfferedWhileTheTwoAreApartAndNoLongerOnceTheyComeTogether()
        {
            var distance = ScriptableObject.CreateInstance<UnityAtoms.BaseAtoms.FloatVariable>();
            // With the two players 10 apart, the option is offered on FirstAction.
            distance.Value = 10f;
            var go = Spawn<GoInteract>("Go", g => SetField(g, "anlingCodyDistance", distance));
            SetField(Object.FindObjectOfType<MainPlayerInteractionHandle>(), "interactOptionProviders", new InteractOptionProvider[] { go });
            TargetAhead<TouchDoorBehaviour>("Door");
            StandIn.Engine.Run(5);
            Assert.Equal("FirstAction", Assert.Single(interact.CurrentInteractOptions).ButtonString);

            // At a distance of 1 the test expects the option to be gone.
            distance.Value = 1f;
            StandIn.Engine.Run(5);

            Assert.Empty(interact.CurrentInteractOptions);
        }

        [Fact]
        public void ASaveInterruptedDuringItsAnimationGivesTheBagAndPauseBack()
        {
            // Anling's save option, playing the save timeline, a second long, at a save point.
            SetField(SingletonData.InteractDatabase, "datas", new List<InteractData>
            {
                new InteractData { Interactid = "InteractData_Common_Save", Pcmainbutton = "FirstAction", Loclizationkey = "UI/Save" }
            });
            // Re-indexes after the datas list is replaced; the save option is on FirstAction.
            SingletonData.InteractDatabase.InitDatabase();
            var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            timeline.CreateTrack<UnityEngine.Timeline.PlayableTrack>("Save").CreateClip<UnityEngine.Timeline.ControlPlayableAsset>().duration = 1;
            var player = Spawn<TimelineAnimationPlayerV2>("SaveAnimation");
            player.Director.playableAsset = timeline;
            var save = Spawn<SaveInteract>("Save", s => SetField(s, "animationPlayer", player));
            SetField(Object.FindObjectOfType<MainPlayerInteractionHandle>(), "interactOptionProviders", new InteractOptionProvider[] { save });
            var savePoint = TargetAhead<SavePointBehaviour>("SavePoint");
            StandIn.Engine.Run(5);
            Assert.Same(savePoint, interact.CurrentFocus);

            StandIn.InputDriver.Trigger(InputService.PlayerInput.MainPlayer.FirstAction);
            StandIn.Engine.Run(10);
            // While the save plays, the bag input is disabled.
            Assert.False(InputService.PlayerInput.MainPlayer.Bag.enabled);
            anling.CancelCurrentCommand();
            // Cancelled while the key is down, then released, followed by 120 frames.
            StandIn.InputDriver.Release(InputService.PlayerInput.MainPlayer.FirstAction);
            StandIn.Engine.Run(120);

            // After the cancel, both bag and pause input are enabled again.
            Assert.True(InputService.PlayerInput.MainPlayer.Bag.enabled && InputService.PlayerInput.MainPlayer.Pause.enabled);
        }

        // A target's sight part as its prefab holds it, ahead of Anling; its enter and exit events
        // write to the log under its name.
        static SightTarget SightTargetAhead(string name, float distance, List<string> log)
        {
            var target = new GameObject(name);
            // Kept inactive until both events are set. The target is activated only afterward, so
            // its enable step already sees them.
            target.SetActive(false);
            target.transform.position = new Vector3(0, 0, distance);
            var sight = target.AddComponent<SightTarget>();
            Fill(sight, null);
            var enter = new UnityEngine.Events.UnityEvent();
            enter.AddListener(() => log.Add(name + " enters"));
            SetField(sight, "onEnterSight", enter);
            var exit = new UnityEngine.Events.UnityEvent();
            exit.AddListener(() => log.Add(name + " exits"));
            SetField(sight, "onExitSight", exit);
            target.SetActive(true);
            return sight;
        }

        [Fact]
        public void ATargetLeavingTheSightSystemGivesTheOthersNoEnterOrExitAndOneComingAfterItEntersSight()
        {
            // The sight system is started before any target exists.
            Load<SightSystem>().StartRunning();
            var log = new List<string>();
            var near = SightTargetAhead("Near", 1f, log);
            SightTargetAhead("Far", 30f, log);
            SightTargetAhead("AlsoNear", 2f, log);
            StandIn.Engine.Run(5);
            // Near at 1 and AlsoNear at 2 enter, in the order they were made. Far at 30 does not
            // enter.
            Assert.Equal(new[] { "Near enters", "AlsoNear enters" }, log);
            log.Clear();

            // Disabling Near takes it out of the system, and the others log no enter or exit from
            // it.
            near.gameObject.SetActive(false);
            StandIn.Engine.Run(5);
            Assert.Empty(log);
            // A newcomer at 1.5 still enters after the removal.
            SightTargetAhead("Newcomer", 1.5f, log);
            StandIn.Engine.Run(5);

            Assert.Equal(new[] { "Newcomer enters" }, log);
        }
    }
}
