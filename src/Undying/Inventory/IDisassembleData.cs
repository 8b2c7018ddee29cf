namespace Undying.Inventory
{
    public interface IDisassembleData
    {
    }
}
