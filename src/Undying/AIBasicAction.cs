using System.Diagnostics;

namespace Undying
{
    /// <summary>
    /// An action of a character's AI. Its agent is the character's agent, whose goal targets the
    /// action works on; the stopwatch lets the action time how long it has been performed.
    /// </summary>
    public abstract class AIBasicAction : SGoap.Action
    {
        public new CharacterAIAgent Agent => base.Agent as CharacterAIAgent;

        protected Stopwatch Stopwatch { get; } = new Stopwatch();

        public override bool PostPerform()
        {
            Stopwatch.Reset();
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            Stopwatch.Reset();
            base.OnFailed();
        }
    }
}
