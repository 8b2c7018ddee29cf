/*
 * Abstract definition assets that create buffs. The generic form names its id after the buff type
 * T and builds a new T whose remainTime starts at duration, which defaults to -1.
 */
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    public abstract class CharacterBuffDefineBase : ScriptableObject
    {
        public abstract string GetBuffId();
        public abstract CharacterBuffBase GetBuff();
    }
    public abstract class CharacterBuffDefine<T> : CharacterBuffDefineBase where T : CharacterBuffBase, new()
    {
        public int duration = -1;

        public override string GetBuffId()
        {
            return typeof(T).Name;
        }

        public override CharacterBuffBase GetBuff()
        {
            T characterBuff = new T();
            characterBuff.remainTime = duration;
            return characterBuff;
        }

    }

}
