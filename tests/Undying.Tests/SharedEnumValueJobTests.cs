/*
 * Tests jobs across inventory, equipment, NPC looting, symptoms, Cody's skills, cooking, the AI
 * wheel and medicine, each on a world and systems assembled by hand. SpawnAnling and
 * SpawnPartnerCody build inactive player controllers, each with a one-state machine, and register
 * them through CharacterService. LoadDifficulty and LoadCodySkills load systems with neutral or
 * empty settings that the jobs read. Two tests replace a static ItemService or UIService hook with
 * a lambda, and TearDown clears the static level and world.
 */
using System.Collections.Generic;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Systems;
using Undying.World;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Undying.Tests
{
    // Jobs that read one meaning under several enum names: equipping, dropping, an NPC's looting,
    // medicine, the partner's commands, cooking, symptom levels and Cody's book exp.
    public class SharedEnumValueJobTests : EngineTest
    {
        /// <summary>
        /// LevelBase.Instance is set by LoadCodySkills and the world by most tests, so both are
        /// reset here.
        /// </summary>
        protected override void TearDown()
        {
            LevelBase.Instance = null;
            GameWorldBase.Instance = null;
        }

        // Anling's controller as the spawn system registers and binds it, the world holding the
        // team's bag with the given items.
        AnlingMainCharacterController SpawnAnling(WeaponDatabase weapons, params ItemData[] items)
        {
            // The items are loaded before the world is replaced, and the fresh Anling and Cody
            // actors are in place before the bag is attached.
            LoadItems(items);
            GameWorldBase.Instance = new StoryModeGameWorld { anling = new Anling(), cody = new Cody() };
            GameWorldBase.Instance.commonInventory = CommonInventory.InventoryFactory.CreateInventory(4, 0);
            ScriptableObject.CreateInstance<PlayerSpawnSystem>().Load();
            var body = new GameObject("Anling");
            // The body is never activated in this helper, so none of the controller's Unity
            // callbacks run. Every field it needs is set directly instead.
            body.SetActive(false);
            var anling = body.AddComponent<AnlingMainCharacterController>();
            SetField(anling, "_character", GameWorldBase.Instance.anling);
            SetField(anling, "weaponDatabase", weapons);
            // The state machine gets its only state, Normal, added before Init is called.
            var states = new CharacterStateMachine();
            states.AddState("Normal");
            states.Init();
            SetField(anling, "_stateMachine", states);
            var offsets = ScriptableObject.CreateInstance<WeaponOffsetConfigAsset>();
            // The offset config has an empty item array, so there is an array to read with no
            // entries in it.
            SetField(offsets, "config", new WeaponOffsetConfigAsset.WeaponOffsetConfig { configItems = new WeaponOffsetConfigAsset.WeaponOffsetConfig.ConfigItem[0] });
            SetField(anling, "weaponOffsetConfig", offsets);
            // The controller is registered so services can find Anling, for example to resolve who
            // holds an equipped item.
            CharacterService.AddPlayer(anling);
            return anling;
        }

        [Fact]
        public void AKnifeIsEquippedIntoAnlingsHandAndAnUnequippedStackIsDropped()
        {
            var weapons = ScriptableObject.CreateInstance<WeaponDatabase>();
            // The weapon is keyed Knife, while the item id is Item_Weapon_Knife. The same database
            // is also set as the global one.
            SetField(weapons, "datas", new List<WeaponData> { new WeaponData { WeaponId = "Knife" } });
            SingletonData.WeaponDatabase = weapons;
            // The catalogue is given an object at the knife prefab's path, so a load of that path
            // finds something.
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/Item/ItemPrefabs/Prefab_Item_Weapon_Knife.prefab", new GameObject());
            var anling = SpawnAnling(weapons, new ItemData { _Itemid = "Item_Weapon_Knife", _Stackable = 1, _Endurance = 100, ExtTypes = new[] { ExtType.canequip_weapon } },
                new ItemData { _Itemid = "Wood", _Stackable = 10 });
            var bag = InventoryService.CommonInventory;
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Item_Weapon_Knife", 1, 100), out var knife);
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Wood", 4), out var wood);
            var equip = new GameObject().AddComponent<EquipInteract>();

            // Both calls return a tuple whose first element reports success.
            Assert.True(equip.CheckInteract(knife[0]).Item1);
            Assert.True(equip.OnInteract(knife[0]).Item1);
            Assert.NotNull(anling.RightHandEquipment);
            // The knife is now reported as equipped by Anling.
            Assert.Equal(MemberType.Anling, InventoryService.GetCharacterEquippedWithThisItem(knife[0]));

            // The level's drop container takes what is dropped.
            var dropped = new List<ItemInfo>();
            // The drop hook is replaced so dropped items are recorded in a list instead of being
            // placed in the scene. It returns null.
            ItemService.DropItemImpl = (item, position, animate) => { dropped.Add(item); return null; };
            var drop = new GameObject().AddComponent<DropItemInteract>();
            // The equipped knife can't be dropped, but the unequipped Wood stack can.
            Assert.False(drop.CheckInteract(knife[0]).Item1);
            Assert.True(drop.CheckInteract(wood[0]).Item1);
            drop.OnInteract(wood[0]);
            Assert.Equal(0, bag.GetCanProvideCount("Wood"));
            // The whole stack of 4 leaves the bag in one drop.
            Assert.Equal(("Wood", 4), (dropped[0].itemId, dropped[0].count));
        }

        // An NPC's "LootPlayerItem" task, run by its behaviour tree, takes the player's stacks of
        // the kind it looks for (crops are resources) and leaves the others.
        [Fact]
        public void AnNpcsLootTaskTakesThePlayersItemsOfItsKind()
        {
            var anling = SpawnAnling(ScriptableObject.CreateInstance<WeaponDatabase>(),
                new ItemData { _Itemid = "Potato", _Stackable = 10, BASETYPE = BaseType.ItemCrop }, new ItemData { _Itemid = "Bread", _Stackable = 10, BASETYPE = BaseType.Food });
            InventoryService.CommonInventory.TryReceiveItemDirectly(ItemService.CreateItemInfo("Potato", 3), out _);
            InventoryService.CommonInventory.TryReceiveItemDirectly(ItemService.CreateItemInfo("Bread", 2), out _);
            // The NPC is split into an Enemy body and a child controller, linked through
            // EnemyParent. The loot task is given the body.
            var body = new GameObject("NPC_Noah").AddComponent<Enemy>();
            var noah = new GameObject("Noah").AddComponent<NPCControllerNormalAI>();
            noah.transform.SetParent(body.transform);
            noah._npcMaxHp = 100;
            noah.EnemyParent = body;
            // The NPC actor's bag is where the looted items end up, as the later assert reads.
            var actor = new NPCActor { characteristics = new NpcCharacteristics { npcId = "Noah" } };
            noah.Bind(actor);
            var loot = new LootPlayerAllItem();
            SetField(loot, "player", new BehaviorDesigner.Runtime.SharedGameObject { Value = anling.gameObject });
            SetField(loot, "npc", new BehaviorDesigner.Runtime.SharedGameObject { Value = body.gameObject });
            // The filter picks resources. Potato, a crop, is taken and Bread, a food, is left.
            SetField(loot, "typeFilter", BaseTypeWrapper.res);
            // The loot task is the tree's root, so running the tree runs it directly.
            body.gameObject.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>().GetBehaviorSource().RootTask = loot;

            // Three engine frames are enough for the tree to run the task before the asserts.
            StandIn.Engine.Run(3);

            Assert.Equal(3, actor.Bag.GetCanProvideCount("Potato"));
            Assert.Equal((0, 2), (InventoryService.CommonInventory.GetCanProvideCount("Potato"), InventoryService.CommonInventory.GetCanProvideCount("Bread")));
        }

        // The difficulty system with every preset and scale at 1.
        internal static void LoadDifficulty()
        {
            var difficulty = ScriptableObject.CreateInstance<DifficultySystem>();
            // Each preset field is set by name, each with craftTimeScale 1.
            foreach (var preset in new[] { "easy", "normal", "hard", "extremelyDifficult", "custom" })
                SetField(difficulty, preset, new DifficultyConfig { craftTimeScale = 1f });
            // Each scale collection holds a single value of 1, so any scaled amount comes out
            // unchanged.
            foreach (var scale in new[] { "enduranceScale", "stackCountScale", "symptomDurationScale", "dayTimeScale" })
                SetField(difficulty, scale, new FloatValueConfigCollection { array = new[] { new FloatValueConfig { value = 1f } } });
            difficulty.Load();
        }

        // Cody's skill system as the game loads it: its handler centre comes from the catalogue.
        internal static void LoadCodySkills()
        {
            // The level instance set here is cleared in TearDown.
            LevelBase.Instance = new GameObject().AddComponent<LevelBase>();
            var prefab = new GameObject("Skills");
            prefab.SetActive(false);
            var center = prefab.AddComponent<SkillHandlerCenter>();
            // All three skill roots point at the inactive prefab itself.
            foreach (var root in new[] { "craftSkillRoot", "survivalSkillRoot", "combatSkillRoot" }) SetField(center, root, prefab);
            // The prefab is registered under the key Skills, the same key the system's
            // AssetReferenceGameObject uses, so loading the reference finds it.
            StandIn.Catalog.Register("Skills", prefab);
            var skills = ScriptableObject.CreateInstance<CodySkillSystem>();
            SetField(skills, "skillHandlerCenterPrefab", new AssetReferenceGameObject("Skills"));
            // The craft speed reference is left at its default.
            SetField(skills, "craftSpeedPercentPerSkillLevel", new UnityAtoms.BaseAtoms.FloatReference());
            SetField(skills, "codyService", ScriptableObject.CreateInstance<CodyService>());
            skills.Load();
        }

        /// <summary>
        /// Wraps a float in a FloatConstant asset, the form the level config items take.
        /// </summary>
        static UnityAtoms.BaseAtoms.FloatConstant Setting(float value)
        {
            var constant = ScriptableObject.CreateInstance<UnityAtoms.BaseAtoms.FloatConstant>();
            constant.Value = value;
            return constant;
        }

        [Fact]
        public void ANormalSymptomReadsItsMiddleLevelSetting()
        {
            var starving = new GameObject("Starving");
            starving.AddComponent<SymptomHandler>();
            SetField(starving.AddComponent<LevelConfigContainer>(), "configs", new[]
            {
                new LevelConfigContainer.LevelConfigItem { label = "HpLoss", level1 = Setting(10), level2 = Setting(20), level3 = Setting(30) }
            });
            LoadSymptoms(starving);

            // 20 is level2, the middle one, read without any symptom being added to Anling.
            Assert.Equal(20f, AnlingService.GetSymptomConfigFloat("Starving", "HpLoss"));
        }

        // The day's symptom choice asks for three options while one negative symptom is left: the
        // draw stops when the pool is dry, and the one option keeps its bonus.
        [Fact]
        public void TheSymptomChoiceOffersWhatIsLeftWhenFewerSymptomsThanOptionsRemain()
        {
            GameWorldBase.Instance = new StoryModeGameWorld { anling = new Anling(), cody = new Cody() };
            var cough = new GameObject("Cough");
            // Only Cough is marked Negative. Vigour keeps the handler's default effect type.
            SetField(cough.AddComponent<SymptomHandler>(), "effectType", SymptomEffectType.Negative);
            var vigour = new GameObject("Vigour");
            vigour.AddComponent<SymptomHandler>();
            LoadSymptoms(cough, vigour);
            LoadDifficulty();

            var options = AnlingService.GetRandomSymptomOptions(3);

            // Three options were asked for, but only Cough could be drawn. Vigour is attached to
            // it as the additional effect.
            Assert.Equal(("Cough", "Vigour"), (Assert.Single(options).symptomId, options[0].additionalEffectId));
        }

        [Fact]
        public void ASkillBookGivesItsExpToCodysAbility()
        {
            GameWorldBase.Instance = new StoryModeGameWorld { anling = new Anling(), cody = new Cody() };
            LoadCodySkills();

            // A Basic_STR book's 4 exp lands on the Combat ability, as the assert reads it.
            CodyService.ChangeCodyExp(SofaGame_BookType.Basic_STR, 4);

            Assert.Equal(4, CodyService.GetExp(BasicAbilityType.Combat));
        }

        // The partner Cody as the spawn system registers it, bound to the world's Cody, idle.
        CodyPartnerController SpawnPartnerCody()
        {
            ScriptableObject.CreateInstance<PlayerSpawnSystem>().Load();
            var body = new GameObject("Cody");
            body.SetActive(false);
            var cody = body.AddComponent<CodyPartnerController>();
            var agent = body.AddComponent<SGoap.Agent>();
            // The agent's current action is set to an IdleAction, so Cody starts idle.
            SetField(agent, "<CurrentAction>k__BackingField", body.AddComponent<IdleAction>());
            SetField(cody, "aiAgent", agent);
            // One expression creates Cody's actor, stores it in the world and gives it to the
            // controller, so both hold the same actor.
            SetField(cody, "_character", GameWorldBase.Instance.cody = cody.Get_NewActor());
            var states = new CharacterStateMachine();
            states.AddState("Normal");
            states.Init();
            SetField(cody, "_stateMachine", states);
            // The partner is registered as a player, as Anling is in SpawnAnling.
            CharacterService.AddPlayer(cody);
            return cody;
        }

        [Fact]
        public void CodysCookIsAnsweredSuccess()
        {
            LoadItems();
            GameWorldBase.Instance = new StoryModeGameWorld { anling = new Anling(), cody = new Cody() };
            LoadCodySkills();
            var cody = SpawnPartnerCody();
            // Cody is given level 1 of the independent cooking skill.
            GameWorldBase.Instance.cody.skillDatabase.SetSkillLevel(CodyService.IndependentlyCookSkillLimit, 1);
            SetField(cody, "cookAction", cody.gameObject.AddComponent<CookAction>());
            var pot = new GameObject().AddComponent<CookPlatformBehaviour>();
            var power = ScriptableObject.CreateInstance<HomePowerSource>();
            // The platform needs power, and its source is forced to provide it, so power doesn't
            // block the cook.
            SetField(power, "forceProvidePower", true);
            SetField(pot, "powerSource", power);
            SetField(pot, "cookPlatform", new CookPlatform { needPower = true });

            // A successful cook also leaves the reason empty.
            Assert.Equal(CraftResult.Success, pot.PartnerTryCook(out var reason));
            Assert.Empty(reason);
        }

        [Fact]
        public void EachAiWheelChoiceGivesCodyItsAttackAndMoveStance()
        {
            GameWorldBase.Instance = new StoryModeGameWorld { anling = new Anling(), cody = new Cody() };
            var cody = SpawnPartnerCody();
            var body = cody.gameObject;
            var hud = body.AddComponent<HUD_CodyAIWheel>();
            SetField(hud, "root", new GameObject());

            var stances = new List<(bool attack, bool move)>();
            foreach (var choice in new[] { "stayAttack", "followAttack", "stayNotAttack", "followNotAttack" })
            {
                // Each choice gets its own option component, assigned to the field of that name.
                var option = body.AddComponent<UICodyAIWheelOption>();
                SetField(hud, choice, option);
                // The option is made the highlighted one before Hide, and Hide applies the
                // highlighted choice to Cody.
                SetField(hud, "_highLightedOption", new Cysharp.Threading.Tasks.AsyncReactiveProperty<UICodyAIWheelOption>(option));
                hud.Hide();
                stances.Add((cody.AllowAttack, cody.AllowMove));
            }

            // Traced in order: stayAttack gives attack without moving, followAttack gives both,
            // stayNotAttack gives neither, and followNotAttack gives moving only.
            Assert.Equal(new[] { (true, false), (true, true), (false, false), (false, true) }, stances);
        }

        [Fact]
        public void MedicineHealsASymptomAndIsUsedUp()
        {
            var anling = SpawnAnling(ScriptableObject.CreateInstance<WeaponDatabase>(), new ItemData { _Itemid = "Pill", _Stackable = 5 });
            var cough = new GameObject("Cough");
            cough.AddComponent<SymptomHandler>();
            LoadSymptoms(cough);
            LoadDifficulty();
            var attributes = ScriptableObject.CreateInstance<CharacterAttributeSystem>();
            // Cody's attribute edges are an empty array, and the events are blank assets, so
            // loading finds every field set.
            SetField(attributes, "codyDynamicAttributeEdgeSOs", new ScriptableObject[0]);
            SetField(attributes, "eatFoodEvent", ScriptableObject.CreateInstance<UnityAtoms.BaseAtoms.StringPairEvent>());
            SetField(attributes, "codyExpChangeEvent", ScriptableObject.CreateInstance<UnityAtomsCustom.StringConstant>());
            SetField(attributes, "medicineEffectConfigs", new[]
            {
                new MedicineEffectConfig { medicineItemId = "Pill", healingType = HealingEffectType.RemoveSymptomBuffAndAdditionEffectBuff, targetType = HealingTargetType.RandomTarget }
            });
            attributes.Load();
            AnlingService.AddSymptom("Cough", SymptomLevelType.Normal);
            // Two pills are put in the bag, and the out list gives the stack the interaction uses.
            InventoryService.CommonInventory.TryReceiveItemDirectly(ItemService.CreateItemInfo("Pill", 2), out var pills);

            // The subtitle hook is replaced by a lambda that does nothing.
            UIService.ShowSubtitleImpl = text => { };
            var runtime = new GameObject();
            runtime.SetActive(false);
            // The runtime's active flag is set to false while the object is inactive, so it
            // already holds when the object is activated.
            SetField(runtime.AddComponent<GameRuntime>(), "active", false);
            runtime.SetActive(true);
            new GameObject().AddComponent<AnlingUseMedicineInteract>().OnInteract(pills[0]);

            // Anling has no symptoms left, and of the 2 pills 1 remains.
            Assert.Empty(AnlingService.GetCurrentSymptoms());
            Assert.Equal(1, InventoryService.CommonInventory.GetCanProvideCount("Pill"));
        }
    }
}
