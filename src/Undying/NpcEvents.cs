/*
 * Shared string constants for NPC event names. Each constant equals its own field name, so code
 * that raises and code that handles these events can use the same values.
 */
namespace Undying
{
    public static class NpcEvents
    {
        public static readonly string AlertZombieAnling = "AlertZombieAnling";
        public static readonly string BattleZombieAnling = "BattleZombieAnling";
        public static readonly string EscapeZombieAnling = "EscapeZombieAnling";
        public static readonly string ScaredByZombieAnling = "ScaredByZombieAnling";
        public static readonly string WorryZombieAnling = "WorryZombieAnling";
        
    }
}
