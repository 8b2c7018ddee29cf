using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Undying.Buff;
using Undying.GameCharacter.Buff;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class BetTreeMeleeTests : PlayerLevelTest
    {
        // The card game's stake panel: a stake the NPC can't match is refused (which subscribes the
        // confirm again); a lower one is called, and one press calls it once.
        [Fact]
        public void CardGameStake_AfterRefusal_IsCalledOncePerPress()
        {
            ItemService.GetItemIconImpl = id => null;
            var go = new GameObject("Bet");
            go.SetActive(false);
            var bet = AddBet(go);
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

        // The card game's raise, opened by the game panel, with nothing raised yet: holding the
        // decrease (left arrow, then shift to repeat) leaves the game running.
        [Fact]
        public void CardGameRaise_HoldingTheDecreaseAtZero_LeavesTheGameRunning()
        {
            var go = new GameObject("Raise");
            go.SetActive(false);
            var bet = AddBet(go);
            var panelObject = new GameObject("GamePanel");
            panelObject.SetActive(false);
            var panel = panelObject.AddComponent<GamePanel>();
            panel._raisePanel = go.transform;
            panel._gamePanel = new GameObject("Game").transform;
            foreach (var f in new[] { "_confirmBtn", "_nextBtn", "_Discard", "_Trick", "_giveUp" })
            {
                var button = new GameObject(f).AddComponent<Button>();
                button.image = button.gameObject.AddComponent<Image>();
                Fill(button.gameObject.AddComponent<ButtonController>(), button.transform);
                typeof(GamePanel).GetField(f).SetValue(panel, button);
            }
            bet._gamePanel = panel;
            InputService.PlayerInput.FaceDownFaceUp.Enable();
            panel.OnRaise();

            var keys = Keyboard.current.allControls;
            var left = System.Linq.Enumerable.First(keys, c => c.name == "leftArrow");
            StandIn.InputDriver.Press(left);
            var shift = System.Linq.Enumerable.First(keys, c => c.name == "leftShift");
            var hold = System.Threading.Tasks.Task.Run(() => StandIn.InputDriver.Press(shift));

            var running = hold.Wait(2000);
            StandIn.InputDriver.Release(shift);
            StandIn.InputDriver.Release(left);

            Assert.True(running, "the raise panel loops without end");
            Assert.Equal(0, bet.Counter);
        }

        // The card game's bet dialog on an inactive object, with its texts, buttons and slots as
        // parts of their own.
        static Dialog_FDFUBet AddBet(GameObject go)
        {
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
            return bet;
        }

        // A zombie put together as the enemy template helper does it, from a controller prefab
        // whose behaviour tree is given in its serialized field.
        ZombieEnemyController BuildZombie(ExternalBehaviorTree tree, bool restartWhenComplete = false)
        {
            Behavior.CreateBehaviorManager();
            SingletonData.PlayerConfig = ScriptableObject.CreateInstance<PlayerConfig>();
            var buffs = ScriptableObject.CreateInstance<CharacterBuffSystem>();
            SetField(buffs, "buffHandles", new BuffHandlerBase[0]);
            buffs.Load();
            RegisterEnemyParts();

            var prefab = new GameObject("Controller_Enemy_Zombie");
            prefab.AddComponent<Animator>();
            prefab.AddComponent<CompHumanDetect>();
            prefab.AddComponent<ZombieEnemyController>();
            var behavior = prefab.AddComponent<BehaviorTree>();
            SetField(behavior, "externalBehavior", tree);
            SetField(behavior, "restartWhenComplete", restartWhenComplete);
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

        // A task guarded by the zombie's fourth cool timer runs, as that timer starts out ready.
        [Fact]
        public void ZombieTaskGuardedByItsFourthCoolTimer_Runs()
        {
            var tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            var root = new BehaviorDesigner.Runtime.Tasks.Sequence();
            root.Children.Add(new BHC_CheckCoolTimer { _index = 3 });
            root.Children.Add(new BHA_SendMessage { _message = new SharedString { Value = "SetSearchDetectForAggressive" } });
            tree.BehaviorSource.RootTask = root;
            var zombie = BuildZombie(tree);

            StandIn.Engine.Run(3);

            Assert.Same(zombie.detectFieldsForAggressive, zombie.GetSearchDetector._detectFields);
        }

        // A zombie whose path has a single waypoint takes that point again on every tick of its
        // restarting tree, without an error.
        [Fact]
        public void ZombieOnAOneWaypointPath_TakesThatPointOnEveryTick()
        {
            var tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            tree.BehaviorSource.RootTask = new BHC_FindPathTarget { _outTargetPos = new SharedVector3 { Name = "PathTarget", IsShared = true } };
            var zombie = BuildZombie(tree, true);
            var path = new GameObject("Path").AddComponent<SF.SPath>();
            var point = new GameObject("Point");
            point.transform.position = new Vector3(3f, 0f, 0f);
            path._points.Add(point.transform);
            zombie.SetPath(path);
            var errors = ExceptionsLoggedDuring(() => StandIn.Engine.Run(5), "BHC_FindPathTarget");

            Assert.Empty(errors);
            Assert.Equal(new Vector3(3f, 0f, 0f), (Vector3)zombie.GetComponent<BehaviorTree>().GetVariable("PathTarget").GetValue());
        }

        // A zombie that sees no one drops its target once its memory time is over; the target it
        // takes next is kept for a full memory time again.
        [Fact]
        public void ZombieThatLostItsTarget_KeepsTheNextOneForItsMemoryTime()
        {
            SpawnPlayers(null);
            var tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            var root = new BehaviorDesigner.Runtime.Tasks.Sequence();
            root.Children.Add(new BHCP_FindMainPlayer { _outTargetTrans = new SharedTransform { Name = "Target", IsShared = true } });
            root.Children.Add(new BHC_TargetLost { _targetTrans = new SharedTransform { Name = "Target", IsShared = true }, _lostingTime = 1f });
            tree.BehaviorSource.RootTask = root;
            var zombie = BuildZombie(tree, true);
            zombie.GetComponentInParent<Enemy>().transform.position = new Vector3(100f, 0f, 100f);
            var behavior = zombie.GetComponent<BehaviorTree>();

            var lost = false;
            for (var i = 0; i < 90; i++)
            {
                StandIn.Engine.Step();
                lost |= behavior.GetVariable("Target").GetValue() == null;
            }

            Assert.True(lost);
            Assert.Same(CharacterService.GetMainPlayer().GetTransform(), behavior.GetVariable("Target").GetValue());
        }

        // Anling, spawned as the game spawns her, equips a knife from the bag; the attack button
        // goes through AttackModule.OnAttackInput, the swing's timeline opens the knife's hit box
        // and the zombie in reach loses the knife's attack in hp.
        [Fact]
        public void PlayersKnifeSwing_TakesTheHpOfTheZombieInReach()
        {
            var weapons = ScriptableObject.CreateInstance<WeaponDatabase>();
            SetField(weapons, "datas", new List<WeaponData> { new WeaponData { WeaponId = "Knife", AnimaType = WeaponAnimaType.OneHandCommon, BaseAtk = 3f } });
            SingletonData.WeaponDatabase = weapons;
            Fill(SingletonData.EnemyConfig = ScriptableObject.CreateInstance<EnemyConfig>(), null);
            var prefab = new GameObject("Knife");
            prefab.AddComponent<BoxCollider>().isTrigger = true;
            prefab.AddComponent<MeleeWeaponBehaviour>();
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/Item/ItemPrefabs/Prefab_Item_Weapon_Knife.prefab", prefab);
            LoadSymptoms();
            // The input system raises the attack button's event that Anling listens to.
            var attackButton = ScriptableObject.CreateInstance<UnityAtomsCustom.VoidEvent>();
            SetField(Load<PlayerInputSystem>(), "shootButtonEventOld", attackButton);
            var (anling, _) = SpawnPlayers(a => { SetField(a, "weaponDatabase", weapons); SetField(a, "shootButtonEvent", attackButton); },
                new ItemData { _Itemid = "Item_Weapon_Knife", _Stackable = 1, _Endurance = 100, ExtTypes = new[] { ExtType.canequip_weapon } });
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.CreateTrack<PlayableTrack>("HitBox").CreateClip<HitBoxActiveAsset>().duration = 0.3;
            var swing = new GameObject("OneHandedWeaponAttack1");
            swing.transform.SetParent(anling.GetComponentInChildren<AttackModule>().transform);
            swing.AddComponent<AttackReference>();
            swing.AddComponent<PlayableDirector>().playableAsset = timeline;
            var enemy = BuildZombie(ScriptableObject.CreateInstance<ExternalBehaviorTree>()).GetComponentInParent<Enemy>();
            enemy.transform.position = new Vector3(0f, 0f, 0.5f);
            StandIn.Engine.Step();
            var bag = GameWorldBase.Instance.commonInventory = CommonInventory.InventoryFactory.CreateInventory(4, 0);
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Item_Weapon_Knife", 1, 100), out var knife);
            new GameObject().AddComponent<EquipInteract>().OnInteract(knife[0]);
            StandIn.Engine.Run(10);

            StandIn.InputDriver.Press(Mouse.current.leftButton);
            StandIn.InputDriver.Release(Mouse.current.leftButton);
            StandIn.Engine.Run(30);

            Assert.Equal(7f, enemy.Hp);
        }

        // An insect as its prefab holds it: a behaviour tree that finds a player in reach and
        // jumps at it, and the jump attack on a child with its timeline.
        static InsectBehaviour BuildInsect(Vector3 position)
        {
            var target = new SharedGameObject { Name = "Target", IsShared = true };
            var tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            var root = new BehaviorDesigner.Runtime.Tasks.Sequence();
            root.Children.Add(new FindAttackTargetAction { target = target });
            root.Children.Add(new InsectAttackAction { attackId = "Jump", target = target });
            tree.BehaviorSource.RootTask = root;
            var insectObject = new GameObject("Insect");
            insectObject.SetActive(false);
            insectObject.transform.position = position;
            insectObject.AddComponent<Animator>();
            insectObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
            SetField(insectObject.AddComponent<BehaviorTree>(), "externalBehavior", tree);
            var insect = insectObject.AddComponent<InsectBehaviour>();
            var jumpObject = new GameObject("JumpAttack");
            jumpObject.transform.SetParent(insectObject.transform);
            var jump = jumpObject.AddComponent<InsectJumpAttack>();
            SetField(jump, "id", "Jump");
            SetField(jump, "heightCurve", new AnimationCurve());
            SetField(jump, "playableDirector", jumpObject.AddComponent<PlayableDirector>());
            SetField(insect, "attacks", new InsectAttackBase[] { jump });
            Fill(insect, insectObject.transform);
            insectObject.SetActive(true);
            return insect;
        }

        // A killed insect lies for ten seconds, then sinks half a metre over two seconds before it
        // is removed.
        [Fact]
        public void KilledInsect_SinksForTwoSecondsBeforeItIsRemoved()
        {
            Behavior.CreateBehaviorManager();
            var insect = BuildInsect(new Vector3(0f, 1f, 0f));
            StandIn.Engine.Run(5, 0.02f);

            insect.OnDamage(new AttackDamage(null, insect.transform.position, 1000f));
            StandIn.Engine.Run(550, 0.02f);
            Assert.True(insect != null, "the insect is removed before it has sunk");
            Assert.InRange(insect.transform.position.y, 0.5f, 0.9f);

            StandIn.Engine.Run(60, 0.02f);
            Assert.True(insect == null);
        }

        // Two insects already cling to Anling and two more jump at her together: the one that
        // lands last finds three on her, gives up its attack and walks on the navmesh again.
        [Fact]
        public void InsectsJumpingAtAnlingTogether_TheOneFindingThreeOnHer_WalksAgain()
        {
            SpawnPlayers(a =>
            {
                a.gameObject.layer = LayerMask.NameToLayer("Character");
                a.gameObject.AddComponent<CapsuleCollider>();
                var points = new Transform[3];
                for (var i = 0; i < points.Length; i++)
                {
                    points[i] = new GameObject("InsectMountPoint" + i).transform;
                    points[i].SetParent(a.transform);
                }
                SetField(a, "insectMountPoints", points);
            });
            Behavior.CreateBehaviorManager();
            Load<Sound.SoundSystem>();
            // The catch proxy and the QTE that a catch loads, kept under an inactive holder.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var proxy = new GameObject("InsectCatchProxy");
            proxy.transform.SetParent(prefabs.transform);
            proxy.AddComponent<InsectCatchProxy>();
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/Character_Zombie/Insect/InsectCatchProxy.prefab", proxy);
            var qte = new GameObject("QTE");
            qte.transform.SetParent(prefabs.transform);
            Fill(qte.AddComponent<QTEBehaviour>(), qte.transform);
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/DefaultLocalGroup/QTE.prefab", qte);
            var insects = new InsectBehaviour[4];
            for (var i = 0; i < insects.Length; i++) insects[i] = BuildInsect(new Vector3(i - 1.5f, 0f, 2f));
            StandIn.Engine.Run(5);

            // Each jump starts on its timeline's attack signal.
            insects[0].GetComponentInChildren<InsectJumpAttack>().OnSignalAttack();
            insects[1].GetComponentInChildren<InsectJumpAttack>().OnSignalAttack();
            StandIn.Engine.Run(40);
            insects[2].GetComponentInChildren<InsectJumpAttack>().OnSignalAttack();
            insects[3].GetComponentInChildren<InsectJumpAttack>().OnSignalAttack();
            StandIn.Engine.Run(40);

            Assert.Equal(3, System.Linq.Enumerable.Count(insects, i => i.CurrentState == "Mount"));
            var left = System.Linq.Enumerable.Single(insects, i => i.CurrentState != "Mount");
            Assert.True(left.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);
        }

        // A knife (a trigger box given the melee behaviour, as the weapon factory makes it) whose
        // hit box the swing's animation event opens, swung so fast that between two frames it
        // passes the zombie without its box ever touching the zombie's: the ray from where it was
        // to where it is now finds the hurt box.
        [Fact]
        public void KnifeSwungPastTheZombieBetweenTwoFrames_HitsIt()
        {
            var zombie = BuildZombie(ScriptableObject.CreateInstance<ExternalBehaviorTree>());
            zombie.GetComponentInParent<Enemy>().transform.position = new Vector3(5f, 0f, 3f);
            var knife = new GameObject("Knife");
            knife.transform.position = new Vector3(5f, 0f, 0f);
            knife.AddComponent<BoxCollider>().isTrigger = true;
            var weapon = knife.AddComponent<MeleeWeaponBehaviour>();
            var hits = new List<IAttackTarget>();
            weapon.OnHitTargetEvent += (target, point) => hits.Add(target);
            StandIn.Engine.Step();

            weapon.AttackStartAndEnableHitBox();
            knife.transform.position = new Vector3(5f, 0f, 6f);
            StandIn.Engine.Run(2);

            Assert.Equal(new IAttackTarget[] { zombie }, hits);
        }

        // A bear trap made up without a trapped icon (its count down goes without one), bound to a
        // new actor as the placement container binds it, snaps shut on the zombie (his data as the
        // engine loads it, his body with a collider) that walks into it, and its animator shows
        // it closed while it holds him.
        [Fact]
        public void BearTrapWithoutAnIcon_ShowsClosedWhileItHoldsAZombie()
        {
            StartClock();
            LoadItems(new ItemData { _Itemid = "Item_Weapon_Trap_BearTrap_T01", _Stackable = 1, _Endurance = 10 });
            var zombie = BuildZombie(ScriptableObject.CreateInstance<ExternalBehaviorTree>());
            zombie.gameObject.AddComponent<CapsuleCollider>();
            zombie.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            var body = zombie.GetComponentInParent<Enemy>().transform;
            Fill(body.GetComponent<Enemy>().enemyData, null);
            body.position = new Vector3(5f, 0f, 5f);
            var trapObject = new GameObject("BearTrap");
            trapObject.transform.position = new Vector3(5f, 0f, 0f);
            trapObject.AddComponent<BoxCollider>().isTrigger = true;
            var animator = trapObject.AddComponent<Animator>();
            var trap = trapObject.AddComponent<TrapBehaviour>();
            SetField(trap, "animator", animator);
            SetField(trap, "targetLayerMask", (LayerMask)~0);
            trap.TryBind(trap.GetNewActor());
            StandIn.Engine.Step();

            body.position = new Vector3(5f, 0f, 0f);
            StandIn.Engine.Run(3);

            Assert.True(zombie.IsTrapped);
            Assert.True(animator.GetBool("Closed"));
        }

        // An NPC's tree starts its rescue task while Anling needs none (as when she has just got up
        // again): the task fails and the tree ends, without an error.
        [Fact]
        public void ARescueStartedForAnlingWhoNeedsNoneFailsWithoutAnError()
        {
            SpawnPlayers(null);
            Behavior.CreateBehaviorManager();
            var tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            tree.BehaviorSource.RootTask = new Rescue();
            var npc = new GameObject("Npc");
            npc.SetActive(false);
            var behavior = npc.AddComponent<BehaviorTree>();
            SetField(behavior, "externalBehavior", tree);
            npc.SetActive(true);
            var errors = ExceptionsLoggedDuring(() => StandIn.Engine.Run(3), "Undying.Rescue.");

            Assert.Empty(errors);
            Assert.Equal(BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure, behavior.ExecutionStatus);
        }
    }
}
