/*
 * Plays the AnimationPlayer on a shared object for the main player. OnStart runs the playback
 * asynchronously and records the outcome in result, and OnUpdate maps that value each tick: -1
 * fails, 0 keeps running, 1 succeeds.
 */
using System.Threading;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Undying/AnimationPlayer")]
    public class AutoPlayAnimation : Action
    {
        [SerializeField]
        private SharedGameObject playerObj;//获取玩家信息
        [SerializeField]
        private SharedGameObject animationPlayerObj;

        private int result;
        private int runId;

        public override async void OnStart()
        {
            // Each start takes a new id. If the task restarts before an earlier Play finishes,
            // that completion sees a different runId and leaves result alone.
            int id = ++runId;
            // Stays at -1 when the shared object or its AnimationPlayer is missing, so the task
            // fails at once.
            result = -1;
            if (animationPlayerObj.Value == null)
            {
                return;
            }

            var animPlayer = animationPlayerObj.Value.GetComponent<AnimationPlayer>();
            if (animPlayer == null)
            {
                return;
            }

            result = 0;

            var player = CharacterService.GetMainPlayer();
            CancellationTokenSource cts = new CancellationTokenSource();
            await animPlayer.Play(cts.Token, player);

            if (id == runId)
            {
                result = 1;
            }
        }

        public override TaskStatus OnUpdate()
        {
            switch (result)
            {
                case -1:
                    return TaskStatus.Failure;
                case 0:
                    return TaskStatus.Running;
                case 1:
                    return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
