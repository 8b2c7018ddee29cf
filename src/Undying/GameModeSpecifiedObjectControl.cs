/*
 * Shows or hides two groups of scene objects according to the current game mode. It waits until
 * the save has loaded, then reads the two object lists from Bolt variables on this GameObject. It
 * enables the StoryMode list only in Story mode and the EndlessMode list only in Endless mode.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 控制特定模式有效的物体
    /// </summary>
    public class GameModeSpecifiedObjectControl: MonoBehaviour
    {
        private async UniTaskVoid Start()
        {
            // The mode is read only after the save has loaded; the wait is polled at the
            // TimeUpdate timing and is cancelled if this component is destroyed first.
            await UniTask.WaitUntil(() =>
            {
                return SaveService.SaveLoaded;
            }, PlayerLoopTiming.TimeUpdate, this.GetCancellationTokenOnDestroy());

            var gameMode = GameStateService.CurrentGameMode;
            // Both Bolt object variables must exist and hold a List<GameObject>.
            var storyModeList = Bolt.Variables.Object(this.gameObject).Get<List<GameObject>>("StoryMode");
            var endlessModeList = Bolt.Variables.Object(this.gameObject).Get<List<GameObject>>("EndlessMode");
            
            foreach (var gameObject in storyModeList)
            {
                // Destroyed or empty entries in either list are skipped.
                if (gameObject)
                {
                    gameObject.SetActive(gameMode == GameModeType.Story);
                }
            }
            foreach (var gameObject in endlessModeList)
            {
                if (gameObject)
                {
                    gameObject.SetActive(gameMode == GameModeType.Endless);
                }
            }
        }
    }
}
