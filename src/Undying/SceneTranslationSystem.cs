/*
 * Keeps the screen transition dark until scene setup settles. OnLoad waits frame by frame for the
 * transition instance, then forces it dark. OnStartRunning polls each frame until the application
 * has focus, no holders are registered and the game state is StartGame or LoadingBack2MenuGame,
 * then leaves the dark. Registered holder objects keep the screen dark while they are present.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Threading.Tasks;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/SceneTranslationSystem")]
    public class SceneTranslationSystem : GameSystem.GameSystemBase
    {
        /// <summary>
        /// Static and never cleared here, so a holder left registered keeps OnStartRunning waiting.
        /// Adding the same object twice counts once.
        /// </summary>
        private static readonly HashSet<GameObject> _sceneTranslationHolders = new HashSet<GameObject>();

        async protected override void OnLoad()
        {
            while (Screen_Transition.Instance == null)
            {
                await Task.Yield();
            }
            Screen_Transition.Instance.ForceDark();
        }

        async protected override void OnStartRunning()
        {
            // ::HACK:: 确保游戏启动的时候场景对象Active效果已经执行完了
            while (true)
            {
                if (Application.isFocused && _sceneTranslationHolders.Count == 0)
                {
                    var gameState = GameStateService.CurrentGameState;

                    // 开始游戏，加载游戏，游戏中加载
                    // 开始游戏，回到主菜单，也需要监听场景加载完毕
                    if (gameState == GameState.StartGame || gameState == GameState.LoadingBack2MenuGame)
                    {
                        break;
                    }
                }

                await UniTask.Yield();
            }

            if(Screen_Transition.Instance != null)
                Screen_Transition.Instance.ExitDark();
        }
        
        public static void AddSceneTranslationHolder(GameObject go)
        {
            _sceneTranslationHolders.Add(go);
        }

        public static void RemoveSceneTranslationHolder(GameObject go)
        {
            _sceneTranslationHolders.Remove(go);
        }

    }
}
