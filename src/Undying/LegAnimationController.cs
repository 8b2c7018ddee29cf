/*
 * Drives leg locomotion blend values from how the object actually moved. Each OnUpdate compares
 * the position with the previous call and projects the movement direction onto the parent's
 * forward and right axes. It scales that by speed and smooths it into the animator floats
 * D_Vertical and D_Horizontal. It also eases animator layer 1's weight toward a value given to
 * SetWeight. OnUpdate is not a Unity message, so another component must call it each frame; Start
 * caches the Animator it uses.
 */
using UnityEngine;

namespace Undying
{
    public class LegAnimationController : MonoBehaviour
    {
        [Header("Para")]
        [Header("每帧距离")]
        [SerializeField] float animaBindDis = 1.8f;
        Animator _animator;
        Vector3 _lastPos;
        Vector3 _lastRotation;
        [Header("动画渐变速度")]
        [SerializeField] float _acc = 10f;
        [Header("可监控")]
        float _debugSpeed;
        public float _horizontal;
        public float _vertical;
        float targetWeight;
        float currentWeight;
        // Start is called before the first frame update
        void Start()
        {
            _animator = GetComponent<Animator>();
            // Layer 1's weight is read only if that layer exists; otherwise both weights start at
            // 0.
            if (_animator.layerCount > 1)
            {
                currentWeight = targetWeight = _animator.GetLayerWeight(1);

            }
        }

        public void OnUpdate()
        {
            BlendWalk(Time.deltaTime);
            ChangeWeight();
        }
        void BlendWalk(float deltaTime)
        {

            if (_animator == null)
            {
                return;
            }
            // The parent's axes define forward and right, so without a parent nothing is updated.
            if (transform.parent == null)
            {
                return;

            }
            // _lastPos starts at zero, so the first call measures movement from the world origin.
            var deltaPos = transform.position - _lastPos;
            _lastPos = transform.position;
            var localTargetPos = deltaPos.normalized;
            var playerForward = transform.forward;
            // Each angle (0..180 degrees) becomes (angle − 90) / 90 and is then negated. Moving
            // along the parent's forward gives vertical 1, along right gives horizontal 1, and a
            // perpendicular direction gives 0.
            float angel = Vector3.Angle(localTargetPos, transform.parent.forward);
            float angel1 = Vector3.Angle(localTargetPos, transform.parent.right);
            float mapAngel = angel;
            if (angel < 90)
            {
                mapAngel -= 90;
                mapAngel /= 90;
            }
            else if (angel > 90)
            {
                mapAngel -= 90;
                mapAngel /= 90;
            }

            float mapAngel1 = angel1;
            if (angel1 < 90)
            {
                mapAngel1 -= 90;
                mapAngel1 /= 90;
            }
            else
            {
                mapAngel1 -= 90;
                mapAngel1 /= 90;
            }

            if (angel == 90)
            {
                mapAngel = 0;
            }
            if (angel1 == 90)
            {
                mapAngel1 = 0;
            }
            mapAngel = -mapAngel;
            mapAngel1 = -mapAngel1;
            _debugSpeed = deltaPos.magnitude;
            // A frame time under 0.0001 s is raised to that value before it is inverted into
            // frames per second.
            var speed = Time.deltaTime < 0.0001f ? 0.0001f : deltaTime;
            var framesPerSecond = 1f / speed;
            _debugSpeed = _debugSpeed * framesPerSecond / animaBindDis;
            _debugSpeed = Mathf.Clamp(_debugSpeed, 0, 1f);
            // Only the direction is kept here. Moving diagonally forward-right gives (0.5, 0,
            // 0.5), which becomes about (0.71, 0, 0.71) before it is scaled by speed.
            var output = new Vector3(mapAngel, 0, mapAngel1).normalized;//计算输出值的结果
            _vertical = Mathf.Lerp(_vertical, output.x * _debugSpeed, deltaTime * _acc);
            _horizontal = Mathf.Lerp(_horizontal, output.z * _debugSpeed, deltaTime * _acc);
            _vertical = Mathf.Clamp(_vertical, -1, 1);
            _horizontal = Mathf.Clamp(_horizontal, -1, 1);
            // If yaw changed by at least one degree since the last call while the object barely
            // moved, vertical snaps to ±0.25 so the legs step while turning in place.
            var playerEuler = transform.rotation.eulerAngles - _lastRotation;
            if (playerEuler.y >= 1 || playerEuler.y <= -1)
            {
                if (localTargetPos.magnitude <= 0.1f)
                {
                    _vertical = _vertical < 0 ? -0.25f : 0.25f;
                }
            }
            _lastRotation = transform.rotation.eulerAngles;

            _animator.SetFloat("D_Vertical", _vertical);
            _animator.SetFloat("D_Horizontal", _horizontal);

        }

        public void SetWeight(float _targetWeight)
        {
            targetWeight = _targetWeight;
        }
        /// <summary>
        /// Moves the layer 1 weight toward the target at 3 per second, so going from 0 to 1 takes
        /// about a third of a second.
        /// </summary>
        void ChangeWeight()
        {
            if (targetWeight != currentWeight)
            {
                currentWeight = Mathf.MoveTowards(currentWeight, targetWeight, Time.deltaTime * 3);
                _animator.SetLayerWeight(1, currentWeight);
            }
        }
    }


}
