/*
 * Spins the carousel and drives its seats. StartRotate marks it running and publishes it as
 * RunningCarousel. Update then turns rotateRoot at a speed that Accelerate raises and drag lowers,
 * and makes every seat bob. StopRotate slows it to zero over several frames before clearing the
 * running state, and Reset afterwards zeroes the rotation and the seats.
 */
using UnityEngine;
using UnityEngine.Events;
using Cinemachine;
using Cysharp.Threading.Tasks;

namespace Undying
{
    public class   RotateCarouselBehaviour : MonoBehaviour
    {
        [SerializeField]
        Transform rotateRoot;
        [SerializeField]
        CarouselSeatBehaviour sitSeat;
        [SerializeField]
        CarouselSeatBehaviour[] seats;
        [SerializeField]
        Transform pusherAnchor;
        [SerializeField]
        float accelerate = 30;
        [SerializeField]
        float drag = 10;
        [SerializeField]
        float accelerateDuration = 0.3f;
        [SerializeField]
        Vector2 speedRange = new Vector2(10, 40);
        [SerializeField]
        CinemachineVirtualCamera virtualCamera;
        [SerializeField]
        UnityEvent onFinishPlay;
        bool _running;
        public bool Running => _running;
        public CarouselSeatBehaviour SitSeat => sitSeat;
        float _currentRotateSpeed;
        public Transform PusherAnchor => pusherAnchor;
        float _accelerateTime;
        public bool Accelerating => _accelerateTime > 0;
        public bool Exiting { get; private set; }

        /// <summary>
        /// Shared across all instances; the push option reads it.
        /// </summary>
        public static RotateCarouselBehaviour RunningCarousel;
        public void Reset()
        {
            rotateRoot.localEulerAngles = Vector3.zero;
            foreach (var seat in seats)
            {
                seat.Reset();
            }
        }

        void Update()
        {
            if (_running)
            {
                var deltaTime = Time.deltaTime;
                if (!Exiting)
                {
                    if (_accelerateTime > 0)
                    {
                        // While boosting, acceleration and drag both apply. With the defaults the
                        // net gain is 20 per second, so a 0.3 s boost lifts the speed by 6, for
                        // example from 10 to 16. Drag then brings it back to 10 in 0.6 s.
                        _currentRotateSpeed = Mathf.Clamp(_currentRotateSpeed + deltaTime * accelerate, speedRange.x, speedRange.y);
                        _accelerateTime -= deltaTime;
                    }
                    // The clamp keeps the speed at or above speedRange.x while running. With the
                    // defaults, the 0 set in StartRotate becomes 10 on the first frame.
                    _currentRotateSpeed = Mathf.Clamp(_currentRotateSpeed - deltaTime * drag, speedRange.x, speedRange.y);
                }
                // The speed is in degrees per second, because Transform.Rotate takes an angle in
                // degrees.
                rotateRoot.Rotate(Vector3.up, _currentRotateSpeed * deltaTime);
                foreach (var seat in seats)
                {
                    seat.SeatUpdate(deltaTime);
                }
            }
        }

        /// <summary>
        /// Destroying a carousel clears the shared reference.
        /// </summary>
        private void OnDestroy()
        {
            RunningCarousel = null;
        }

        public void StartRotate()
        {
            _running = true;

            // Odd seats start 1.5 s into the cycle, which is half of the default 3 s duration, so
            // neighbouring seats bob out of step.
            for (int  i = 0;  i < seats.Length;  i++)
            {
                if (i % 2 == 0)
                {
                    seats[i].SetLocalTime(0);
                }
                else
                {
                    seats[i].SetLocalTime(1.5f);
                }
            }

            _currentRotateSpeed = 0;
            RunningCarousel = this;
            if (virtualCamera != null)
            {
                virtualCamera.gameObject.SetActive(true);
            }
        }

        public async UniTask StopRotate()
        {
            Exiting = true;
            foreach (var seat in seats)
            {
                seat.Exit();
            }
            // Update no longer changes the speed while Exiting, so this loop alone slows the
            // carousel at twice the drag rate, one step per frame. From 10 with the defaults, it
            // takes 0.5 s.
            while (_currentRotateSpeed > 0)
            {
                _currentRotateSpeed = Mathf.MoveTowards(_currentRotateSpeed, 0, drag * 2 * Time.deltaTime);
                await UniTask.Yield();
            }
            Exiting = false;
            RunningCarousel = null;
            _running = false;
            if (virtualCamera != null)
            {
                virtualCamera.gameObject.SetActive(false);
            }
        }

        public void Accelerate()
        {
            // Sets the timer rather than adding to it, so repeated calls only restart the boost.
            _accelerateTime = accelerateDuration;
        }

        public void OnFinishPlay()
        {
            onFinishPlay?.Invoke();
        }
    }
}
