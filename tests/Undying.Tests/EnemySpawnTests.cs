using BehaviorDesigner.Runtime;
using Undying.Buff;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Xunit;

namespace Undying.Tests
{
    public class EnemySpawnTests : PlayerLevelTest
    {
        protected override void TearDown()
        {
            base.TearDown();
            SingletonData.GameSetting = null;
            SingletonData.ZombieCombatDatabase = null;
            SingletonData.DungeonResourceConfigDatabase = null;
        }

        // An enemy mark in the level spawns its template's enemy as it wakes; the template names
        // no controller, so the enemy is put together with the default zombie controller.
        [Fact]
        public void EnemyMark_TemplateWithoutController_SpawnsWithTheDefaultController()
        {
            Behavior.CreateBehaviorManager();
            SingletonData.PlayerConfig = ScriptableObject.CreateInstance<PlayerConfig>();
            SingletonData.GameSetting = ScriptableObject.CreateInstance<GameSetting>();
            SingletonData.ZombieCombatDatabase = ScriptableObject.CreateInstance<ZombieCombatDatabase>();
            Load<CharacterBuffSystem>(b => SetField(b, "buffHandles", new BuffHandlerBase[0]));
            RegisterEnemyParts();

            var body = new GameObject("zombie_prefab");
            body.AddComponent<UnityEngine.AI.NavMeshAgent>();
            body.AddComponent<Enemy>();
            body.AddComponent<CompLocomotion>();
            StandIn.Catalog.Register("Assets/_GameAssets/character/enemy/zombie_prefab.prefab", body);
            var skin = new GameObject("Zombie_A");
            skin.AddComponent<Animator>();
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/Character_Zombie/Prefabs/Zombie_A.prefab", skin);
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/Character_Zombie_Art/material/Zombie_A.mat", new Material((Shader)null));
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/Character_Zombie/Animator_Enemy_Zombie_Default.controller", new RuntimeAnimatorController());
            var controller = new GameObject("Controller_Enemy_Zombie_Default");
            controller.AddComponent<Animator>();
            controller.AddComponent<CompHumanDetect>();
            controller.AddComponent<ZombieEnemyController>();
            SetField(controller.AddComponent<BehaviorTree>(), "externalBehavior", ScriptableObject.CreateInstance<ExternalBehaviorTree>());
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/Character_Zombie/controller/enemy_controller/Controller_Enemy_Zombie_Default.prefab", controller);
            var hpBar = new GameObject("HpBar");
            hpBar.AddComponent<ProgressBarUI>();
            StandIn.Catalog.Register("HpBar.prefab", hpBar);
            Spawn<PrefabFactoryConfig>("PrefabFactoryConfig", c => c.hpBarPrefab = new AssetReferenceGameObject("HpBar.prefab"));
            Spawn<EnemyGenerator>("EnemyGenerator");

            var template = ScriptableObject.CreateInstance<EnemyTemplate>();
            SetField(template, "enemyType", EnemyType.Zombie);
            SetField(template, "enemyData", new EnemyData());
            SetField(template, "modelId", "Zombie_A");
            SetField(template, "modelMatGroup", new[] { "Zombie_A" });
            var mark = Spawn<EnemyMark>("Mark", m => { m._template = template; m._save = false; });

            Assert.NotNull(mark.GetComponentInChildren<ZombieEnemyController>());
        }
    

        // A dungeon level whose resource config has no weapon drop row for it, with a human among
        // its content: its resource generator finishes its spawn once the level fades in.
        [Fact]
        public void ADungeonWithNoWeaponDropRowStillFinishesSpawningItsResources()
        {
            SceneManager.LoadScene("Level_Dungeon_1");
            Load<LevelSystem>();
            new GameObject("Level").AddComponent<LevelBase>();
            SingletonData.DungeonResourceConfigDatabase = ScriptableObject.CreateInstance<DungeonResourceConfigDatabase>();
            Fill(SingletonData.DungeonResourceConfigDatabase, null);
            var content = new GameObject("Content").transform;
            var human = new GameObject("Human");
            human.SetActive(false);
            human.AddComponent<NPCControllerNormalAINormalLevel>();
            human.transform.SetParent(content);
            var generator = new GameObject("Generator").AddComponent<DungeonResourceGeneratorBehaviour>();
            generator.transform.SetParent(content);
            var resources = generator.Get_NewActor();
            generator.TryBind(resources);

            GameStateService.ChangeGameState(GameState.LEVEL_FADE_IN);
            StandIn.Engine.Run(3);

            Assert.True(resources.spawned);
        }
    }
}
