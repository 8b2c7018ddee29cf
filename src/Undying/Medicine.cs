/*
 * Serializable data types for medicine: a per-item effect config naming the medicine item, its
 * healing effect and target types and a prolonged duration in hours, plus an attribute state
 * recording a current value, its attribute type and up/down flags.
 */
using System;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using Sirenix.Serialization;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.GameData;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class MedicineEffectConfig
    {
        /// <summary>
        /// Builds the list of every ItemIds enum name anew on each access.
        /// </summary>
        private string[] ItemIds => Enum.GetNames(typeof(ItemIds));

        public string medicineItemId;

        public HealingEffectType healingType;
        public HealingTargetType targetType;

        /// <summary>
        /// the Duration Time In Hour 
        /// </summary>
        public uint prolongedDurationTimeInHour;
    }

    [Serializable]
    public class AttributeState
    {
        public float currentValue;
        public string attributeType;
        public bool up;
        public bool down;

        public bool IsLowProperty(IPlayer user)
        {
            float attributeData = user.GetAttributeValue(attributeType);

            return false;
        }
    }
}
