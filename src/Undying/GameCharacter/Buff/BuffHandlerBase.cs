/*
 * Defines the handler contract as ScriptableObject assets: a per-update call plus optional add and
 * remove hooks, and a generic layer that filters buffs by type before calling a typed update.
 */
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    public abstract class BuffHandlerBase : ScriptableObject
    {
        public abstract void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase buff, uint ticks);

        public virtual void OnAddBuff(IBuffOwner buffOwner, CharacterBuffBase buff)
        {
        }

        public virtual void OnRemoveBuff(IBuffOwner buffOwner, CharacterBuffBase buff)
        {
        }
    }

    [System.Serializable]
    public abstract class BuffHandlerBase<T> : BuffHandlerBase where T : CharacterBuffBase
    {
        /// <summary>
        /// The as-cast skips buffs of any other type without error, so the typed update runs only
        /// for T or its subclasses; add and remove hooks are not filtered.
        /// </summary>
        public override void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase characterBuff, uint ticks)
        {
            var buff = characterBuff as T;
            if (buff != null)
            {
                TheBuffUpdate(buffOwner, buff, ticks);
            }
        }

        protected virtual void TheBuffUpdate(IBuffOwner buffOwner, T buff, uint ticks)
        {
        }
    }
}
