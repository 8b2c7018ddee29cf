using Undying.Item;

namespace Undying.Inventory
{
    /// <summary>
    /// What taking one item apart gives and costs; state is the item's endurance state.
    /// </summary>
    public interface IDisassembleData
    {
        ItemInfo[] GetDisassembleOutput(int state);
        int GetDisassembleTime();
        int GetPowerCost();
        ItemInfo GetBonusItem();
    }
}
