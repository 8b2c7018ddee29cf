using System;

namespace Undying
{
    /// <summary>
    /// The settings of one attack: how it scales the damage, the push power and the hit pause,
    /// and whether it ends a combo.
    /// </summary>
    [Serializable]
    public class AttackAsset
    {
        public AttackReference.ValueModifier DamageModifier = new AttackReference.ValueModifier();

        public AttackReference.ValueModifier PushPowerModifier = new AttackReference.ValueModifier();

        public AttackReference.ValueModifier HitPauseTimeModifier = new AttackReference.ValueModifier();

        public bool IsComboFinalAttack;
    }
}
