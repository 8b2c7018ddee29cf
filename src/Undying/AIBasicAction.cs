using System.Diagnostics;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Base of the characters' GOAP actions: reaches the agent as the game's AIAgent (with its goal
    /// targets) and times each run with a stopwatch that restarts when the action starts.
    /// </summary>
    public abstract class AIBasicAction : SGoap.Action
    {
        /// <summary>
        /// How near the anchor of the action the character must come to count as arrived.
        /// </summary>
        [SerializeField]
        private float arriveDistance = 0.5f;

        protected Stopwatch Stopwatch { get; } = new Stopwatch();

        protected float ArriveDistance => arriveDistance;

        public new AIAgent Agent => base.Agent as AIAgent;

        protected AIAgent agent => Agent;

        /// <summary>
        /// True while this action is the one its agent performs.
        /// </summary>
        protected bool Running => base.Agent != null && base.Agent.CurrentAction == this;

        public override bool PrePerform()
        {
            Stopwatch.Restart();
            return base.PrePerform();
        }

        public override bool PostPerform()
        {
            Stopwatch.Stop();
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            Stopwatch.Stop();
            base.OnFailed();
        }
    }
}
