/*
 * Defines two world variants and a location-information record. The story world can snapshot
 * itself into chapterSave before a story branch, using Odin's binary SerializationUtility. It can
 * also deep-copy itself through the same serializer. Its main player is derived from hasChosen and
 * choiceType. SetMainCharacter writes those two fields after stripping accessory equipment from
 * both characters. The endless world only adds a retry count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sirenix.Serialization;
using Undying.Inventory;
using UnityEngine;
using UnityEngine.Rendering;

namespace Undying.World
{
    [Serializable]
    public sealed class StoryModeGameWorld : GameWorldBase
    {
        public bool hasChosen;
        public byte[] savedWorld;
        [SerializeField] byte[] chapterSave;
        public AnlingChoiceType choiceType;

        [Obsolete] public Dictionary<string, bool> unlockedLocationDic = new Dictionary<string, bool>();
        /// <summary>
        /// 记录分歧前档位
        /// </summary>
        public void RecordChapterSave()
        {
            // chapterSave is itself a serialized field of this object. Clearing it first keeps the
            // new snapshot from embedding the previous snapshot's bytes.
            chapterSave = null;
            chapterSave = SerializationUtility.SerializeValue(this, DataFormat.Binary);
        }

        /// <summary>
        /// 分歧数据
        /// </summary>
        public bool TryGetChapterSave(out byte[] save)
        {
            // Hands back the stored array itself, so changes to it by the caller change the
            // recorded snapshot.
            save = null;
            if (chapterSave != null)
            {
                save = chapterSave;
                return true;
            }

            return false;
        }

        /// <summary>
        /// CodyZombie only when a choice was made and it was Zombie; every other combination,
        /// including an unchosen Zombie value, yields Anling.
        /// </summary>
        public override MemberType MainPlayer
        {
            get
            {
                if (hasChosen && choiceType == AnlingChoiceType.Zombie)
                {
                    return MemberType.CodyZombie;
                }
                else
                {
                    return MemberType.Anling;
                }
            }
        }
        
        /// <summary>
        /// Clears the head, appendage, neck, earrings and ring slots of both characters, skipping
        /// any that are null. It then records the choice. A memberType other than Anling or
        /// CodyZombie still clears the equipment but leaves the choice fields unchanged.
        /// </summary>
        public override void SetMainCharacter(MemberType memberType)
        {
            if (anling != null)
            {
                anling.SetEquipment(EquipmentSlotType.Head,ItemReference.Null);
                anling.SetEquipment(EquipmentSlotType.Appendage,ItemReference.Null);
                anling.SetEquipment(EquipmentSlotType.Neck,ItemReference.Null);
                anling.SetEquipment(EquipmentSlotType.Earrings,ItemReference.Null);
                anling.SetEquipment(EquipmentSlotType.Ring,ItemReference.Null);
            }

            if (cody != null)
            {
                cody.SetEquipment(EquipmentSlotType.Head,ItemReference.Null);
                cody.SetEquipment(EquipmentSlotType.Appendage,ItemReference.Null);
                cody.SetEquipment(EquipmentSlotType.Neck,ItemReference.Null);
                cody.SetEquipment(EquipmentSlotType.Earrings,ItemReference.Null);
                cody.SetEquipment(EquipmentSlotType.Ring,ItemReference.Null);
            }

            if (memberType == MemberType.Anling)
            {
                hasChosen = false;
                choiceType = AnlingChoiceType.Human;
            }
            else if(memberType == MemberType.CodyZombie)
            {
                hasChosen = true;
                choiceType = AnlingChoiceType.Zombie;
            }
        }

        /// <summary>
        /// 拷贝一份数据，防止继续游戏数据出现变动。
        /// </summary>
        public StoryModeGameWorld Clone()
        {
            // A full binary round trip produces an independent object graph, including a copy of
            // chapterSave, so later edits to the live world do not reach the clone.
            var bytes = SerializationUtility.SerializeValue(this, DataFormat.Binary);
            return SerializationUtility.DeserializeValue<StoryModeGameWorld>(bytes, DataFormat.Binary);
        }
    }

    [Serializable]
    public sealed class EndlessModeGameWorld : GameWorldBase
    {
        // 玩家重试无尽模式的次数
        public int hasRetryCount;
        /// <summary>
        /// Kept only so older saves still deserialize.
        /// </summary>
        [Obsolete] 
        public List<string> unlockedLocations = new List<string>();
    }
    
    
    [Serializable]
    public class LocationInformation
    {
        //所属据点
        public string locationId;
        //已经获取据点距离信息，给予获取据点方向信息
        public bool distanceInformationGot;
        //已经获取据点方向信息，开启狗头传送功能
        public bool directionInformationGot;
    }
}
