/*
 * Drives the NPC system through whole game situations and checks what comes out. These include
 * friendship moved by single changes and by the daily update, NPCs leaving and returning with
 * their active hours, delegated mend and craft jobs run by passing game time, trade worth, NPCs
 * the scene assembles itself, and a mission tree locking an NPC to its chair. Each test stages its
 * data by writing the static SingletonData databases and GameWorldBase.Instance, then starts the
 * systems through LoadNpcs or the shared level helper. It acts through the static services.
 * Time-driven cases move the game clock with TimeService or run engine frames so the systems'
 * updates fire, and TearDown nulls the shared databases and world so one test's data never reaches
 * the next.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Undying.GameData;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class NpcTests : EngineTest
    {
        // The NPC system joined as the program runs it: hooks on load, proxies built from the
        // world's NPC table once the save reads as loaded.
        NPCActor[] LoadNpcs(params NPCState[] states)
        {
            // Replaces the save check process-wide; TearDown leaves this replacement in place.
            SaveService.CheckSaveLoadedImpl = () => true;
            SingletonData.NpcTemplateDatabase = ScriptableObject.CreateInstance<NpcTemplateDatabase>();
            SingletonData.NpcFriendshipLinkDatabase = ScriptableObject.CreateInstance<NpcFriendshipLinkDatabase>();
            // An empty configs array gives InitDatabase a link table with nothing in it to index.
            SetField(SingletonData.NpcFriendshipLinkDatabase, "configs", new NpcFriendshipLinkDatabase.NpcIdAndFriendshipLink[0]);
            SingletonData.NpcFriendshipLinkDatabase.InitDatabase();
            // A fresh world whose NPC table the loop below fills, in the order the states are
            // given.
            GameWorldBase.Instance = new GameWorldBase { npcTable = new RTD_NPCTable() };
            var actors = new NPCActor[states.Length];
            for (var i = 0; i < states.Length; i++)
            {
                // Each actor takes its state from the caller and its id from its index, so
                // states[0] becomes "Npc0"; this id is how tests address it through NPCService.
                actors[i] = new NPCActor { _npcState = states[i], characteristics = new NpcCharacteristics { npcId = "Npc" + i } };
                GameWorldBase.Instance.npcTable.npsList.Add(actors[i]);
            }
            var npcSystem = Load<NPCUpdateSystem>();
            // The array index is the friendship level: level 0 is Hate, 1 BaseFriend and 2
            // BestFriend, and _expToNextLv is the experience that level needs to rise, as the
            // friendship test's numbers bear out.
            SetField(npcSystem, "_friendshipSettings", new[]
            {
                new NPCUpdateSystem.FriendShipSetting { _friendShipType = NpcRelationshipV2.Hate, _expToNextLv = 100 },
                new NPCUpdateSystem.FriendShipSetting { _friendShipType = NpcRelationshipV2.BaseFriend, _expToNextLv = 100 },
                new NPCUpdateSystem.FriendShipSetting { _friendShipType = NpcRelationshipV2.BestFriend, _expToNextLv = 50 },
            });
            // Load and then InitGlobalNPC, both after the settings and world are in place, so the
            // proxies are built from the table staged above.
            npcSystem.Load();
            NPCSystem.instance.InitGlobalNPC();
            return actors;
        }

        /// <summary>
        /// Runs after every test: the databases and the world are static, so without this a later
        /// test would start with this one's data.
        /// </summary>
        protected override void TearDown()
        {
            SingletonData.NpcTemplateDatabase = null;
            SingletonData.NpcDailyFriendshipDatabase = null;
            SingletonData.NpcFriendshipLinkDatabase = null;
            SingletonData.ZombieCombatDatabase = null;
            SingletonData.CraftDatabase = null;
            SingletonData.PlayerConfig = null;
            GameWorldBase.Instance = null;
            // Sets the game state back to Boot, whatever state the test left it in.
            GameStateService.ChangeGameState(GameState.Boot);
        }

        [Fact]
        public void FriendshipGainsOrLosesOneLevelPerChangeCarryingTheRestAndStopsAtTheEnds()
        {
            var npc = LoadNpcs(NPCState.Trading, NPCState.Dead_Buried);
            npc[0]._friendshipLv = 1;
            npc[0]._friendshipExp = 90;

            // Level 1 needs 100 to rise. 90 + 30 = 120 passes it, so the level becomes 2 and the
            // rest, 120 − 100 = 20, carries over. Level 2 reads as BestFriend from the settings'
            // third entry.
            NPCService.NpcFriendshipChange("Npc0", 30);
            Assert.Equal((2, 20), (npc[0]._friendshipLv, npc[0]._friendshipExp));
            Assert.Equal(NpcRelationshipV2.BestFriend, NPCService.GetNpcRelationship("Npc0"));

            // Falling: 20 − 30 = −10 drops the level to 1, and that level's 100 absorbs the loss,
            // leaving 100 − 10 = 90.
            NPCService.NpcFriendshipChange("Npc0", -30);
            Assert.Equal((1, 90), (npc[0]._friendshipLv, npc[0]._friendshipExp));

            // Two huge gains. The first lifts only one level. The second finds level 2 at the top,
            // where the experience is held at that level's 50 rather than rising further.
            NPCService.NpcFriendshipChange("Npc0", 500);
            NPCService.NpcFriendshipChange("Npc0", 500);
            Assert.Equal((2, 50), (npc[0]._friendshipLv, npc[0]._friendshipExp));

            // Npc1 was loaded Dead_Buried; even a large gain is expected to leave it at (0, 0).
            NPCService.NpcFriendshipChange("Npc1", 500);
            Assert.Equal((0, 0), (npc[1]._friendshipLv, npc[1]._friendshipExp));
        }

        [Fact]
        public void TheDailyUpdateDriftsFriendshipTowardItsBandAndSkipsNpcsWithoutDailyData()
        {
            var npc = LoadNpcs(NPCState.Trading, NPCState.Trading, NPCState.Trading, NPCState.Trading);
            // One band for all three configured NPCs: level 1 is both the level to rise to and the
            // level to fall to, with a move of 10 a day toward it.
            var band = new NpcDailyFriendshipDatabase.DailyFriendship
            {
                _dayDelta_Up_ToMaxLv = 1, _dayDelta_Up = 10, _dayDelta_Down_ToMinLv = 1, _dayDelta_Down = -10
            };
            var daily = ScriptableObject.CreateInstance<NpcDailyFriendshipDatabase>();
            SetField(daily, "configs", new[]
            {
                new NpcDailyFriendshipDatabase.NpcIdAndDailyFriendship { npcId = "Npc0", dailyFriendship = band },
                new NpcDailyFriendshipDatabase.NpcIdAndDailyFriendship { npcId = "Npc1", dailyFriendship = band },
                new NpcDailyFriendshipDatabase.NpcIdAndDailyFriendship { npcId = "Npc2", dailyFriendship = band },
            });
            daily.InitDatabase();
            SingletonData.NpcDailyFriendshipDatabase = daily;
            // Npc0 to Npc2 sit at levels 0, 1 and 2, each with 40 experience. Npc3 sits at level 2
            // as well but has no entry in the daily table.
            for (var i = 0; i < 4; i++) (npc[i]._friendshipLv, npc[i]._friendshipExp) = (i == 3 ? 2 : i, 40);

            NPCService.NpcFriendshipDayChange();

            // Npc0, below the band, gains 10 to reach 50. Npc1, inside it, keeps 40. Npc2, above
            // it, loses 10 to reach 30. Npc3, without daily data, keeps 40.
            Assert.Equal(new[] { 50, 40, 30, 40 }, Array.ConvertAll(npc, n => n._friendshipExp));
        }

        [Fact]
        public void AnNpcLeavesTheLevelWhenItsRestTimeComesAndIsBackWhenItEnds()
        {
            // Jack is about from midnight to six in the evening, from the first day on, and leaves
            // and comes in at once; the game's clock lets the hours pass, running the NPC system's
            // update each game minute.
            var jack = ScriptableObject.CreateInstance<NPCTemplate>();
            jack._npcId = "Jack";
            jack._npcBehavior = new NPCData_Behavior
            {
                _activeTimes = new[] { new NPCData_Behavior.ActiveTimeData { _endDay = -1, _endHour = 18 } },
                _flashEnter = true,
                _flashExit = true,
            };
            StartLevelNpcs(new NPCUpdateSystem.FriendShipSetting[0], jack);
            Assert.NotNull(NPCSystem.instance.GetNPCController("Jack"));

            // Eighteen hours from midnight reach _endHour 18, the end of Jack's active time, so
            // his controller is expected to be gone.
            TimeService.PassTime_Hour(18);
            // Compared with == rather than Assert.Null: a destroyed Unity object only reads as
            // null through UnityEngine.Object's overloaded equality, which xunit's null check does
            // not use.
            Assert.True(NPCSystem.instance.GetNPCController("Jack") == null);

            // Six more hours bring the clock to midnight, where his active time starts again, so a
            // controller is back.
            TimeService.PassTime_Hour(6);
            Assert.NotNull(NPCSystem.instance.GetNPCController("Jack"));
        }

        // Jack is given a mend job of two knives, the first taking no time, as the job's option
        // asset stages them; the hour that passes mends both.
        [Fact]
        public void AMendJobWhoseFirstItemTakesNoTimeFinishesWithBothItemsMended()
        {
            // Knives have a maximum endurance of 100, the value both mended knives are expected to
            // reach.
            LoadItems(new ItemData { _Itemid = "Knife", _Stackable = 1, _Endurance = 100 });
            var jack = ScriptableObject.CreateInstance<NPCTemplate>();
            jack._npcId = "Jack";
            StartLevelNpcs(new NPCUpdateSystem.FriendShipSetting[0], jack);
            var mend = ScriptableObject.CreateInstance<MendItemDelegatedTaskOption>();
            SetField(mend, "friendShipRequired", NpcRelationshipV2.Hatred);
            // The first knife, at 10 endurance, is staged with 0; the second, at 20, with 60. The
            // single hour passed is expected to cover both.
            mend.AddSubTask(new ItemInfo { itemId = "Knife", count = 1, endurance = 10 }, 0, 0);
            mend.AddSubTask(new ItemInfo { itemId = "Knife", count = 1, endurance = 20 }, 60, 0);
            var npc = GameWorldBase.Instance.npcTable.npsList[0];
            NPCUpdateSystem.AssignDelegatedTask(npc, mend);

            TimeService.PassTime_Hour(1);

            // Finished, with Outputs holding both knives restored to the full 100.
            Assert.Equal(DelegatedTaskState.Finished, npc.delegatedTask.State);
            Assert.Equal(new[] { 100f, 100f }, Array.ConvertAll(npc.delegatedTask.Outputs, i => i.endurance));
        }

        // Jack, indifferent to the player, is given a knife to craft, staged from its recipe as the
        // craft job's option asset does; the knife he delivers has his tenth more endurance.
        [Fact]
        public void ACraftJobDeliversItsItemWithTheRelationshipsEnduranceBonus()
        {
            LoadItems(new ItemData { _Itemid = "Knife", _Stackable = 1, _Endurance = 100 });
            SingletonData.CraftDatabase = ScriptableObject.CreateInstance<CraftDatabase>();
            // A recipe whose id and target are both Knife, giving one knife per craft; the
            // option's craftId points at it.
            SetField(SingletonData.CraftDatabase, "datas", new List<CraftDataAsset> { new CraftDataAsset { _craftId = "Knife", _targetItemId = "Knife", _targetItemNum = 1 } });
            var jack = ScriptableObject.CreateInstance<NPCTemplate>();
            jack._npcId = "Jack";
            StartLevelNpcs(new NPCUpdateSystem.FriendShipSetting[0], jack);
            var craft = ScriptableObject.CreateInstance<CraftDelegatedTaskOption>();
            SetField(craft, "craftId", "Knife");
            SetField(craft, "friendShipRequired", NpcRelationshipV2.Hatred);
            // Zero hours and zero energy per sub task, so the single passing hour is enough for
            // the craft to finish.
            SetField(craft, "timeCostInHour", 0u);
            SetField(craft, "energyCostPerSubTask", 0u);
            // Add is non-public, so it is reached by reflection and called with no arguments.
            typeof(CraftDelegatedTaskOption).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(craft, null);
            var npc = GameWorldBase.Instance.npcTable.npsList[0];
            NPCUpdateSystem.AssignDelegatedTask(npc, craft);

            TimeService.PassTime_Hour(1);

            // The knife's base 100 plus a tenth, 10, gives 110.
            Assert.Equal(110, ItemService.GetMaxEndurance(npc.delegatedTask.Outputs[0]));
        }

        [Fact]
        public void TradeWorthScalesByWearAndDemandAndTimesTheCount()
        {
            // Bread wears and is of the Food base type; nails stack by five and carry no
            // endurance.
            var db = ScriptableObject.CreateInstance<ItemDatabase>();
            SetField(db, "items", new List<ItemData>
            {
                new ItemData { _Itemid = "Bread", _Stackable = 1, _Endurance = 100, Tradevalue = 10, BASETYPE = BaseType.Food, ExtTypes = new[] { ExtType.ExtTypes_Food } },
                new ItemData { _Itemid = "Nail", _Stackable = 5, Tradevalue = 3, BASETYPE = BaseType.ItemBase },
            });
            var inventory = ScriptableObject.CreateInstance<InventorySystem>();
            SetField(inventory, "itemDatabase", db);
                        inventory.Load();
            var trade = ScriptableObject.CreateInstance<TradeSystem>();

            var items = new List<ItemInfo>
            {
                new ItemInfo { itemId = "Bread", count = 1, endurance = 50 },
                new ItemInfo { itemId = "Nail", count = 4 },
            };

            // With Food as the type: bread at half wear is 10 × 50 / 100 = 5, doubled to 10
            // because it matches. Four nails are 3 × 4 = 12, not doubled.
            Assert.Equal(10f + 12f, trade.CalculateWorth(items, BaseType.Food));
            // With ItemBase as the type the doubling moves: bread stays at 5, and the nails become
            // 12 × 2 = 24.
            Assert.Equal(5f + 24f, trade.CalculateWorth(items, BaseType.ItemBase));
        }

        [Fact]
        public void AnNpcThatTheSceneAssemblesWithAnActorOfItsOwnComesUpWithItsHp()
        {
            // The guard is the scene's own: its template is in no database, so its id is in no
            // world NPC table; the scene holds its body, controller and skin (the parts the spawn
            // helper builds NPCs from) and an assembler that builds a local actor once play starts.
            StartLevelNpcs(new NPCUpdateSystem.FriendShipSetting[0]);
            var guard = ScriptableObject.CreateInstance<NPCTemplate>();
            guard._npcId = "Guard";
            guard._npcMaxHp = 150;
            Fill(guard, null);
            // The body and controller are new instances of their prefabs, as the scene holds them,
            // handed to the assembler.
            AssembleGuard(guard, Part("Common_NPCComp/npc_prefab.prefab"), Part("npc_controller.prefab"));

            var controller = NPCSystem.instance.GetNPCController("Guard");
            Assert.NotNull(controller);
            // Hp comes from the template's _npcMaxHp of 150.
            Assert.Equal(150, controller.Hp);
        }

        [Fact]
        public void AMissionThatLocksAnNpcToItsChairAndThenUnlocksItLetsItMoveAgain()
        {
            // Jack, about from midnight, sits on a chair: his body is a rigidbody that can be
            // pushed. A mission's tree locks him to it, then lets him go.
            var jack = ScriptableObject.CreateInstance<NPCTemplate>();
            jack._npcId = "Jack";
            jack._npcBehavior = new NPCData_Behavior { _activeTimes = new[] { new NPCData_Behavior.ActiveTimeData { _endDay = -1, _endHour = 18 } } };
            StartLevelNpcs(new NPCUpdateSystem.FriendShipSetting[0], jack);
            // The controller sits under Jack's body, so its parent is the object that gets the
            // rigidbody and the pushable.
            var body = NPCSystem.instance.GetNPCController("Jack").transform.parent;
            var rigidbody = body.gameObject.AddComponent<Rigidbody>();
            var pushable = body.gameObject.AddComponent<PushableItem>();
            // Builds one lock chair task for Jack, set to lock or to unlock.
            BHMA_NPCSetting_LockChair Lock(bool locked)
            {
                var task = new BHMA_NPCSetting_LockChair();
                SetField(task, "npcId", "Jack");
                SetField(task, "_lockChair", locked);
                return task;
            }
            var tree = ScriptableObject.CreateInstance<BehaviorDesigner.Runtime.ExternalBehaviorTree>();
            // The lock runs first and the unlock second in one sequence, so what the test sees is
            // the state after unlocking.
            tree.BehaviorSource.RootTask = new BehaviorDesigner.Runtime.Tasks.Sequence { Children = { Lock(true), Lock(false) } };
            var mission = new GameObject("Mission");
            // The mission stays inactive while its tree is set. It is then activated so the
            // behaviour tree and driver start with the external tree already in place.
            mission.SetActive(false);
            SetField(mission.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>(), "externalBehavior", tree);
            mission.AddComponent<BehaviourTreeDriver>();
            mission.SetActive(true);
            // Three frames for the driver to run through the sequence.
            StandIn.Engine.Run(3);

            // Unlocked means only rotation is frozen, the agent's avoidance priority is 50 and the
            // pushable is available again.
            Assert.Equal((RigidbodyConstraints.FreezeRotation, 50, true), (rigidbody.constraints, body.GetComponent<UnityEngine.AI.NavMeshAgent>().avoidancePriority, pushable.Available));
        }

        [Fact]
        public void AnNpcAssembledWithoutAMarkAimsItsFirstTreeAtWhereItStands()
        {
            // As above, the scene's guard stands at (5, 0, 3), no mark of the scene its own; its
            // controller runs a waiting tree that heads for the shared target position.
            StartLevelNpcs(new NPCUpdateSystem.FriendShipSetting[0]);
            var guard = ScriptableObject.CreateInstance<NPCTemplate>();
            guard._npcId = "Guard";
            Fill(guard, null);
            var body = Part("Common_NPCComp/npc_prefab.prefab");
            // The guard's body stands at (5, 0, 3); the assembler is given no mark position of its
            // own.
            body.transform.position = new Vector3(5, 0, 3);
            var controllerPart = Part("npc_controller.prefab");
            var wait = ScriptableObject.CreateInstance<BehaviorDesigner.Runtime.ExternalBehaviorTree>();
            // The waiting tree declares targetPos as shared. The test reads it back from the
            // controller's behaviour tree.
            wait.BehaviorSource.SetVariable("targetPos", new BehaviorDesigner.Runtime.SharedVector3 { IsShared = true });
            // The waiting tree goes in the controller's meleeWeaponAI field, the tree this test
            // expects the NPC to run first.
            SetField(controllerPart.GetComponent<NPCControllerNormalAI>(), "meleeWeaponAI", wait);
            controllerPart.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            AssembleGuard(guard, body, controllerPart);

            var tree = controllerPart.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            // targetPos is expected to equal where the body stands, (5, 0, 3).
            Assert.Equal(new Vector3(5, 0, 3), (Vector3)tree.GetVariable("targetPos").GetValue());
        }

        // A part of an NPC as the scene holds it, instantiated from its prefab.
        static GameObject Part(string address) => UnityEngine.Object.Instantiate(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("Assets/_GameAssets/Groups/Character_NPC/" + address).WaitForCompletion());

        // The scene's mark for its guard: an assembler that builds a local actor from the template
        // and the scene's body, controller and skin once play starts.
        void AssembleGuard(NPCTemplate guard, GameObject body, GameObject controller)
        {
            var mark = new GameObject("GuardMark");
            // The mark stays inactive until all the assembler's fields are set. It is then
            // activated, and three frames give play start time to build the actor.
            mark.SetActive(false);
            var assembler = mark.AddComponent<NpcAutoAssembler>();
            SetField(assembler, "template", guard);
            SetField(assembler, "parent", body);
            SetField(assembler, "controller", controller);
            SetField(assembler, "skin", Part("Skins/.prefab"));
            SetField(assembler, "actorSourceType", NpcAutoAssembler.ActorSourceType.Local);
            mark.SetActive(true);
            StandIn.Engine.Run(3);
        }
    }
}
