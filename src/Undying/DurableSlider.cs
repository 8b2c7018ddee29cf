/*
 * Drives a 3D bar through material properties on two sprite renderers: _SliderValue for the fill,
 * _Alpha for fading and _DefaultScale for size. Each frame, Update fades the alpha toward 1 or 0
 * according to CheckShow. When a decrease is pending, Update also drains the fill linearly at
 * DeltaSpeed until it reaches targetValue. A decrease starts in SetValue, which plays a change
 * animation. The drain waits until ChangeCallBack sets changeBeginDone, and once the target is
 * reached ChangeEnd plays the matching change-back animation. Enemy or normal variants of each
 * animation are picked from the linked NPCController's friendship level, which is rechecked every
 * frame.
 */
using UnityEngine;


namespace Undying
{
    public class DurableSlider : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer bgRenderer;
        [SerializeField] private SpriteRenderer fillRenderer;
        
        private Animator animator;
        /// <summary>
        /// True while the fill is draining toward targetValue. ChangeCallBack sets it, and Update
        /// clears it once the target is reached.
        /// </summary>
        private bool changeBeginDone;
        /// <summary>
        /// Destination of the fill, always clamped to 0..1 by SetValue.
        /// </summary>
        private float targetValue;

        private static readonly int AlphaId = Shader.PropertyToID("_Alpha");

        private float Alpha
        {
            get
            {
                // Renderer.material creates a per-renderer material instance, so the property
                // getters and setters skip it outside play mode; here the getter reports 0.
                if (!Application.isPlaying)
                {
                    return 0;
                }

                return fillRenderer.material.GetFloat(AlphaId);
            }
            set
            {
                if (!Application.isPlaying)
                {
                    return;
                }

                // Both renderers get the same clamped alpha, so the background and the fill fade
                // together.
                var val = Mathf.Clamp(value, 0f, 1f);
                fillRenderer.material.SetFloat(AlphaId, val);
                bgRenderer.material.SetFloat(AlphaId, val);
                fillRenderer.material.GetFloat(AlphaId);
            }
        }

        private float Value
        {
            get { return (fillRenderer.material.GetFloat("_SliderValue")); }
            set
            {
                if (!Application.isPlaying)
                {
                    return;
                }

                fillRenderer.material.SetFloat("_SliderValue", value);
            }
        }

        public Vector3 Scale
        {
            set
            {
                if (!Application.isPlaying)
                {
                    return;
                }

                // The shader takes a Vector4, so w is fixed at 1.
                var scale = new Vector4(value.x, value.y, value.z, 1);
                bgRenderer.material.SetVector("_DefaultScale", scale);
                fillRenderer.material.SetVector("_DefaultScale", scale);
            }
        }

        public float DeltaSpeed { get; set; }
        public float ShowSpeed { get; set; }
        public float ShowDistance { get; set; }

        public DurableSliderShowType ShowType { get; set; }
        public bool ManualShow { get; set; }

        public bool ShowWhileChange { get; set; }

        public float TimeWhileChange { get; set; }

        public NPCController CharacterController;


        private bool isEnemy;


        private void Awake()
        {
            animator = GetComponent<Animator>();
            changeBeginDone = false;
            Alpha = 0;
        }

        /// <summary>
        /// Counts down every frame from TimeWhileChange after each animated decrease. While it is
        /// positive, Manual mode keeps the bar visible.
        /// </summary>
        private float timeWhileChangeCounter;

        private void Update()
        {
            timeWhileChangeCounter -= Time.deltaTime;

            // An empty fill resets alpha to 0 each frame, but the fade-in below can still raise it
            // slightly in the same frame. With ShowSpeed 5 and deltaTime 0.02, alpha sits at about
            // 0.1.
            if (Value == 0)
            {
                Alpha = 0;
            }

            if (CheckShow())
            {
                // Lerping toward 1 gives an ease-out fade, and above 0.9 it snaps to 1 so it
                // finishes. With a lerp factor of 0.1 per frame, alpha goes 0, 0.1, 0.19, 0.271
                // and so on.
                if (Alpha < 0.9f)
                {
                    Alpha = Mathf.Lerp(Alpha, 1, Time.deltaTime * ShowSpeed);
                }
                else
                {
                    Alpha = 1;
                }
            }
            else
            {
                // Mirror of the fade-in: alpha eases toward 0 and snaps to 0 once it drops to 0.1
                // or below.
                if (Alpha > 0.1f)
                {
                    Alpha = Mathf.Lerp(Alpha, 0, Time.deltaTime * ShowSpeed);
                }
                else
                {
                    Alpha = 0;
                }
            }

            if (changeBeginDone)
            {
                // The drain is linear in time. For example, DeltaSpeed 0.5 empties a full bar in 2
                // seconds.
                Value = Value - Time.deltaTime * DeltaSpeed;

                // Any overshoot past the target is corrected here before the change-back animation
                // is played.
                if (Value < targetValue)
                {
                    Value = targetValue;
                    changeBeginDone = false;
                    ChangeEnd();
                }
            }

            if (CheckFriendshipLvChanged())
            {
                // A friendship level of 0 selects the enemy animation set.
                SetIsEnemy(CharacterController.Actor._friendshipLv == 0);
            }
        }

