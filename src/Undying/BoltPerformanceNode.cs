/*
 * Bolt unit that wraps a graph branch as a CustomPerformance queued on PerformanceSystem. Entering
 * enqueue builds the performance and runs a coroutine that fires started once the system starts
 * it, then fires completed once the complete input is triggered or the performance is skipped. The
 * complete input and the coroutine communicate only through the performanceCompleted field, so one
 * node instance tracks one performance at a time.
 */
using System.Collections;
using UnityEngine.Events;
using Bolt;
using Ludiq;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Performance;

namespace Undying
{
    public class BoltPerformanceNode : Unit
    {
        /// <summary>
        /// Set by CompletePerformance and polled by both the coroutine and the performance's
        /// checkComplete callback; reset at the start of each enqueue.
        /// </summary>
        private bool performanceCompleted;
        private CustomPerformance boltPerformance;

        [DoNotSerialize]
        public ControlInput enqueue { get; set; }

        [DoNotSerialize]
        public ControlOutput exit { get; set; }

        [DoNotSerialize]
        public ControlInput complete { get; set; }

        [DoNotSerialize]
        public ValueInput canSkip { get; private set; }

        [DoNotSerialize]
        public ControlOutput started { get; private set; }

        [DoNotSerialize]
        public ControlOutput completed { get; private set; }

        [DoNotSerialize]
        public ControlOutput skipped { get; private set; }

        protected override void Definition()
        {
            enqueue = ControlInputCoroutine("enqueue", EnqueuePerformance);
            complete = ControlInput("complete", CompletePerformance);
            canSkip = ValueInput<bool>("canSkip", false);
            exit = ControlOutput("exit");
            started = ControlOutput("started");
            completed = ControlOutput("completed");
            skipped = ControlOutput("skipped");

            Succession(enqueue, exit);
            Succession(enqueue, started);
            Succession(complete, completed);
            Succession(enqueue, skipped);
        }

        private IEnumerator EnqueuePerformance(Flow flow)
        {
            performanceCompleted = false;

            bool performanceStarted = false;
            bool hasSkipped = false;
            boltPerformance = new CustomPerformance(
                onStart: () => performanceStarted = true,
                checkComplete: () => performanceCompleted,
                checkCanSkip: () => (bool)flow.GetValue(canSkip),
                skip: () =>
                {
                    hasSkipped = true;
                    flow.Invoke(skipped);
                }
            ).WithTarget(flow.coroutineRunner.gameObject);

            // Without a PerformanceSystem the performance is never queued, so onStart never runs
            // and the coroutine keeps waiting in the first loop.
            if (PerformanceSystem.Instance != null)
            {
                PerformanceSystem.Instance.AddPerformanceToQueue(boltPerformance);
            }

            while (!performanceStarted)
            {
                yield return null;
            }

            //触发开始演出的分支
            yield return started;

            // A skip also ends this wait, so a skipped performance fires skipped from its callback
            // and then still fires completed.
            while (!hasSkipped && !performanceCompleted)
            {
                yield return null;
            }

            //触发结束演出的分支
            yield return completed;
        }

        private ControlOutput CompletePerformance(Flow flow)
        {
            performanceCompleted = true;
            // Returning null fires no output here; the completed port is fired by the enqueue
            // coroutine after it sees the flag.
            return null;
        }
    }
}
