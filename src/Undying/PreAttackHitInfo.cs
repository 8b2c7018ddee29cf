namespace Undying
{
    /// <summary>
    /// Told to the attacker just before its attack hits: the target about to be hit.
    /// </summary>
    public struct PreAttackHitInfo
    {
        public IAttackTarget target;
    }
}
