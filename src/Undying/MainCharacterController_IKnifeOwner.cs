/*
 * Holds the knife flag that RefreshStalkingAssaultCondition sets from the inventory.
 */
namespace Undying
{
    public abstract partial class MainCharacterController<T> : IKnifeOwner
    {
        public bool HaveKnife { get; private set; }
    }
}
