/*
 * Serializable definition data for an NPC: identity, naming terms, appearance, combat stats,
 * config ids for trade and talk, demanded item type, starting attitude, camp and gender. It holds
 * no logic.
 */
using System;
using Bolt;
using Undying.Item;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [Serializable]
    public class NpcCharacteristics
    {
        public string npcId;
        public bool isRandomName;
        public string preNameTerm = "";
        public string baseNameTerm = "";
        public string nameTerm;
        public string skinId;
        public int maxHp;
        public string weaponId;
        public string tradeConfigId;
        public BaseType demandItemType;
        public string talkConfigId;
        public bool hostileAtFirst;
        public CampType camp;
        public bool isBadGuyAtFirst;
        public GenderType gender;
    }

}
