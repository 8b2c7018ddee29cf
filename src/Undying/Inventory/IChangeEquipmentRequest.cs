namespace Undying.Inventory
{
    /// <summary>
    /// A request to change a character's equipment, asked of and answered by the player.
    /// </summary>
    public interface IChangeEquipmentRequest
    {
        bool CheckDoCondition();
        void Do();
        void OnAccept();
        void Cancel();
    }
}
