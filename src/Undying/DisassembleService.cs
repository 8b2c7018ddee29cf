using System.Collections.Generic;
using System;
using Undying.GameData;
using Undying.GameSystem;
using Undying.Inventory;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Disassembling items; the disassemble system assigns the *Impl delegates.
    /// </summary>
    public static class DisassembleService
    {
        public static Func<IEnumerable<ItemReference>, ItemReference[]> FilterDisassembleImpl;
        public static Func<string, IDisassembleData> GetRecipeImpl;

        public static IDisassembleData GetRecipe(string itemId)
        {
            return GetRecipeImpl(itemId);
        }

        /// <summary>
        /// Prefix of the disassemble platform's text keys (prefix_level).
        /// </summary>
        public const string DisassemblePlatformIdPrefix = "DisassemblePlatform";
    }
}
