using System;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 一组天数范围内对应的loading tip.
    /// </summary>
    [Serializable]
    public class LoadingTipGroup
    {
        /// <summary>
        /// x对应minDay,y对应maxDay
        /// </summary>
        public Vector2 dayRange;
        /// <summary>
        /// 语言本地表键值
        /// </summary>
        public string[] tipKeys;
    }
}
