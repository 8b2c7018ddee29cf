/*
 * Serializable buff carrying extra hunger and thirst amounts, with a fixed id that matches its
 * RenamedFrom name.
 */
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [System.Serializable, Ludiq.RenamedFrom("AdditionalAttributeDrop")]
    public class AdditionalAttributeDropBuff : CharacterBuffBase
    {
        public int hunger;//额外（负值则减缓下降）饥饿.
        public int thirsty;//额外（负值则减缓下降）渴.
        public override string GetBuffId() => "AdditionalAttributeDrop";
    }
}
