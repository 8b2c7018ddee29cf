namespace Undying
{
    /// <summary>
    /// A sensor that reads the target of a goal of the character's agent; it senses something
    /// while that target is set.
    /// </summary>
    public abstract class GoalTargetSensorBase : AIBasicSensor
    {
        public new CharacterAIAgent Agent => base.Agent as CharacterAIAgent;

        public override bool Value => GetGoalTarget() != null;

        protected abstract object GetGoalTarget();
    }
}
