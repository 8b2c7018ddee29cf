namespace Undying.Actor
{
    /// <summary>
    /// Base of the locks: binds the saved lock state, then lets the lock set itself up from it.
    /// </summary>
    public abstract class LockBehaviour : MonoActorBehaviour<LockActor>
    {
        protected LockActor lockActor;

        public override void Bind(LockActor actor)
        {
            lockActor = actor;
            OnBind();
        }

        public override LockActor Get_NewActor()
        {
            return new LockActor
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                unlocked = false
            };
        }

        protected virtual void OnBind()
        {
        }
    }
}
