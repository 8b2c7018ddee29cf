/*
 * Serializable buff carrying one integer amount and reporting the fixed id DropHpPerHour, which
 * matches its define asset.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using UnityEngine;
    using UnityEngine.Serialization;
    using Undying;

    
    [Serializable]
    public class DropHpPerHourBuff: CharacterBuffBase
    {
        public int value;
        public override string GetBuffId()
        {
            return "DropHpPerHour";
        }
    }
    
}
