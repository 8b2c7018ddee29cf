/*
 * Holds the target of an attack in a single public field.
 */
namespace Undying
{
    public class AttackContext
    {
        /// <summary>
        /// 攻击的目标
        /// </summary>
        public IAttackTarget AttackTarget;
    }
}
