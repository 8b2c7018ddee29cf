using Undying.GameData;
using Undying.Inventory;

namespace Undying.Item
{
    /// <summary>
    /// A disassembly row: what the item gives, in how many minutes and for how much power.
    /// </summary>
    public abstract class DisassembleDataBase : IGameData, IDisassembleData
    {
        public abstract ItemInfo[] GetDisassembleOutput(int state);

        /// <summary>
        /// Minutes the disassembly takes.
        /// </summary>
        public abstract int GetDisassembleTime();

        public abstract int GetPowerCost();

        public abstract ItemInfo GetBonusItem();
    }
}
