using System;

namespace Undying.Service
{
    /// <summary>
    /// Static facade over the game's run state and mode. The systems that own them assign the
    /// *Impl delegates; until the state system does, the state is kept here (from Boot), the
    /// mode reads Story, and the player is neither spawned nor in battle.
    /// </summary>
    public static class GameStateService
    {
        public static Action<GameState> ChangeGameStateImpl;
        public static Func<GameState> GetCurrentGameStateImpl;
        public static Func<GameModeType> GetCurrentGameModeImpl;
        public static Func<bool> CheckInBattleImpl;
        public static Func<bool> GetPlayerSpawnedImpl;

        /// <summary>
        /// Set when a new game is booted, rather than a save continued.
        /// </summary>
        public static bool IsNewGame { get; set; }

        private static GameState _unmanagedState = GameState.Boot;

        public static GameState CurrentGameState =>
            GetCurrentGameStateImpl != null ? GetCurrentGameStateImpl() : _unmanagedState;

        public static GameModeType CurrentGameMode =>
            GetCurrentGameModeImpl != null ? GetCurrentGameModeImpl() : GameModeType.Story;

        public static bool InBattle => CheckInBattleImpl != null && CheckInBattleImpl();

        public static bool PlayerSpawned => GetPlayerSpawnedImpl != null && GetPlayerSpawnedImpl();

        public static void ChangeGameState(GameState state)
        {
            if (ChangeGameStateImpl != null)
            {
                ChangeGameStateImpl(state);
            }
            else
            {
                _unmanagedState = state;
            }
        }

        /// <summary>
        /// True once the state has reached the given one in the game's order.
        /// </summary>
        public static bool IsGameStateOrAfter(GameState state)
        {
            return CurrentGameState >= state;
        }
    }
}
