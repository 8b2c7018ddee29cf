using BehaviorDesigner.Runtime;
using Undying.Buff;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class BetTreeMeleeTests : EngineTest
    {
        // The card game's stake panel: a stake the NPC can't match is refused (which subscribes the
        // confirm again); a lower one is called, and one press calls it once.
        [Fact]
        public void CardGameStake_AfterRefusal_IsCalledOncePerPress()
        {
            ItemService.GetItemIconImpl = id => null;
            var go = new GameObject("Bet");
            go.SetActive(false);
            var bet = go.AddComponent<Dialog_FDFUBet>();
            foreach (var f in typeof(Dialog_FDFUBet).GetFields())
            {
                if (f.FieldType != typeof(Text) && f.FieldType != typeof(Button) && f.FieldType != typeof(Transform)) continue;
                var part = new GameObject(f.Name);
                part.transform.SetParent(go.transform);
                f.SetValue(bet, f.FieldType == typeof(Transform) ? part.transform : (object)part.AddComponent(f.FieldType));
            }
            foreach (var button in new[] { bet._submitBtn, bet._cancelBtn })
            {
                SetField(button.gameObject.AddComponent<ButtonController>(), "text_btn", button.gameObject.AddComponent<Text>());
            }
            bet._imagePrefab = new GameObject("Icon");
            bet._imagePrefab.AddComponent<Image>();
            bet._npcWealthValue = 10;
            bet._stakeWealthMultipleWeight = 2f;
            var submit = InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit;
            InputService.PlayerInput.FaceDownFaceUp.Enable();
            go.SetActive(true);

            bet.Counter = 5;
            StandIn.InputDriver.Trigger(submit);
            StandIn.InputDriver.Release(submit);
            Assert.Equal(0, bet._totelCounter);
            bet.Counter = 2;
            StandIn.InputDriver.Trigger(submit);

            Assert.Equal(2, bet._totelCounter);
            Assert.Equal(2, bet._npcSlot.childCount);
        }

        // A zombie whose controller prefab gives its tree in the serialized field, put together as
        // the enemy template helper does it: the tree runs and its task makes the zombie aggressive.
        [Fact]
        public void ZombieFromPrefab_RunsTheTreeGivenInItsSerializedField()
        {
            Behavior.CreateBehaviorManager();
            SingletonData.PlayerConfig = ScriptableObject.CreateInstance<PlayerConfig>();
            var buffs = ScriptableObject.CreateInstance<CharacterBuffSystem>();
            SetField(buffs, "buffHandles", new BuffHandlerBase[0]);
            buffs.Load();
            var search = new GameObject("SearchTargetController").AddComponent<SearchTargetController>();
            SetField(search, "searchTargetPrefab", new GameObject("Target").AddComponent<SearchTarget>());
            SetField(search, "targetInfos", new SearchTargetInfo[0]);
            StandIn.Catalog.Register("SearchTargetController.prefab", search.gameObject);
            StandIn.Catalog.Register("EnemyATV2_DefaultEnemy.prefab", new GameObject("AT").AddComponent<AttackDetector>().gameObject);

            var prefab = new GameObject("Controller_Enemy_Zombie");
            prefab.AddComponent<Animator>();
            prefab.AddComponent<CompHumanDetect>();
            prefab.AddComponent<ZombieEnemyController>();
            var tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            tree.BehaviorSource.RootTask = new BHA_SendMessage { _message = new SharedString { Value = "SetSearchDetectForAggressive" } };
            SetField(prefab.AddComponent<BehaviorTree>(), "externalBehavior", tree);
            var body = new GameObject("Zombie");
            body.AddComponent<UnityEngine.AI.NavMeshAgent>();
            body.AddComponent<Enemy>().enemyData = new EnemyData();
            body.AddComponent<CompLocomotion>();
            var skin = new GameObject("Skin");
            skin.AddComponent<Animator>();
            skin.transform.SetParent(body.transform);
            var zombie = Object.Instantiate(prefab, body.transform).GetComponent<ZombieEnemyController>();
            zombie.ModelTransform = skin.transform;
            zombie.Initialize();
            Assert.NotSame(zombie.detectFieldsForAggressive, zombie.GetSearchDetector._detectFields);

            StandIn.Engine.Run(3);

            Assert.Same(zombie.detectFieldsForAggressive, zombie.GetSearchDetector._detectFields);
        }
    }
}
