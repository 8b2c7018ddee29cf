using System;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Rendering;

namespace Undying
{
    /// <summary>
    /// 儿子性格数据
    /// </summary>
    [Serializable,CreateAssetMenu(menuName = "Data/SonState")]
    public class SonStateData : IGameData
    {
        /// <summary>
        /// 状态名
        /// </summary>
        public string StateName;
        /// <summary>
        /// 儿子对应的行动值上限
        /// </summary>
        public float AP上限;
        /// <summary>
        /// 儿子对应等级经验的速度
        /// </summary>
        public float Exp增加速度;
        /// <summary>
        /// 饥饿消耗倍率
        /// </summary>
        public float 饥饿消耗倍率;
        /// <summary>
        /// 水分消耗倍率
        /// </summary>
        public float 水分消耗倍率;
        /// <summary>
        /// 行动点恢复倍率
        /// </summary>
        public float 行动点回复倍率;
        /// <summary>
        /// 行走速度
        /// </summary>
        public float 行走速度倍率;
        /// <summary>
        /// 发现距离倍率
        /// </summary>
        public float 发现距离倍率;
        /// <summary>
        /// 收集时间倍率
        /// </summary>
        public float 收集时间倍率;
        /// <summary>
        /// 收集行动值消耗倍率
        /// </summary>
        public float 收集行动值消耗倍率;
        /// <summary>
        /// 采集时间倍率
        /// </summary>
        public float 采集时间倍率;
        /// <summary>
        /// 采集行动值消耗倍率
        /// </summary>
        public float 采集行动值消耗倍率;
        /// <summary>
        /// 开锁时间倍率
        /// </summary>
        public float 开锁时间倍率;
        /// <summary>
        /// 开锁行动点消耗倍率
        /// </summary>
        public float 开锁行动点消耗倍率;
        /// <summary>
        /// 制造时间倍率
        /// </summary>
        public float 制造时间倍率;
        /// <summary>
        /// 制造行动消耗倍率
        /// </summary>
        public float 制造行动消耗倍率;
        /// <summary>
        /// 耐久值变化倍率
        /// </summary>
        public float 耐久值变化倍率;
        /// <summary>
        /// 被攻击掉血倍率
        /// </summary>
        public float 被攻击掉血倍率;
        /// <summary>
        /// 攻击间隔倍率
        /// </summary>
        public float 攻击间隔倍率;
        /// <summary>
        /// 行动值消耗倍率
        /// </summary>
        public float 行动值消耗倍率;
        /// <summary>
        /// StateName doubles as the asset's id, so two assets sharing a name collide on lookup.
        /// </summary>
        public override string GetId()
        {
            return StateName;
        }
    }
}
