/*
 * Holds the current game state and serves it through GameStateService. On load it installs
 * delegates that change the state, read it and work out the game mode from the active world type.
 * It also starts a one-time wait that raises FirstEnterLevelNormal once the state first reaches
 * Level_Normal or later.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Service;
using Undying.World;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/GameStateSystem")]
    public class GameStateSystem : GameSystem.GameSystemBase
    {
        /// <summary>
        /// Static backing field, so every instance reads and writes the same state.
        /// </summary>
        private static GameState _currentGameState;
        
        public GameState CurrentGameState
        {
            get => _currentGameState;
            set
            {
                // Assigning the current value again does nothing; only a real change updates the
                // field, raises GameStateChange with the previous and new state names, and logs
                // them.
                if (value != _currentGameState)
                {
                    var previous = _currentGameState;
                    _currentGameState = value;
                    EventService.Trigger("GameStateChange", previous.ToString(),_currentGameState.ToString());
                    Debug.Log($"[GameStateChange]{previous.ToString()}=>{_currentGameState.ToString()}");
                }
            }
        }
        
        protected override void OnLoad()
        {
            base.OnLoad();
            RegisterServiceImpl();

            // Started once per OnLoad and not awaited; it stops early if GlobalRuntime.Token is
            // cancelled.
            WaitEnterLevelNormalAsync().Forget();
        }

        private async UniTask WaitEnterLevelNormalAsync()
        {
            // Uses the enum order, so any state declared after Level_Normal also ends the wait.
            await UniTask.WaitUntil(() => GetCurrentGameState() >= GameState.Level_Normal,
                PlayerLoopTiming.Update, GlobalRuntime.Token);

            EventService.Trigger(GameEvents.FirstEnterLevelNormal);
        }
        
        private void RegisterServiceImpl()
        {
            // GameStateService calls reach this instance only after these delegates are set.
            GameStateService.ChangeGameStateImpl = ChangeGameState;
            GameStateService.GetCurrentGameStateImpl = GetCurrentGameState;
            GameStateService.GetCurrentGameModeImpl = GetCurrentGameMode;
        }

        private void ChangeGameState(GameState targetGameState)
        {
            CurrentGameState = targetGameState;
        }

        private GameState GetCurrentGameState()
        {
            return CurrentGameState;
        }

        private GameModeType GetCurrentGameMode()
        {
            var gameWorld = GameWorldBase.Instance;
            switch (gameWorld)
            {
                // With no world instance yet, the mode counts as Story.
                case StoryModeGameWorld or null:
                    return GameModeType.Story;
                case EndlessModeGameWorld:
                    return GameModeType.Endless;
            }

            // Any other world type also falls back to Story.
            return GameModeType.Story;
        }
    }
}
