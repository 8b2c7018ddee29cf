/*
 * Static registry of shared config assets and databases that the rest of the game reads directly.
 * GameDataSystem.OnLoad assigns these fields, so each is null until that has run, and each keeps
 * its reference after unload until the next load replaces it.
 */
using Undying.Actor;
using UnityAtoms.BaseAtoms;
using Undying.GameCharacter;
using Undying.GameCharacter.Ability;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.GameData;
using Undying.Achievement;
using UnityEngine;


namespace Undying
{

    public static class SingletonData
    {
        public static PlayerConfig PlayerConfig;
        public static NPC_Config NpcConfig;
        public static InteractDatabase InteractDatabase;

        /// <summary>
        /// Private backing field behind the GameSetting property; reads and writes go through the
        /// property.
        /// </summary>
        private static GameSetting gameSetting;
        public static GameSetting GameSetting { get => gameSetting; set => gameSetting = value; }

        /// <summary>
        /// Filled from GameDataSystem's npcWeaponOffsetConfig field.
        /// </summary>
        public static WeaponOffsetConfigAsset HumanWeaponOffsetConfig;
        
        public static EnemyConfig EnemyConfig;

        /// <summary>
        /// Database fields set by GameDataSystem receive the reference after that database's own
        /// initialization, where one is called.
        /// </summary>
        public static Undying.WeaponDatabase WeaponDatabase;

        public static CraftPlatformDatabase CraftPlatformDatabase;

        public static Undying.Item.ItemDatabase ItemDatabase;

        public static MendableItemDatabase MendableItemDatabase;

        public static AbilityEdgeDatabase AbilityEdgeDatabase;

        public static CraftDatabase CraftDatabase;

        public static Undying.Plants.PlantDatabase PlantDatabase;

        public static Undying.Item.FoodDatabase FoodDatabase;

        public static AdditionalCraftDatabase AdditionalCraftDatabase;
        
        /// <summary>
        /// Holds the UnityAtoms constant asset rather than a float; read its value when applying
        /// damage.
        /// </summary>
        public static FloatConstant WeaponDamageMultiplierWhenRaining;

        public static ItemUpgradeDatabase ItemUpgradeDatabase;

        public static NpcFriendshipLinkDatabase NpcFriendshipLinkDatabase;

        /// <summary>
        /// Assigned without an InitDatabase call in GameDataSystem.OnLoad.
        /// </summary>
        public static NpcDailyBehaviorDatabase NpcDailyBehaviorDatabase;

        public static NpcDailyFriendshipDatabase NpcDailyFriendshipDatabase;

        public static NpcWeaponRelatedInfoDatabase NpcWeaponRelatedInfoDatabase;

        public static NpcTradeConfigDatabase NpcTradeConfigDatabase;

        public static NpcTalkConfigDatabase NpcTalkConfigDatabase;

        /// <summary>
        /// A single behavior asset, not a database; GameDataSystem assigns it as serialized.
        /// </summary>
        public static NPCData_Behavior DefaultNPCBehavior;

        public static NpcTemplateDatabase NpcTemplateDatabase;

        public static ZombieCombatDatabase ZombieCombatDatabase;
        
        /// <summary>
        /// Also assigned without an InitDatabase call in GameDataSystem.OnLoad.
        /// </summary>
        public static Undying.Item.ItemGroupDatabase ItemGroupDatabase;

        public static CharacterBuffDatabase BuffDatabase;

        public static TalkGroupDatabase TalkGroupDatabase;

        /// <summary>
        /// Like ItemGroupDatabase, published without an InitDatabase call, while DungeonDatabase
        /// below is initialized first.
        /// </summary>
        public static DungeonResourceConfigDatabase DungeonResourceConfigDatabase;

        public static DungeonDatabase DungeonDatabase;

        public static LocationDangerLevelConfig LocationDangerLevelConfig;

        public static AttributeIconConfigAsset AttributeIconConfig;

        public static SofaPlayEffectConfigAsset SofaPlayEffectConfig;
        
        /// <summary>
        /// Filled from GameDataSystem's bookDatabase field, which OnLoad does not initialize, not
        /// from its sofaGameBookDatabase field.
        /// </summary>
        public static Undying.Item.SofaGameDataBase_Book BookDatabase;
        
        public static CodyPressureItemDatabase CodyPressureItemDatabase;

        public static BlueprintDatabase BlueprintDatabase;
        
        public static MedicineAntidoteConfigAsset MedicineAntidoteConfigAsset;
        
        public static MedicineDelayConfigAsset MedicineDelayConfigAsset;

        public static HerbalTeaConfig HerbalTeaConfig;
        
        /// <summary>
        /// Initialized through its Init method before being assigned.
        /// </summary>
        public static Undying.Achievement.AchievementDatabase AchievementDatabase;
        
        public static PlotDatabase PlotDatabase;

        public static SliceConfigAsset SliceConfig;

        public static ChainsawWeaponConfigAsset ChainsawWeaponConfigAsset;
    }
}
