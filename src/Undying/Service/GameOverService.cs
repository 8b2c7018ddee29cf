/*
 * Passes game-over, retry, main-menu and ending requests to the game over systems through the
 * delegates. The Action-based calls do nothing while their delegates are unset. EndingGameSleep
 * calls its delegate directly and throws until one is assigned.
 */
using System;
using Undying.GameCharacter;

namespace Undying.Service
{
    /// <summary>
    /// Ending a game (game over, retry, the story's end); the game over systems assign
    /// the *Impl delegates.
    /// </summary>
    public static class GameOverService
    {
        public static Action BackToMainMenuImpl;
        public static Func<bool> EndingGameSleepImpl;
        public static Func<EndGameType> GetEndGameTypeImpl;
        public static Action<MemberType, GameOverReason, GameOverReason, string> RequestGameOverForBoltImpl;
        public static Action<GameOverInfo> RequestGameOverImpl;
        public static Action RetryImpl;
        public static Action<EndGameType> TriggerEndGameImpl;

        public static void BackToMainMenu()
        {
            BackToMainMenuImpl?.Invoke();
        }

        public static bool EndingGameSleep()
        {
            return EndingGameSleepImpl();
        }

        public static void RequestGameOver(GameOverInfo info)
        {
            RequestGameOverImpl?.Invoke(info);
        }

        public static void Retry()
        {
            RetryImpl?.Invoke();
        }

        /// <summary>
        /// Called with no argument, it requests EndGameType.Bad, the only member of that enum.
        /// </summary>
        public static void TriggerEndGame(EndGameType type = EndGameType.Bad)
        {
            TriggerEndGameImpl?.Invoke(type);
        }
    }
}
