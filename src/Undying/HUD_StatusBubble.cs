/*
 * Shows a bubble of low-attribute icons over the Anling or Cody and keeps it following them on
 * screen. Awake publishes the object as Instance and installs the UIService callbacks that choose
 * between this bubble and a touch-head CodyTip. Show marks which icons to display and starts a
 * timer. Update repositions the bubble every frame while a target is set and plays the hide
 * animation after three seconds. FixedUpdate hides the bubble at once whenever a CodyTip is
 * showing.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    public class HUD_StatusBubble : HUDBase
    {
        public static HUD_StatusBubble Instance;
        
        [SerializeField] private GameObject[] lowHpIcon;
        [SerializeField] private GameObject[] hungerIcon;
        [SerializeField] private GameObject[] thirstyIcon;
        [SerializeField] private GameObject[] sickIcon;
        
        [SerializeField] private GameObject moodIcon;
        [SerializeField] private GameObject loveIcon;

        [SerializeField] private Vector3 worldOffset = new Vector3(0, 1.5f, 0); // 世界坐标偏移量
        /// <summary>
        /// Used instead of worldOffset while the take-care-partner state is active.
        /// </summary>
        [SerializeField] private Vector3 worldOffsetWhenTakeCare = new Vector3(0, 1, 0); // 世界坐标偏移量

        [SerializeField] private Animator animator;
        [SerializeField] private Transform bubbleRoot;
        [SerializeField] private CanvasScaler canvasScaler;

        private float timer;
        /// <summary>
        /// Seconds after Show before Update starts the hide animation.
        /// </summary>
        private float duration = 3; // 显示气泡的总时间
        private Transform trackTarget;

        /// <summary>
        /// Set by Show and cleared by Hide; the timer and the CodyTip check run only while it is
        /// true.
        /// </summary>
        public bool show = false;
        private RectTransform rectTrans;

        private void Awake()
        {
            Instance = this;
            RegisterServiceImpl();
            // The bubble starts hidden until Show activates it.
            bubbleRoot.gameObject.SetActive(false);
            rectTrans = GetComponent<RectTransform>();
        }

        private void Start() 
        {
            show = false;
        }
        
        private void Update()
        {
            // 动态更新气泡位置（屏幕坐标跟踪世界坐标）
            if (trackTarget != null)
            {
                if (TakeCarePartnerSystem.CheckInTakeCarePartnerState())
                {
                    SyncPosition(trackTarget.transform.position,worldOffsetWhenTakeCare);
                }
                else
                {
                    SyncPosition(trackTarget.transform.position,worldOffset);
                }
            }

            if (!show)
            {
                return;
            }

            // 计时隐藏气泡
            timer += Time.deltaTime;
            // Hide waits until the animator is in the Showed state, so if the show animation is
            // still playing the check repeats on later frames.
            if (timer > duration)
            {
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Showed"))
                {
                    Hide(false);
                }
            }
        }

        private void FixedUpdate()
        {
            // A CodyTip takes precedence, so the bubble jumps straight to its Hidden state.
            if (HUD_CodyTip.Instance.IsShowing && show)
            {
                Hide(true);
            }
        }

        private void RegisterServiceImpl()
        {
            // For the Anling, low attributes open this bubble; otherwise a touch-head CodyTip is
            // shown instead.
            UIService.ShowAnlingStatusBubbleImpl = () =>
            {
                var lows = CharacterAttributeSystem.Instance.GetLowAttributes(MemberType.Anling);
                var trans = CharacterService.GetAnling().GetTransform();
                if (lows != null && lows.Count > 0)
                {
                    Show(lows, trans);
                }
                else
                {
                    HUD_CodyTip.Instance.Show(CodyTip.TouchHead,trans);
                }
            };
            
            // For Cody it works the same way, but with no low attributes the touch-head tip
            // appears only when touchHead is true.
            UIService.ShowCodyStatusBubbleImpl = (touchHead) =>
            {
                var lows = CharacterAttributeSystem.Instance.GetLowAttributes(MemberType.Cody);
                var trans = CharacterService.GetCody().GetTransform();
                if (lows != null && lows.Count > 0)
                {
                    Show(lows, trans);
                }
                else
                {
                    if (touchHead)
                        HUD_CodyTip.Instance.Show(CodyTip.TouchHead,trans);    
                }
            };
        }

        public void Show(List<AttributeState> states, Transform target)
        {
            // Tracking and the timer restart on every call, even while a bubble is already
            // showing.
            trackTarget = target;
            timer = 0f;
            show = true;

            HideAllIcon();
            
            // With an empty list, every icon stays hidden and the bubble root is neither activated
            // nor animated.
            if (states.Count > 0)
            {
                for (int i = 0; i < states.Count; i++)
                {
                    string selectedEventId;
                    GameObject icon = GetIcon(states[i],out selectedEventId);
                    icon.gameObject.SetActive(true);

                    // Optional Up and Down children mark the trend; Down shows only when the state
                    // is not also up.
                    Transform up = icon.transform.Find("Up");
                    if (up != null)
                    {
                        up.gameObject.SetActive(states[i].up);
                    }
                    Transform down = icon.transform.Find("Down");
                    if (down != null)
                    {
                        down.gameObject.SetActive(!states[i].up && states[i].down);
                    }
                }
            
                bubbleRoot.gameObject.SetActive(true);
                animator.Play("Show");
            }
        }

        private void Hide(bool immediately)
        {
            if (!immediately)
            {
                animator.Play("Hide");
            }
            else
            {
                animator.Play("Hidden");
            }
            show = false;
        }

        // 隐藏所有图标
        private void HideAllIcon()
        {
            // Each icon array must hold at least three entries, one per severity level.
            for (int i = 0; i < 3; i++)
            {
                lowHpIcon[i].gameObject.SetActive(false);
                hungerIcon[i].gameObject.SetActive(false);
                thirstyIcon[i].gameObject.SetActive(false);
                sickIcon[i].gameObject.SetActive(false);
            }
            loveIcon.SetActive(false);
            moodIcon.SetActive(false);
        }
        
        // 根据状态属性获取图标
        private GameObject GetIcon(AttributeState state,out string voiceEventId)
        {
            GameObject[] icons = null;
            voiceEventId = string.Empty;
            var voiceSB = new StringBuilder();
            // Pressure returns the single mood icon and skips the severity choice. Health has no
            // voice line, and unknown types fall back to the HP icons.
            switch (state.attributeType)
            {
                case "Hp":
                    icons = lowHpIcon;
                    voiceSB.Append("event:/VO/Cody/Gameplay/hurt_0");
                    break;
                case "Hunger":
                    icons = hungerIcon;
                    voiceSB.Append("event:/VO/Cody/Gameplay/hungry_0");
                    break;
                case "Thirsty":
                    icons = thirstyIcon;
                    voiceSB.Append("event:/VO/Cody/Gameplay/thirsty_0");
                    break;
                case "Health":
                    icons = sickIcon;
                    break;
                case "Pressure":
                    return moodIcon;
                default:
                    icons = lowHpIcon;
                    break;
            }

            // The severity index comes from the current value: 20 or less gives 0, up to 50 gives
            // 1, and above 50 gives 2. A hunger value of 35 picks hungerIcon[1] and builds the id
            // event:/VO/Cody/Gameplay/hungry_02.
            int count = 0;
            if (state.currentValue <= 20)
            {
                count = 0;
                voiceSB.Append((count + 1));
            }
            else if (state.currentValue <= 50)
            {
                count = 1;
                voiceSB.Append((count + 1));
            }
            else
            {
                count = 2;
                voiceSB.Append((count + 1));
            }

            voiceEventId = voiceSB.ToString();

            return icons[count];
        }
        
        private void SyncPosition(Vector3 worldPosition,Vector3 offset)
        {
            // Positioning runs only while a partner player exists, though the position itself
            // comes from the tracked target.
            var player = CharacterService.GetPartnerPlayer();
            // 世界坐标转屏幕坐标（相机可能移动需要实时更新）
            if (player != null)
            {
                Vector3 target = worldPosition + offset;
                var viewportPos = UIService.CameraCache.WorldToViewportPoint(target);
                // For a point behind the camera, x and y are negated, which moves a mid-screen
                // value such as 0.5 to -0.5 and so outside the on-screen range.
                if(viewportPos.z<0)
                {
                    viewportPos.x = -viewportPos.x;
                    viewportPos.y = -viewportPos.y;
                }
                // A point within 10% of any edge, or beyond it, counts as off screen, and the
                // bubble is parented to the partner's role UI rect at its origin. Otherwise it is
                // parented under the dialogue bubble and placed at the converted UI point.
                if (viewportPos.x <= 0.1f || viewportPos.x >= 0.9f || viewportPos.y <= 0.1f || viewportPos.y >= 0.9f)
                {
                    //如果人物不在屏幕里 塞进安灵头顶ui
                    var rect = UIService.GetRoleUIPartnerRect();
                    rectTrans.transform.SetParent(rect.transform);
                    rectTrans.transform.localPosition = Vector3.zero;
                }
                else
                {
                    
                    rectTrans.transform.SetParent(Hud_DialogueBubble.Instance.transform);
                    rectTrans.anchoredPosition = UIService.WorldToUIPoint(worldPosition + offset);
                }
            }
        }
    }
}
