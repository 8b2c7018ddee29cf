using Animancer;
using BehaviorDesigner.Runtime;
using Undying.Buff;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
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

        // A zombie put together as the enemy template helper does it, from a controller prefab
        // whose behaviour tree is given in its serialized field.
        ZombieEnemyController BuildZombie(ExternalBehaviorTree tree)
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
            var hurtBox = new GameObject("AT");
            hurtBox.AddComponent<BoxCollider>();
            hurtBox.AddComponent<AttackDetector>();
            StandIn.Catalog.Register("EnemyATV2_DefaultEnemy.prefab", hurtBox);

            var prefab = new GameObject("Controller_Enemy_Zombie");
            prefab.AddComponent<Animator>();
            prefab.AddComponent<CompHumanDetect>();
            prefab.AddComponent<ZombieEnemyController>();
            SetField(prefab.AddComponent<BehaviorTree>(), "externalBehavior", tree);
            var body = new GameObject("Zombie");
            body.AddComponent<UnityEngine.AI.NavMeshAgent>();
            var enemy = body.AddComponent<Enemy>();
            enemy.enemyData = new EnemyData();
            enemy.MaxHp = 10;
            enemy.Hp = 10;
            body.AddComponent<CompLocomotion>();
            var skin = new GameObject("Skin");
            skin.AddComponent<Animator>();
            skin.transform.SetParent(body.transform);
            var zombie = Object.Instantiate(prefab, body.transform).GetComponent<ZombieEnemyController>();
            zombie.ModelTransform = skin.transform;
            zombie.Initialize();
            return zombie;
        }

        // The tree's task makes the zombie aggressive.
        [Fact]
        public void ZombieFromPrefab_RunsTheTreeGivenInItsSerializedField()
        {
            var tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            tree.BehaviorSource.RootTask = new BHA_SendMessage { _message = new SharedString { Value = "SetSearchDetectForAggressive" } };
            var zombie = BuildZombie(tree);
            Assert.NotSame(zombie.detectFieldsForAggressive, zombie.GetSearchDetector._detectFields);

            StandIn.Engine.Run(3);

            Assert.Same(zombie.detectFieldsForAggressive, zombie.GetSearchDetector._detectFields);
        }

        // The player's attack module plays a swing's timeline through Animancer; its hit-box clip
        // opens the knife's hit box, and the knife, in reach of a zombie, reports the zombie hit.
        [Fact]
        public void PlayerMeleeSwing_OpensTheHitBoxAndHitsTheZombieInReach()
        {
            var zombie = BuildZombie(ScriptableObject.CreateInstance<ExternalBehaviorTree>());
            zombie.transform.parent.position = new Vector3(10f, 0f, 0f);
            var user = new GameObject("Anling");
            user.SetActive(false);
            var player = new GameObject("AttackModule");
            var animancer = player.AddComponent<AnimancerComponent>();
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.CreateTrack<PlayableTrack>("HitBox").CreateClip<HitBoxActiveAsset>().duration = 0.3;
            var swing = new GameObject("Swing");
            swing.transform.SetParent(player.transform);
            swing.AddComponent<AttackReference>();
            swing.AddComponent<PlayableDirector>().playableAsset = timeline;
            var module = player.AddComponent<AttackModule>();
            SetField(module, "user", user.AddComponent<AnlingMainCharacterController>());
            SetField(module, "animancer", animancer);
            var knife = new GameObject("Knife");
            knife.transform.position = new Vector3(10f, 0f, 0f);
            knife.AddComponent<BoxCollider>().isTrigger = true;
            var weapon = knife.AddComponent<MeleeWeaponBehaviour>();
            weapon.SetWeaponData(new WeaponData { AnimaType = WeaponAnimaType.OneHandCommon });
            IAttackTarget hit = null;
            weapon.OnHitTargetEvent += (target, point) => hit = target;
            StandIn.Engine.Step();

            module.OnAttackInput(weapon, "Swing", null, false, false, 1f);
            StandIn.Engine.Run(5);

            Assert.Same(zombie, hit);
        }
    }
}
