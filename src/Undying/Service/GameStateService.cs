using System;

namespace Undying.Service
{
    /// <summary>
    /// Static facade over the game's run state and mode. The systems that own them assign the
    /// *Impl delegates; before that, the state reads Boot, the mode Story, and the player is
    /// neither spawned nor in battle.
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

        public static GameState CurrentGameState =>
            GetCurrentGameStateImpl != null ? GetCurrentGameStateImpl() : GameState.Boot;

        public static GameModeType CurrentGameMode =>
            GetCurrentGameModeImpl != null ? GetCurrentGameModeImpl() : GameModeType.Story;

        public static bool InBattle => CheckInBattleImpl != null && CheckInBattleImpl();

        public static bool PlayerSpawned => GetPlayerSpawnedImpl != null && GetPlayerSpawnedImpl();

        public static void ChangeGameState(GameState state)
        {
            ChangeGameStateImpl?.Invoke(state);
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
