/*
 * Identifies this character to damage handling as a player attacker whose id is its member type
 * name.
 */
using Debug = System.Diagnostics.Debug;

namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        public override AttackerType GetAttackerType => AttackerType.Player;

        public override string GetAttackerId => GetMemberType().ToString();
    }
}