        /// <summary>
        /// Without a controller this returns false, so isEnemy stays at its default of false.
        /// </summary>
        private bool CheckFriendshipLvChanged()
        {
            if (CharacterController == null)
            {
                return false;
            }

            var nowIsEnemy = CharacterController.Actor._friendshipLv == 0;
            if (isEnemy != nowIsEnemy)
            {
                return true;
            }

            return false;
        }

        public void SetIsEnemy(bool value)
        {
            isEnemy = value;
            if (isEnemy)
            {
                animator.Play("SliderDefault_Enemy");
            }
            else
            {
                animator.Play("SliderDefault");
            }
        }

        /// <summary>
        /// 设置值，并尝试播放变化动画
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(float value, bool playAnim = true)
        {
            targetValue = Mathf.Clamp(value, 0f, 1f);
            // Increases and non-animated calls apply at once; only an animated decrease restarts
            // the change timer and plays the change animation. With Value 0.8, SetValue(0.5)
            // animates, while SetValue(0.9) or SetValue(0.5, false) jumps straight to the new
            // value.
            if (targetValue > Value || !playAnim)
            {
                Value = targetValue;
                return;
            }

            timeWhileChangeCounter = TimeWhileChange;
            ChangeBegin();
        }

        private void ChangeBegin()
        {
            // The Animator is re-fetched if it is missing, and without one the animation step is
            // silently skipped.
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            if (animator == null)
            {
                return;
            }


            if (isEnemy)
            {
                animator.Play("SliderChange_Enemy");
            }
            else
            {
                animator.Play("SliderChange");
            }
        }

        /// <summary>
        /// Uses the same Animator fallback as ChangeBegin and plays the change-back state for the
        /// current enemy flag.
        /// </summary>
        private void ChangeEnd()
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            if (animator == null)
            {
                return;
            }


            if (isEnemy)
            {
                animator.Play("SliderChangeBack_Enemy");
            }
            else
            {
                animator.Play("SliderChangeBack");
            }
        }

        private bool CheckShow()
        {
            // Auto mode shows the bar purely by distance to the main player. Manual mode shows it
            // for TimeWhileChange seconds after a decrease and then follows ManualShow. Any other
            // value keeps the bar hidden.
            switch (ShowType)
            {
                case DurableSliderShowType.Auto:
                    return CheckMainPlayerIsNear();
                case DurableSliderShowType.Manual:
                    if (timeWhileChangeCounter > 0)
                    {
                        return true;
                    }

                    return CheckManualShow();
                default:
                    return false;
            }
        }

        private bool CheckMainPlayerIsNear()
        {
            var player = Service.CharacterService.GetMainPlayer();
            if (player == null)
            {
                return false;
            }

            // This is the full 3D distance, and the comparison is strict, so a player at exactly
            // ShowDistance does not reveal the bar.
            var distance = (player.GetTransform().position - transform.position).magnitude;
            return distance < ShowDistance;
        }

        private bool CheckManualShow()
        {
            return ManualShow;
        }


        /// <summary>
        /// This is the only place changeBeginDone becomes true, so the drain in Update waits for
        /// this call.
        /// </summary>
        private void ChangeCallBack()
        {
            changeBeginDone = true;
        }

        /// <summary>
        /// Steps the fill down by 0.25 and wraps to full once the result would be negative: 1,
        /// 0.75, 0.5, 0.25, 0, 1. Unlike SetValue, it does not restart the change timer.
        /// </summary>
        public void SetValueTest()
        {
            targetValue = Value - 0.25f;
            if (targetValue < 0)
            {
                targetValue = 1f;
            }

            if (targetValue > Value)
            {
                Value = targetValue;
            }
            else
            {
                ChangeBegin();
            }
        }
    }
}
