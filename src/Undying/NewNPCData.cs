/*
 * Data asset for one NPC: an id plus separate sections for base, life, display, motion, fight and
 * social data, with GetId returning Id.
 */
using UnityEngine;
using Undying.NPC;

namespace Undying
{
    [CreateAssetMenu(menuName = "Data/NewNPCData")]
    public class NewNPCData : IGameData
    {
        public string Id;
        public NPCBaseData BaseData;
        public NPCLifeData LifeData;
        public NPCDisplayData DisplayData;
        public NPCMotionData MotionData;
        public NPCFightData FightData;
        public NPCSocialData SocialData;

        public override string GetId()
        {
            return Id;
        }
    }
}
