/*
 * Two loading steps share the ILoadingTask shape: OnStart prepares, OnUpdate is polled and returns
 * true once the step is done, and OnFinished closes it. WaitLevelAwakeTask finishes once the
 * global game state has moved past loading into level or world entry. WaitSecondsTask finishes
 * after a fixed span of real time. Both report weight 1 and progress 1 whatever their state, so
 * their progress never shows as partial.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Profiling;
using Undying.Service;

namespace Undying
{
    public class WaitLevelAwakeTask : ILoadingTask
    {
        public void OnStart()
        {
        }

        public bool OnUpdate()
        {
            // State is read fresh on every poll. Any value outside the seven listed throws
            // ArgumentOutOfRangeException rather than waiting.
            switch (GameStateService.CurrentGameState)
            {
                // 如果服务器的状态还没跳转，则 return false
                case GameState.Start:
                case GameState.Loading:
                case GameState.AwaitEntryLevel:
                case GameState.Final:
                    return false;
                // 只有服务器的状态跳转到这三个状态的时候进入 return true
                case GameState.WaitEntryLevel:
                case GameState.EntryLevel:
                case GameState.EntryWorld:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnFinished()
        {
        }

        public float GetWeight()
        {
            return 1f;
        }

        public float GetProgress()
        {
            return 1;
        }
    }

    public class WaitSecondsTask : ILoadingTask
    {
        /// <summary>
        /// Target in seconds; a value of zero or less completes on the first OnUpdate.
        /// </summary>
        private float _waitTime;
        private float _timer;

        public WaitSecondsTask(float waitTime)
        {
            _waitTime = waitTime;
        }
        
        public void OnStart()
        {
            // Reset here so a reused task waits the full span again.
            _timer = 0f;
        }

        public bool OnUpdate()
        {
            // Unscaled time keeps the wait running while Time.timeScale is 0; a 2 s wait ends
            // after 2 real seconds even when the game is paused.
            _timer += UnityEngine.Time.unscaledDeltaTime;
            return _timer >= _waitTime;
        }

        public void OnFinished()
        {
        }

        public float GetWeight()
        {
            return 1f;
        }

        public float GetProgress()
        {
            return 1;
        }
    }
}
