/*
 * Bobs one carousel seat up and down, and serves as the carrier Cody sits in.
 * RotateCarouselBehaviour calls SeatUpdate each frame. The height follows curve over duration
 * seconds and loops, until Exit makes it stop at the end of the current cycle. Reset restores the
 * starting position recorded in Start.
 */
using UnityEngine;
using GraphProcessor;
using Yarn.Unity;
using ICharacter = Undying.GameCharacter.ICharacter;

namespace Undying
{
    public class CarouselSeatBehaviour : MonoBehaviour, ICarrier
    {
        [SerializeField]
        RotateCarouselBehaviour rotateCarousel;
        [SerializeField]
        Transform passengersAnchor;
        [SerializeField]
        Transform getOffAnchor;
        [SerializeField]
        AnimationCurve curve;
        [SerializeField]
        Vector2 yPositionRange = new Vector2(0, 0.5f);
        [SerializeField]
        float duration = 3;
        Vector3 startPosition;
        float localTime;
        [ShowInInspector(false)]
        float normalizedLocalTime;
        bool exiting;
        public Transform GetAnchor(MemberType memberType, bool isPartner)
        {
            return passengersAnchor;
        }

        public (Vector3 position, Quaternion rotation) OffAnchor => (getOffAnchor.position, getOffAnchor.rotation);
        public Transform Transform => transform;
        public bool WithUser { get; private set; }
        public RotateCarouselBehaviour RotateCarousel => rotateCarousel;

        void Start()
        {
            startPosition = transform.localPosition;
        }

        /// <summary>
        /// The wrap check runs before positioning. While exiting, the seat therefore stops moving
        /// once a cycle completes and holds its last height until Reset.
        /// </summary>
        public void SeatUpdate(float deltaTime)
        {
            if (normalizedLocalTime > 1)
            {
                if (exiting)
                {
                    return;
                }
                localTime = 0;
                normalizedLocalTime = 0;
            }
            var localPosition = transform.localPosition;
            // With the default range of 0 to 0.5, a curve value of 0.5 puts the seat 0.25 above
            // its local origin.
            localPosition.y = Mathf.Lerp(yPositionRange.x, yPositionRange.y, curve.Evaluate(normalizedLocalTime));
            transform.localPosition = localPosition;
            localTime += deltaTime;
            normalizedLocalTime = localTime / duration;
        }

        /// <summary>
        /// Only localTime changes here. The next SeatUpdate still evaluates the old normalized
        /// time, so the offset shows from the frame after that.
        /// </summary>
        public void SetLocalTime(float time)
        {
            localTime = time;
        }

        public void Reset()
        {
            transform.localPosition = startPosition;
            exiting = false;
        }

        public void Exit()
        {
            exiting = true;
        }
    }
}
