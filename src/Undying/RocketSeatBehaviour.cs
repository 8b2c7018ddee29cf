/*
 * Tilts one rocket seat back and forth around its local x axis, and serves as a carrier Cody can
 * sit in. RotateRocketBehaviour calls SeatUpdate each frame. The angle follows curve over duration
 * seconds and loops with no exit state. Reset restores the angle recorded at Start.
 */
using UnityEngine;

namespace Undying
{
    public class RocketSeatBehaviour : MonoBehaviour, ICarrier
    {
        [SerializeField]
        AnimationCurve curve;
        [SerializeField]
        Transform passengersAnchor;
        [SerializeField]
        Transform getOffAnchor;
        [SerializeField]
        Vector2 angleRange = new Vector2(0, -25);
        [SerializeField]
        float duration = 3;
        Vector3 startAngle;
        private bool liftUp;
        private bool stop;
        float localTime;
        float normalizedLocalTime;

        public Transform GetAnchor(MemberType memberType, bool isPartner)
        {
            return passengersAnchor;
        }

        public (Vector3 position, Quaternion rotation) OffAnchor => (getOffAnchor.position, getOffAnchor.rotation);
        public Transform Transform => transform;
        public bool WithUser { get; private set; }

        void Start()
        {
            startAngle = transform.localEulerAngles;
        }

        public void Reset()
        {
            transform.localEulerAngles = startAngle;
        }

        public void SeatUpdate(float deltaTime)
        {
            var localEulerAngles = transform.localEulerAngles;
            // With the default range of 0 to -25, a curve value of 0.5 gives -12.5 degrees.
            localEulerAngles.x = Mathf.Lerp(angleRange.x, angleRange.y, curve.Evaluate(normalizedLocalTime));
            transform.localEulerAngles = localEulerAngles;
            localTime += deltaTime;
            normalizedLocalTime = localTime / duration;
            // The wrap comes after positioning, so a cycle that passes 1 restarts from 0 on the
            // next frame.
            if (normalizedLocalTime > 1)
            {
                localTime = 0;
                normalizedLocalTime = 0;
            }
        }
    }
}
