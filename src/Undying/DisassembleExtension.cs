using System.Collections.Generic;
using Undying.Inventory;

namespace Undying
{
    /// <summary>
    /// Disassembly queries on item references.
    /// </summary>
    public static class DisassembleExtension
    {
        /// <summary>
        /// Keeps the items that can be taken apart, mended or enhanced, as the disassemble system
        /// decides.
        /// </summary>
        public static ItemReference[] FilterDisassembleItem(this IEnumerable<ItemReference> itemRefs)
        {
            return DisassembleService.FilterDisassembleImpl(itemRefs);
        }
    }
}
