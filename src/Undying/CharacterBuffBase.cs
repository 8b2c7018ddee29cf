using System;
using Undying.GameCharacter.Buff;

namespace Undying
{
    /// <summary>
    /// The data of one buff on a character. Handlers (shared assets) read and change it on each
    /// tick; an auto-remove buff counts its remaining time down and ends at zero, -1 means no end.
    /// </summary>
    [Serializable]
    public abstract class CharacterBuffBase : ICharacterBuff
    {
        public SerializableGuid Guid = new SerializableGuid(System.Guid.NewGuid());

        public int remainTime = -1;

        public int AccumulatedTime;

        public string BuffSource { get; set; }

        public BuffSourceType BuffSourceType { get; set; }

        public SerializableGuid BuffSourceUniqueId { get; set; }

        /// <summary>
        /// A buff stays alive until it reaches its end.
        /// </summary>
        public bool IsBuffAlive => !IsReachEnd();

        public abstract string GetBuffId();

        /// <summary>
        /// Only auto-remove buffs run out, when their remaining time is down to zero.
        /// </summary>
        public virtual bool IsReachEnd()
        {
            return this is IAutoRemoveBuff && remainTime == 0;
        }
    }
}
