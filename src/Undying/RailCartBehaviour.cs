/*
 * Moves a rideable cart along a PathCreator path, driven by alternating left and right page
 * inputs. OnPlayersEnter registers the riders, binds their animators to timeline tracks,
 * subscribes the inputs through SetActive and opens the input window. OnWaitInputSignal pauses the
 * timeline and reopens the window. Each accepted press starts a short acceleration, plays a sound
 * and briefly enables hatred on the search target controller. Update integrates velocity with
 * friction and a speed cap, box-casts ahead for stoppers, then advances distanceProgress, clamped
 * to the path, and repositions both the cart and its cabin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using PathCreation;
using Undying.GameData;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Undying
{
    public class RailCartBehaviour : MonoBehaviour, ICarrier, Interaction.IInteractTarget
    {
        [Header("Movement")] [SerializeField] private float _maxSpeed = 3;
        [SerializeField] private float accelerationSpeed = 5;
        [SerializeField] private float accelerationTime = 0.5f;

        /// <summary>
        /// speed /s
        /// </summary>
        [SerializeField] private float slowDownSpeed = 1;

        /// <summary>
        /// Signed speed along the path in distance units per second; a positive value increases
        /// distanceProgress.
        /// </summary>
        private float _velocity;

        /// <summary>
        /// direction
        /// </summary>
        private Direction _direction;

        public enum Direction
        {
            Forward,
            Backward,
        }

        /// <summary>
        /// Seconds of acceleration left. SpeedUp resets it to accelerationTime instead of adding to
        /// it, so a press during the window restarts it.
        /// </summary>
        private float _accelerateRemainTime;
        /// <summary>
        /// True while the page input handlers are subscribed, so OnDestroy can undo a subscription
        /// left open.
        /// </summary>
        private bool _active;


        [Header("Comp")] [SerializeField] private Transform anchorMainAnling;

        [SerializeField] private Transform anchorPartnerCody;

        [SerializeField] private Transform anchorMainCody;
        [SerializeField] private Transform anchorPartnerAnling;
        [SerializeField] private Transform anchor_off;
        [SerializeField] protected PathCreator currentPath;

        [SerializeField] protected PathSelector pathSelector;

        /// <summary>
        /// for debug 
        /// </summary>
        [SerializeField] private bool useDebugProgress;

        /// <summary>
        /// for debug 
        /// </summary>
        [Range(0, 1)]
        [SerializeField] protected float progress;


        /// <summary>
        /// Current distance along currentPath, exposed through CurrentDistance for the cabin to
        /// follow.
        /// </summary>
        [SerializeField] protected float distanceProgress;

        [SerializeField] private BoxCollider collier;

        [SerializeField] private LayerMask stopperLayerMask;

        [SerializeField] private string turnoutCollisionBubbleTerm;

        [SerializeField] private string obstacleCollisionBubbleTerm;

        [SerializeField] private MineRailCartCabinBehaviour cabin;

        [SerializeField] private float minDistance;
        [SerializeField] private PlayableDirector animationDirector;
        [SerializeField] protected SearchTargetController searchTargetController;
        private RaycastHit[] _results;


        private void Awake()
        {
            // Hit buffer reused by BoxCastNonAlloc. Only the hit count is used, so at most 10
            // stoppers are seen per cast.
            _results = new RaycastHit[10];
            if (searchTargetController != null)
            {
                // The cart starts with hatred cleared, so it draws no attention until a press
                // enables it.
                searchTargetController.InitSearchTargets(transform, SearchDetectorUserType.Unknown);
                searchTargetController.ClearAndCloseHatred();
            }
        }

        protected virtual void Update()
        {
            var deltaTime = Time.deltaTime;
            // After each accepted press, hatred stays on for soundTargetDuration seconds, about 30
            // frames at 60 fps for 0.5 s. After that it is disabled again on every frame.
            if (soundTargetDuration<=0)
            {
                if (searchTargetController != null)
                {
                    searchTargetController.EnableHatred(false);
                }
            }
            else
            {
                soundTargetDuration -= deltaTime;
            }

            if (_accelerateRemainTime > 0)
            {
                // With accelerationSpeed 5 and accelerationTime 0.5, one uninterrupted window adds
                // about 2.5 to velocity before friction and the cap.
                _velocity += deltaTime * accelerationSpeed *
                             (_direction is Direction.Forward ? 1 : -1);
                _accelerateRemainTime -= deltaTime;
            }

            var speed = Mathf.Abs(_velocity);
            var slowDown = deltaTime * slowDownSpeed;
            // Friction removes slowDownSpeed per second from the magnitude and snaps it to zero
            // instead of letting it change sign. With slowDownSpeed 1 and a 0.02 s frame, a speed
            // of 0.01 becomes 0.
            if (speed < slowDown)
            {
                speed = 0;
            }
            else
            {
                speed -= slowDown;
            }

            _velocity = Mathf.Sign(_velocity) * speed;
            // The cap applies after friction, so the speed never exceeds _maxSpeed (3 by default)
            // in either direction.
            if (Mathf.Abs(_velocity) > _maxSpeed)
            {
                _velocity = Mathf.Sign(_velocity) * _maxSpeed;
            }

            // A resting cart skips the cast and the repositioning entirely, so its transform
            // changes only while it moves or through OnValidate.
            if (_velocity == 0)
            {
                return;
            }

            // The cast follows the direction of travel, so a cart moving backwards checks the
            // space behind it.
            var direction = Mathf.Sign(_velocity) * transform.forward;
            var startPosition = transform.position;
            var orientation = transform.rotation;

            // Sweeps the collider's box 0.5 units ahead, starting from the cart position offset by
            // the collider centre, against the stopper layers only.
            var numHits = Physics.BoxCastNonAlloc(
                startPosition + collier.center,
                collier.size / 2, direction,
                _results,
                orientation,
                distance: 0.5f,
                layerMask: stopperLayerMask.value);

            _gizmosInfo.start = startPosition + collier.center;
            _gizmosInfo.end = startPosition + collier.center + (direction * 0.5f);
            _gizmosInfo.size = collier.size;
            _gizmosInfo.rotation = orientation;

            var shouldStop = false;
            var stopperType = RailCartStopperType.Obstacle;

            if (numHits > 0)
            {
                shouldStop = true;
            }


            // Tests the distance the cart would reach this frame. A turnout match replaces the
            // obstacle type when both happen at once.
            if (CheckShouldStop(distanceProgress + (_velocity * Time.deltaTime)))
            {
                shouldStop = true;
                stopperType = RailCartStopperType.Turnout;
            }

            // Stopping zeroes velocity and acceleration and returns before moving. Because the
            // next frame returns early at zero velocity, each stop starts its bubble talk once,
            // until another press moves the cart.
            if (shouldStop)
            {
                Debug.Log("BeStopped");
                _velocity = 0f;
                _accelerateRemainTime = 0f;
                switch (stopperType)
                {
                    case RailCartStopperType.Obstacle:
                        DialogueService.CheckAndStartYarnBubbleTalk(
                            BubbleTalkTriggerType.Interact,
                            obstacleCollisionBubbleTerm);
                        return;
                    case RailCartStopperType.Turnout:
                        DialogueService.CheckAndStartYarnBubbleTalk(
                            BubbleTalkTriggerType.Interact,
                            turnoutCollisionBubbleTerm);
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            distanceProgress += _velocity * Time.deltaTime;

            var path = currentPath.path;
            // Clamping does not zero velocity; at either end the cart rests against the limit
            // until friction brings it to rest.
            distanceProgress = Mathf.Clamp(distanceProgress, minDistance, path.length);
            UpdatePositionByDistance(distanceProgress);
        }


        private void OnDestroy()
        {
            if (_active)
            {
                SetActive(false);
            }
        }


        public bool Available => true;

        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }


        #region ICarrier

        public Transform GetAnchor(MemberType memberType, bool isPartner = false)
        {
            // Any member type other than Anling or Cody gets a null anchor.
            return memberType switch
            {
                MemberType.Anling => isPartner ? anchorPartnerAnling : anchorMainAnling,
                MemberType.Cody => isPartner ? anchorPartnerCody : anchorMainCody,
                _ => null,
            };
        }

        /// <summary>
        /// World pose where riders are placed when they get off, read from anchor_off at call time.
        /// </summary>
        public (Vector3 position, Quaternion rotation) OffAnchor
            => new(
                anchor_off.position,
                anchor_off.rotation);


        public Transform Transform => transform;

        public bool WithUser => _carrierUsers.Count > 0;

        public float CurrentDistance => distanceProgress;

        public PathCreator CurrentPath
        {
            get
            {
                if (currentPath == null)
                {
                    return null;
                }

                return currentPath;
            }
        }

        public List<ICarrierUser> CarrierUsers => _carrierUsers;

        private readonly List<ICarrierUser> _carrierUsers = new List<ICarrierUser>();

        #endregion

        private void OnValidate()
        {
            if (useDebugProgress)
            {
                if (currentPath == null || currentPath.path == null)
                {
                    return;
                }

                // The debug slider maps 0 to 1 onto the path length, e.g. 0.5 on a path 40 long
                // gives 20, which is then raised to at least minDistance.
                distanceProgress = Mathf.Clamp(progress * currentPath.path.length, minDistance, currentPath.path.length);
                UpdatePositionByDistance(distanceProgress);
            }
        }

        /// <summary>
        /// Input is clamped to 0 to 1 first, so 1.2 acts as 1. Only the distance is stored; the
        /// transform moves on the next Update in which velocity is non-zero.
        /// </summary>
        public void SetRailCartPosByProgress(float progress)
        {
            progress = Mathf.Clamp(progress, 0, 1);
            this.distanceProgress = Mathf.Clamp(progress * currentPath.path.length, minDistance, currentPath.path.length);
        }


        /// <summary>
        /// Subscribes or unsubscribes both page handlers. Each true must be matched by a false,
        /// which OnPlayerExit and OnDestroy provide.
        /// </summary>
        public void SetActive(bool active)
        {
            _active = active;
            if (active)
            {
                PlayerInputSystem.PlayerInput.UI.PageLeft.performed+=OnQteInputLeft;
                PlayerInputSystem.PlayerInput.UI.PageRight.performed+=OnQteInputRight;
            }
            else
            {
                PlayerInputSystem.PlayerInput.UI.PageLeft.performed-=OnQteInputLeft;
                PlayerInputSystem.PlayerInput.UI.PageRight.performed-=OnQteInputRight;
            }
        }

        /// <summary>
        /// Each user must be an IPlayer, and a timeline track must exist with the name "Main" or
        /// "Partner" followed by the member type, e.g. "MainAnling". Otherwise the cast or First
        /// throws before the timeline plays. The input window opens right away, so the first press
        /// needs no wait signal.
        /// </summary>
        public virtual void OnPlayersEnter(IEnumerable<ICarrierUser> players)
        {
            var users = players as ICarrierUser[] ?? players.ToArray();
            _carrierUsers.AddRange(users);

            var tutorialType = requireInputLeft
                ? HUD_Tutorial.TutorialType.RailCartLeft
                : HUD_Tutorial.TutorialType.RailCartRight;
            if (HUD_Tutorial.Instance != null)
            {
                HUD_Tutorial.Instance.Show(tutorialType);
            }

            SetActive(true);
            foreach (var user in users)
            {
                var player = (Undying.GameCharacter.Player.IPlayer)user;
                var type = player is IMainPlayer ? "Main" : "Partner";
                var track =
                    ((TimelineAsset)animationDirector.playableAsset).GetOutputTracks()
                    .First(x => x.name == $"{type}{player.GetMemberType()}");
                animationDirector.SetGenericBinding(track, player.Animator);
            }

            animationDirector.Play();
            _inputWindowOpen = true;
        }

        /// <summary>
        /// Removes all riders at once and undoes everything entry set up. requireInputLeft keeps
        /// its value, so the next ride continues the alternation from where this one stopped.
        /// </summary>
        public virtual void OnPlayerExit()
        {
            _carrierUsers.Clear();
            global::Screen_Transition.Instance.ExitDark();
            HUD_Tutorial.Instance.Close();
            SetActive(false);
            animationDirector.Stop();
        }


        public void SwitchDirection()
        {
            if (_direction is Direction.Forward)
            {
                _direction = Direction.Backward;
            }
            else if (_direction is Direction.Backward)
            {
                _direction = Direction.Forward;
            }
        }

        [Header("SwitchDirection")]
        private bool requireInputLeft = true;

        public void OnWaitInputSignal()
        {
            // Freezes the timeline at this signal until an accepted press sets the root playable's
            // speed back to 1.
            animationDirector.playableGraph.GetRootPlayable(0).SetSpeed(0);
            _inputWindowOpen = true;
            var tutorialType = requireInputLeft
                ? HUD_Tutorial.TutorialType.RailCartLeft
                : HUD_Tutorial.TutorialType.RailCartRight;
            HUD_Tutorial.Instance.Show(tutorialType);
        }

        /// <summary>
        /// Hook for subclasses to stop the cart before it reaches a given distance; this base class
        /// never stops it.
        /// </summary>
        protected virtual bool CheckShouldStop(float targetPoint)
        {
            return false;
        }

        #region input event handler

        private void OnQteInputLeft(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            HandleQteInput(QTEInputType.Left);
        }

        private void OnQteInputRight(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            HandleQteInput(QTEInputType.Right);
        }

        #endregion

        [Header("Input")] [SerializeField] private float inputInterval = 0.5f;
        [SerializeField] protected float soundTargetDuration = 0.5f;

        /// <summary>
        /// Outcome types of HandleQteInput: success, or a failure because the window was closed or
        /// the wrong side was pressed.
        /// </summary>
        public class HandleQTEResult
        {
        }

        public class HandleQTESuccess : HandleQTEResult
        {
        }

        public class HandleQTEFailure : HandleQTEResult
        {
        }

        public class TimerNotReach : HandleQTEFailure
        {
            public override string ToString() => nameof(TimerNotReach);
        }

        public class WrongQTEInputType : HandleQTEFailure
        {
            public QTEInputType NeedInputType;
            public QTEInputType CurrentInputType;

            public WrongQTEInputType(QTEInputType needInputType, QTEInputType currentInputType)
            {
                NeedInputType = needInputType;
                CurrentInputType = currentInputType;
            }

            public override string ToString()
                => $"WrongQTEInputType,NeedInputType:{NeedInputType} CurrentInputType:{CurrentInputType}";
        }

        private bool _inputWindowOpen;


        [Serializable]
        public struct GizmosInfo
        {
            public Vector3 start;
            public Vector3 end;
            public Vector3 size;
            public Quaternion rotation;
        }

        private GizmosInfo _gizmosInfo;

        private Animator _playerAnimator_01;
        private AnimatorStateInfo _state;

        /// <summary>
        /// Example: while left is required, a Right press returns WrongQTEInputType(Left, Right)
        /// and changes nothing. A Left press flips the requirement to right, starts acceleration,
        /// plays Cart_Move2, keeps hatred on for 0.5 s, switches the tutorial to RailCartNull,
        /// resumes the timeline and closes the window.
        /// </summary>
        private HandleQTEResult HandleQteInput(QTEInputType inputType)
        {
            if (!_inputWindowOpen)
            {
                return new TimerNotReach();
            }

            if ((requireInputLeft && inputType == QTEInputType.Right) ||
                (!requireInputLeft && inputType == QTEInputType.Left))
            {
                return new WrongQTEInputType(requireInputLeft ? QTEInputType.Left : QTEInputType.Right, inputType);
            }

            // Flipping before the sound branch means the branch tests the side just pressed, not
            // the next one.
            requireInputLeft = !requireInputLeft;

            SpeedUp();

            if (inputType == QTEInputType.Right)
            {
                SoundService.PlaySFX3DOneShot("event:/SFXV2/CharPlayerInteract/Cart_Move1", transform.position);
                if (searchTargetController != null)
                {
                    searchTargetController.EnableHatred(true);
                    searchTargetController.RefreshHatred();
                }

                soundTargetDuration = 0.5f;
            }
            else
            {
                SoundService.PlaySFX3DOneShot("event:/SFXV2/CharPlayerInteract/Cart_Move2", transform.position);
                if (searchTargetController != null)
                {
                    searchTargetController.EnableHatred(true);
                    searchTargetController.RefreshHatred();
                }

                soundTargetDuration = 0.5f;
            }

            HUD_Tutorial.Instance.Show(HUD_Tutorial.TutorialType.RailCartNull);
            animationDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);
            // The window stays closed until OnWaitInputSignal reopens it, so rapid presses between
            // signals return TimerNotReach.
            _inputWindowOpen = false;
            return new HandleQTESuccess();
        }

        private void OnDrawGizmosSelected()
        {
        }


        /// <summary>
        /// Places the cart by normalized path time instead of distance, then moves the cabin after
        /// it.
        /// </summary>
        private void UpdatePositionByTime(float p)
        {
            var path = currentPath.path;
            transform.SetPositionAndRotation(
                path.GetPointAtTime(p, EndOfPathInstruction.Stop),
                path.GetRotation(p, EndOfPathInstruction.Stop));

            if (cabin != null)
            {
                cabin.UpdatePositionAndRotation();
            }
        }

        /// <summary>
        /// Position comes from the argument but rotation comes from distanceProgress, so they agree
        /// only when callers pass distanceProgress, as both callers here do.
        /// </summary>
        protected void UpdatePositionByDistance(float distance)
        {
            var path = currentPath.path;
            transform.SetPositionAndRotation(
                path.GetPointAtDistance(distance, EndOfPathInstruction.Stop),
                path.GetRotationAtDistance(distanceProgress, EndOfPathInstruction.Stop));

            if (cabin != null)
            {
                cabin.UpdatePositionAndRotation();
            }
        }


        private void SpeedUp()
        {
            _accelerateRemainTime = accelerationTime;
        }

        public enum QTEInputType
        {
            Left,
            Right,
        }
    }
}
