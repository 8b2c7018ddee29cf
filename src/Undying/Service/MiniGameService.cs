/*
 * Forwards sofa mini-game actions to delegates assigned elsewhere: choosing a game type and
 * content, cancelling, starting and ending a game, and checking availability. The void wrappers do
 * nothing when their delegate is unset. StartSofaMiniGame, CanPlayGameType and
 * GetNextStoryNeedPlotsCount call theirs directly and throw if it is missing.
 */
using System;

namespace Undying.Service
{
    public static class MiniGameService
    {
        #region Fields

        public static Action<SofaGameType> SelectGameTypeImpl;
        public static Action<SofaGameBase> SelectGameContentImpl;
        public static Action<MemberType> StartInteractSofaImpl;
        public static Func<SofaGameBase, bool> StartSofaMiniGameImpl;
        public static Action EndSofaMiniGameImpl;
        public static Func<SofaGameType, bool> CanPlayGameTypeImpl;

        public static Action CancelSelectGameContentImpl;
        public static Func<int> GetNextStoryNeedPlotsCountImpl;

        #endregion


        public static void SelectGameType(SofaGameType gameType)
        {
            SelectGameTypeImpl?.Invoke(gameType);
        }

        public static void SelectGameContent(SofaGameBase game)
        {
            SelectGameContentImpl?.Invoke(game);
        }

        public static void CancelSelectGameContent()
        {
            CancelSelectGameContentImpl?.Invoke();
        }

        public static void StartInteractSofa(MemberType memberType)
        {
            StartInteractSofaImpl?.Invoke(memberType);
        }

        public static bool StartSofaMiniGame(SofaGameBase game)
        {
            // Returns the delegate's result; unlike the void wrappers, this one has no fallback
            // when the delegate is unset.
            return StartSofaMiniGameImpl(game);
        }

        public static void EndSofaMiniGame()
        {
            EndSofaMiniGameImpl?.Invoke();
        }

        public static bool CanPlayGameType(SofaGameType gameType)
        {
            return CanPlayGameTypeImpl(gameType);
        }

        public static int GetNextStoryNeedPlotsCount()
        {
            return GetNextStoryNeedPlotsCountImpl();
        }
    }
}
