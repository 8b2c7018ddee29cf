/*
 * Groups the game event enums in one class. Every enum starts with NA, so NA is the zero default
 * for an unset field. Values follow declaration order, so inserting a member shifts the numbers of
 * every member after it.
 */
namespace Undying
{
    /// <summary>
    /// Nested enums are referenced as GameEventEnum.AttributeType and so on.
    /// </summary>
    public class GameEventEnum
    {
        /// <summary>
        /// 属性类型
        /// </summary>
        public enum AttributeType
        {
            /// <summary>
            /// NA is 0, the value a field of this type holds before anything is assigned.
            /// </summary>
            NA,
            Hp,
            Ap,
            Hunger,
            Thirsty,
            Health,
            Mood,
            Virus,
            Pressure,
        }
        
        /// <summary>
        /// 交互成员类型
        /// </summary>
        public enum InteractMemberType
        {
            /// <summary>
            /// Anling and Cody are 3 and 4 here but 1 and 2 in MemberType. Casting an int between
            /// the two enums gives a different member, so convert by name.
            /// </summary>
            NA,
            FriendlyNpc,
            EnemyNpc,
            Anling,
            Cody
        }
        
        /// <summary>
        /// 交互数据类型
        /// </summary>
        public enum InteractType
        {
            NA,
            Chat,
            Trade,
            Mission,
            Check,
            Hold,
            Carry,
            HoldUp,
            Pacify,
            Break,
            Assist
        }
        
        /// <summary>
        /// A member enum with only the two player characters and NA.
        /// </summary>
        public enum MemberType
        {
            NA,
            Anling,
            Cody
        }
        
        /// <summary>
        /// 展示类型
        /// </summary>
        public enum ShowType
        {
            NA,
            Cry,
            Fall,
            OnFire,
            Sick,
            Fade,
            Virus,
            Madness,
            Awake
        }


        /// <summary>
        /// 敌人类型
        /// </summary>
        public enum EnemyType
        {
            /// <summary>
            /// Covers hostile sources that are not characters: Fire and Gas are 6 and 7.
            /// </summary>
            NA,
            FriendlyNpc,
            EnemyNpc,
            Zombie,
            Animal,
            NoLife,
            /// <summary>
            /// 火焰
            /// </summary>
            Fire,
            /// <summary>
            /// 毒气
            /// </summary>
            Gas,
        }
        
        /// <summary>
        /// 攻击方式类型
        /// </summary>
        public enum AttackType
        {
            NA,
            Hand,
            Melee,
            Gun,
            SlingShot,
            Fire,
            Explosion,
            Trap,
        }
        
        /// <summary>
        /// 攻击行为类型
        /// </summary>
        public enum AttackBehaveType
        {
            /// <summary>
            /// Most actions have a Be counterpart for the receiving side, such as Attack (2) and
            /// BeAttack (8).
            /// </summary>
            NA,
            Aim,
            Attack,
            Damage,
            Kill,
            Trap,
            LightUp,
            Escape,
            BeAttack,
            BeDamage,
            BeKill,
            BeTrap,
            BeLightUp,
            BeEscape,
            PlaceTrap,
            HelpCody,
        }
        
        
        /// <summary>
        /// 死亡类型
        /// </summary>
        public enum DyingType
        {
            /// <summary>
            /// The member spelled FiendlyNpc is the one to use for deaths caused by a friendly NPC.
            /// </summary>
            NA,
            Hungry,
            Thirst,
            OnFire,
            Gas,
            FiendlyNpc,
            EnemyNpc,
            Zombie,
            Trap,
            Anling,
            Cody,
            Sick,
        }

        /// <summary>
        /// 日常行为类型
        /// </summary>
        public enum DailyBehaveType
        {
            NA,
            Eat,
            Drink,
            Sleep,
            Heal,
            Medicine,
            AntiVirus
        }
        
        /// <summary>
        /// 指示信息的类型
        /// </summary>
        public enum SceneInfoType
        {
            /// <summary>
            /// Kinds of counts shown in scene info, plus NotFinish.
            /// </summary>
            NA,
            EnemyCount,
            StorageCount,
            KeyItemCount,
            TrapCount,
            NotFinish
        }
        
        public enum InterPhoneType
        {
            NA,
            Ring,
            Answer
        }

        public enum WeatherType
        {
            NA,
            Rain,
            Gas
        }

        public enum OrderType
        {
            /// <summary>
            /// Order types, numbered from Pick = 1 to Hide = 8.
            /// </summary>
            NA,
            Pick,
            Make,
            Assist,
            Fix,
            Operate,
            Fight,
            Use,
            Hide
        }
        
        public enum OrderRefuseType
        {
            /// <summary>
            /// Reasons an order can be refused, from LowMood = 1 to NeedSkill = 7.
            /// </summary>
            NA,
            LowMood,
            OtherOrder,
            NotEnoughAP,
            InBattle,
            NeedResources,
            NeedEquip,
            NeedSkill
        }
    }
}
