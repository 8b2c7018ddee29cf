// Stand-in for UnityEngine.Animations.Rigging: constraints and the rig builder keep their settings; no pose is solved here.
namespace UnityEngine.Animations.Rigging
{
    public partial class RigBuilder : MonoBehaviour
    {
    }

    public partial class MultiPositionConstraint : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
    }

    public partial class MultiRotationConstraint : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
    }
}
