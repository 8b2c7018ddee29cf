// Stand-in for Behavior Designer's stock math conditional FloatComparison (its Operation enum).
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Unity.Math
{
    // Compares two floats with the chosen operation.
    public class FloatComparison : Conditional
    {
        public enum Operation
        {
            LessThan,
            LessThanOrEqualTo,
            EqualTo,
            NotEqualTo,
            GreaterThanOrEqualTo,
            GreaterThan
        }

        public Operation operation;
        public SharedFloat float1;
        public SharedFloat float2;

        public override TaskStatus OnUpdate()
        {
            float a = float1.Value, b = float2.Value;
            bool result = operation switch
            {
                Operation.LessThan => a < b,
                Operation.LessThanOrEqualTo => a <= b,
                Operation.EqualTo => UnityEngine.Mathf.Approximately(a, b),
                Operation.NotEqualTo => !UnityEngine.Mathf.Approximately(a, b),
                Operation.GreaterThanOrEqualTo => a >= b,
                _ => a > b
            };
            return result ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
