namespace Undying.Inventory
{
    public interface IChangeEquipmentRequest
    {
    }
}
