/*
 * Plain data holder for one divination table entry. The constructor sets the current and target
 * location ids, the clue type string and the Yarn key, and the availability predicate is assigned
 * separately.
 */
using System;
using Sirenix.OdinInspector;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 占卜的信息
    /// </summary>
    public class TvShowDivinationInfo
    {
        /// <summary>
        /// 线索面板的配置
        /// </summary>
        /// <param name="curLocId">当前地点</param>
        /// <param name="tarLocId">目的地</param>
        /// <param name="cluType">线索类型：Dis距离，Dir方向，All两者</param>
        /// <param name="key">Yarn键值</param>
        public TvShowDivinationInfo(string curLocId, string tarLocId, string cluType, string key)
        {
            curLocationId = curLocId;
            targetLocationId = tarLocId;
            clueType = cluType;
            yarnKey = key;
        }
        
        /// <summary>
        /// 当前所在地点
        /// </summary>
        public string curLocationId;

        public string targetLocationId;
        
        public string clueType;
        
        public string yarnKey;
        
        /// <summary>
        /// Invoked on each lookup; a null predicate makes the lookup code treat the entry as
        /// unavailable.
        /// </summary>
        public Func<bool> available;
    }
}
