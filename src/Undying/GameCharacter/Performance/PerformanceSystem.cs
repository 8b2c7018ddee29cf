/*
 * Runs queued performances one at a time in first-in, first-out order, and only while the game is
 * in the Cutscene or Normal state. Each frame, the head of the queue is started once, then updated
 * until it reports Completed, then dequeued and stopped. Emptying the queue returns the game to
 * Normal and triggers MissionStateChanged. OnLoad sets the static Instance and wires the
 * PerformanceService delegates. A DialoguePauseEvent sets the shared pause flag until the paused
 * timeline director resumes. PlayPerformance works apart from the queue and awaits a timeline
 * director until it stops.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Undying.Dialogue;
using Undying.EventBus;
using Undying.GameCharacter.Performance;
using Undying.GameSystem;
using Undying.Service;

namespace Undying.GameCharacter.Performance
{
    /// <summary>
    /// 演出系统
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/Performance/PerformanceSystem")]
    public class PerformanceSystem : GameSystemBase, IEventListener<DialoguePauseEvent>
    {
        /// <summary>
        /// Set in OnLoad and cleared in OnUnload, so it is null whenever the system is not loaded.
        /// </summary>
        public static PerformanceSystem Instance;
        /// <summary>
        /// Created in OnLoad; the head of the queue is always the current performance, which stays
        /// queued until it completes.
        /// </summary>
        Queue<IPerformance> _performanceQueue;
        /// <summary>
        /// Pause reads and writes this asset's value directly, so the field must be assigned in the
        /// asset, and every reader of the variable sees the same flag.
        /// </summary>
        [SerializeField] BoolVariable performancePause;
        [SerializeField] bool log;

        /// <summary>
        /// Only the shared flag is set here; OnUpdate does not read Pause, so queued performances
        /// keep advancing during the pause.
        /// </summary>
        public void Handle(DialoguePauseEvent eventBody)
        {
            Pause = true;

            // 监听 TimelineDirector 结束，解除暂停
            CutsceneService.PauseTimelineDirector(eventBody.Director, () =>
            {
                Pause = false;

                // 清理对白气泡或字幕
                if (eventBody.Bubble != null)
                {
                    eventBody.Bubble.SetLifeTime(0);
                }

                if (eventBody.subtitle)
                {
                    eventBody.subtitle.Hide();
                }
            });
        }

        IPerformance CurrentPerformance => 
            _performanceQueue != null && _performanceQueue.Count > 0 ? _performanceQueue.Peek() : null;

        public bool Pause
        {
            get => performancePause.Value;
            private set => performancePause.Value = value;
        }

        /// <summary>
        /// Returns -1 before OnLoad has created the queue, which separates "not loaded" from an
        /// empty queue (0).
        /// </summary>
        public int PerformanceCountInQueue => _performanceQueue?.Count ?? -1;

        protected override void OnLoad()
        {
            Instance = this;
            RegisterServiceImpl();
            EventBusSystem.Instance.RegisterEvent<DialoguePauseEvent>(this);
            _performanceQueue = new Queue<IPerformance>();
        }

        protected override void OnUpdate()
        {
            var gameState = GameStateService.CurrentGameState;
            // In any other game state the queue freezes: nothing starts, updates or completes
            // until the state returns to Cutscene or Normal.
            if (gameState != GameState.Cutscene && gameState != GameState.Normal) return;

            if (_performanceQueue.Count > 0)
            {
                var performance = _performanceQueue.Peek();

                // Each transition takes one frame. For a queue of A and B, A is dequeued and
                // stopped on the frame it is seen complete, and B starts on the following frame.
                if (performance.Completed)
                {
                    // Dequeuing before Stop means that during Stop the current performance is
                    // already the next one, or null.
                    _performanceQueue.Dequeue();
                    performance.Stop();

                    // Normal is restored only when the last queued performance finishes, not
                    // between performances.
                    if (_performanceQueue.Count == 0)
                    {
                        GameStateService.ChangeGameState(GameState.Normal);
                        EventService.Trigger("MissionStateChanged");
                    }
                }
                else if (!performance.Started)
                {
                    // The state changes only from Normal; if the game is already in Cutscene, it
                    // is left as is.
                    if (GameStateService.CurrentGameState == GameState.Normal)
                        GameStateService.ChangeGameState(GameState.Cutscene);

                    // Speech bubbles are cleared before each performance starts so they do not
                    // overlap it.
                    DialogueBubbleService.DropAllBubble();
                    performance.Start();

                    if (log)
                        Debug.Log("[Performance]" + performance.GetType().Name + "开始");
                }
                else
                {
                    performance.Update();
                }
            }
        }

        /// <summary>
        /// Queued performances are dropped without their Stop being called, and the shared pause
        /// flag is reset so it does not persist after unload.
        /// </summary>
        protected override void OnUnload()
        {
            Pause = false;
            Instance = null;

            if (EventBusSystem.Instance != null)
                EventBusSystem.Instance.UnRegisterEvent<DialoguePauseEvent>(this);

            if (_performanceQueue.Count != 0)
                _performanceQueue.Clear();

            if (HUD_Subtitle.Instance != null)
                HUD_Subtitle.Instance.Hide();
        }

        /// <summary>
        /// Adding the same instance twice makes its second entry be dequeued and stopped right
        /// after the first one ends, because its Started and Completed flags are still set.
        /// </summary>
        public void AddPerformanceToQueue(IPerformance performance)
        {
            _performanceQueue.Enqueue(performance);
        }

        /// <summary>
        /// These static delegates point at this instance, so whichever system loaded last serves
        /// PerformanceService calls.
        /// </summary>
        void RegisterServiceImpl()
        {
            PerformanceService.PlayPerformanceImpl = PlayPerformance;
            PerformanceService.GetQueuePerformanceCountImpl = GetQueuePerformanceCount;
            PerformanceService.GetCurrentPerformanceImpl = GetCurrentPerformance;
            PerformanceService.SkipCurrentPerformanceImpl = SkipCurrentPerformance;
            PerformanceService.AddPerformanceToQueueImpl = AddPerformanceToQueue;
        }

        /// <summary>
        /// Shows the movie mask, binds and plays the director, then waits, checking at TimeUpdate,
        /// until the director raises stopped before hiding the mask.
        /// </summary>
        static async UniTask PlayPerformance(UnityEngine.Playables.PlayableDirector director)
        {
            if (MovieMask.Instance != null)
            {
                MovieMask.Instance.Show();
            }

            TimelineBindService.Bind(director, (UnityEngine.Timeline.TimelineAsset)director.playableAsset);
            bool stopped = false;
            // The local flag is set by the director's stopped event, and the handler is removed
            // after the wait so it does not stay attached to the director.
            System.Action<UnityEngine.Playables.PlayableDirector> onStopped = (d) => { stopped = true; };
            director.stopped += onStopped;
            director.Play();
            // The wait is tied to the director GameObject's destroy token, so destroying that
            // object cancels the wait.
            await UniTask.WaitUntil(()=> stopped, PlayerLoopTiming.TimeUpdate, director.gameObject.GetCancellationTokenOnDestroy());
            director.stopped -= onStopped;
            if (MovieMask.Instance != null)
            {
                MovieMask.Instance.Hide();
            }
        }

        int GetQueuePerformanceCount()
        {
            return _performanceQueue.Count;
        }

        /// <summary>
        /// Peeks without removing; an empty queue yields null.
        /// </summary>
        IPerformance GetCurrentPerformance()
        {
            return _performanceQueue.Count > 0 ? _performanceQueue.Peek() : null;
        }

        /// <summary>
        /// Skip only forwards to the head performance; it is removed later, when it reports
        /// Completed.
        /// </summary>
        void SkipCurrentPerformance()
        {
            var current = GetCurrentPerformance();
            current?.Skip();
        }
    }
}
