namespace Undying
{
    /// <summary>
    /// A sensor that reports the target its agent's goal is aimed at; its Value says whether there
    /// is one.
    /// </summary>
    public abstract class GoalTargetSensorBase : AIBasicSensor
    {
        public override bool Value => GetGoalTarget() != null;

        protected abstract object GetGoalTarget();
    }
}
