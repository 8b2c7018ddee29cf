/*
 * Serializable NPC configuration pieces edited in the Unity Inspector. Pieces derived from
 * NPCDataSelectable report their Enabled flag from IsEnabled, while base and mini-game data always
 * report enabled. NPCEntity builds an attribute only for a piece that reports enabled, and
 * NPCAttributeFactory turns base, life and social data into attribute objects.
 */
using System;
using UnityEngine;

namespace Undying.NPC
{
    /// <summary>
    /// Empty marker type used as the payload type of NPCEvent.
    /// </summary>
    public interface INPCBehaviorData
    {
        
    }
    
    /// <summary>
    /// 可选择配置片段
    /// </summary>
    public class NPCDataSelectable : INPCData
    {
        /// <summary>
        /// Defaults to true, so a new piece stays active until it is unchecked.
        /// </summary>
        public bool Enabled = true;

        public bool IsEnabled()
        {
            return this.Enabled;
        }
    }

    [Serializable]
    public class NPCBaseData : INPCData
    {
        /// <summary>
        /// 出生地图id
        /// </summary>
        [Tooltip("出生地图id")]
        public string CreateLevelId;
        /// <summary>
        /// 第几天生成到世界中
        /// </summary>
        [Tooltip("第几天生成到世界中")]
        public int CreateDay = 1;
        /// <summary>
        /// 是否可被杀伤
        /// </summary>
        [Tooltip("是否可被杀伤")]
        public bool CanBeAttacked = true;
        /// <summary>
        /// 是否可成为伙伴
        /// </summary>
        [Tooltip("是否可成为伙伴")]
        public bool CanBePartner = true;

        /// <summary>
        /// Base data cannot be switched off, so NPCEntity.AddAttribute never skips it.
        /// </summary>
        public bool IsEnabled()
        {
            return true;
        }
    }

    [Serializable]
    public class NPCDisplayData : NPCDataSelectable
    {
        public string _prefabId;
        public string _modelId;
        public string _controllerId;
        /// <summary>
        /// Zero by default, so the model sits at the prefab origin unless an offset is set.
        /// </summary>
        public Vector3 _modelOffset = Vector3.zero;

        //动画控制器
        public string _animControllerId = "Animator_NPC_Common";
    }

    [Serializable]
    public class NPCFightData : NPCDataSelectable
    {
        [Header("战斗数据，先使用老的配置")] 
        public EnemyData EnemyData;

        [Header("招式数据，先使用老的配置")] 
        public EnemyWeaponData WeaponData;
    }

    [Serializable]
    public class NPCLifeData : NPCDataSelectable
    {
        [Tooltip("初始病毒值")]
        public int Virus;
        /// <summary>
        /// Hp seeds both current and max HP in NPCLifeAttribute.Init; the other life values here
        /// are not read there.
        /// </summary>
        [Tooltip("初始生命")]
        public int Hp = 100;

        [Tooltip("初始攻击")]
        public int Attack = 100;

        [Tooltip("初始健康值")]
        public int Health = 100;

        [Tooltip("健康值上限")]
        public int HealthMax = 100;

        [Tooltip("初始饱食值")]
        public int Hunger = 100;

        [Tooltip("饱食值上限")]
        public int HungerMax = 100;

        [Tooltip("初始水分值")]
        public int Thirsty = 100;

        [Tooltip("水分值上限")]
        public int ThirstyMax = 100;
        
        [Tooltip("病毒值上限")]
        public int VirusMax = 100;

    }

    [Serializable]
    public class NPCMiniGameData : INPCData
    {
        public bool IsEnabled()
        {
            return true;
        }
    }

    [Serializable]
    public class NPCMotionData : NPCDataSelectable
    {
        [Tooltip("最大移动速度(units/sec)")]
        public float Speed = 1.2f;
        [Tooltip("最大转向角速度(deg/s)")]
        public float AngularSpeed = 120f;
        [Tooltip("最大移动加速度(units/sec^2)")]
        public float Acceleration = 10f;
    }

    [Serializable]
    public class NPCSocialData : NPCDataSelectable
    {
        /// <summary>
        /// Not read by NPCSocialAttribute.Init.
        /// </summary>
        public float Heartness = 0;
    }
}
