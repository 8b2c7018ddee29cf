using Undying.Inventory;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// A character that works on a platform and shows the progress.
    /// </summary>
    public interface IWorker
    {
        float WorkProgress { get; set; }
        MemberType GetMemberType();
        bool CheckCanPushCommand(ICharacterCommand command);
        void PushCommand(ICharacterCommand command);
        bool TryReceiveItem(ItemInfo item, out ItemReference[] itemRef);
    }
}
