/*
 * Runtime base attribute, registered under the name "base", whose current level starts at the
 * config's spawn level.
 */
using UnityEngine;

namespace Undying.NPC
{
    public class NPCBaseAttribute : INPCAttribute
    {
        private NPCBaseData _data;

        /// <summary>
        /// 当前所属地图
        /// </summary>
        public string CurrentLevelId;

        /// <summary>
        /// 当前状态
        /// </summary>
        public NPCState CurrentState;
        
        public string GetName()
        {
            return "base";
        }
        
        public void Init(INPCData data)
        {
            // Input that is not NPCBaseData is ignored and leaves CurrentLevelId null.
            if (data is NPCBaseData baseData)
            {
                _data = baseData;
                CurrentLevelId = baseData.CreateLevelId;
            }
        }
    }
}
