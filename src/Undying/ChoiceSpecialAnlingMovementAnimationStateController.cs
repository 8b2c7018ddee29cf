/*
 * Drives the AgainWind animator parameter each frame. The target is 1 when the WindChecker reports
 * wind blowing at this object's front within anlingThreshold degrees, and 0 otherwise, and the
 * parameter is damped toward it.
 */
using UnityEngine;

namespace Undying
{
    public class ChoiceSpecialAnlingMovementAnimationStateController : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private WindChecker windChecker;
        [SerializeField] private float anlingThreshold = 45f;
        [SerializeField] private float lerpSpeed = 1f;
        // parameters
        private static readonly int AgainWind = Animator.StringToHash("AgainWind");
        // 运行时
        private float _windFactor;

        void Update()
        {
            // Example: wind (0,0,-1) against a forward of (0,0,1) flips to (0,0,1), an angle of 0,
            // so with the default 45 the factor is 1.
            bool windExist = windChecker.WindVelocity.magnitude > 0
                             && Vector3.Angle(-windChecker.WindVelocity, this.transform.forward) < anlingThreshold;
            _windFactor = windExist ? 1 : 0;
            // The damped overload takes 0.1 as the damp time and lerpSpeed as its delta-time
            // argument.
            animator.SetFloat(AgainWind, _windFactor, 0.1f, lerpSpeed);
        }
    }
}
