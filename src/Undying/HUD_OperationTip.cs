/*
 * Each frame, reads up to four interaction options from the interact system and fills one option
 * widget per slot with a button sprite, a description and an enabled state. It then places the tip
 * over the focused object, or over the main player, in UI space. Button sprites are cached per
 * ButtonDefine, and the cache is emptied when the input device changes or when the input service
 * invokes the callback assigned in Start. A requirement panel, a collector progress line and a
 * sneaking label are shown or hidden alongside the options. The option widgets shift by
 * adjustDistance whenever that panel appears or disappears.
 */
using System;
using System.Collections.Generic;
using UnityAtomsCustom;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Undying
{
    /// <summary>
    /// Registered as a device listener in Start and unregistered in OnDestroy, so
    /// OnSwitchInputDevice is only called while this object exists.
    /// </summary>
    public class HUD_OperationTip : HUDBase, IInputDeviceChangeListener
    {
        [SerializeField]
        private CameraVariable mainCamera;
        [SerializeField]
        private Transform positonAnchor;
        [SerializeField]
        private Vector2 offset = new Vector2(1, 1);
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Text text_isSneaking;
        [SerializeField] 
        private Text text_CollectProgress;
        [SerializeField]
        private InteractOptionUI option1;
        [SerializeField]
        private InteractOptionUI option2;
        [SerializeField]
        private InteractOptionUI option3;
        [SerializeField]
        private InteractOptionUI option4;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private ItemRequirementPanel requirementPanel;
        [SerializeField] 
        private Vector3 adjustDistance;

        /// <summary>
        /// Tracks whether the options currently carry the panel shift, so each shift is applied
        /// once per transition rather than every frame.
        /// </summary>
        private bool lastTimeHasPanel;
        
        /// <summary>
        /// Holds the percentage part of the last progress text written, and is -1 before any
        /// progress text has been written.
        /// </summary>
        private int robotCollectProgress = -1;

        /// <summary>
        /// Seven sprites written by OnSwitchInputDevice at fixed indices 0 to 6.
        /// </summary>
        private Sprite[] _buttonSprites;

        /// <summary>
        /// The first lookup of a ButtonDefine computes its sprite, and later lookups reuse it until
        /// the dictionary is cleared.
        /// </summary>
        private Dictionary<ButtonDefine, Sprite> _actionButtonNameLookUpDic = new Dictionary<ButtonDefine, Sprite>();
        
        /// <summary>
        /// Set when the option count differs from the previous frame's count, and reset at the end
        /// of Update.
        /// </summary>
        private bool _dirty = false;
        
        /// <summary>
        /// Holds the valid options of the last frame, and its count is compared with the current
        /// option count to detect a change.
        /// </summary>
        private List<InteractOptionInstance> _optionListCache;
        
        private void Start()
        {
            // Must be allocated before InitInputDeviceListen, because OnSwitchInputDevice writes
            // into this array immediately.
            _buttonSprites = new Sprite[7];
            _optionListCache = new List<InteractOptionInstance>();
            InitInputDeviceListen();
            // Gives the input service a callback that empties the button sprite cache, and the
            // service decides when to call it.
            InputService.ClearOperationTipButtonNameCacheImpl = ClearOperationTipButtonNameCache;
            // Starts hidden, and Update raises alpha to 1 once a valid option exists.
            canvasGroup.alpha = 0;
        }

        private void InitInputDeviceListen()
        {
            // Applies the current device before registering, so the sprites are filled even if no
            // change event ever arrives.
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }
        
        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }
        
        void Update()
        {
            if (InteractSystem.Instance == null)
            {
                // With no interact system the tip is parked off-screen at y=10000, and nothing
                // else is updated this frame.
                SetPosition(new Vector3(0,10000,0));
                return;
            }

            IInteractItemProvider mainProvider = null;
            IInteractItemCollector collector = null;

            // Compares against last frame's cache before the cache is cleared below, so these two
            // steps must stay in this order.
            if (_optionListCache.Count != InteractSystem.Instance.CurrentInteractOptions.Count)
            {
                _dirty = true;
            }
                
            bool isShow = false;
            _optionListCache.Clear();
            mainProvider = null;
            // Slots 0 to 3 map to option1 to option4, and GetInteractItem returns the option
            // together with a validity flag.
            for (int i = 0; i < 4; i++)
            {
                 InteractOptionUI tempUI = null;
                 var tempData = InteractSystem.Instance.GetInteractItem(i);
                 var tempItem = tempData.Item1;
                 var tempValid = tempData.Item2;
                 switch (i)
                 {
                     case 0:
                         tempUI = option1;
                         break;
                     case 1:
                         tempUI = option2;
                         break;
                     case 2:
                         tempUI = option3;
                         break;
                     case 3:
                         tempUI = option4;
                         break;
                 }

                 // Only valid slots are shown and cached, while invalid slots hide their widget.
                 if (tempValid)
                 {
                     ShowAndFillOption(tempUI, tempItem, i);
                     isShow = true;
                     _optionListCache.Add(tempItem);
                 }
                 else
                 {
                     if (tempUI != null)
                     {
                         tempUI.SetActive(false);
                     }
                 }

                // Runs for valid and invalid slots alike, so the last slot whose item has a
                // provider decides which requirements the panel shows.
                if (tempItem.InteractItemProvider != null)
                {
                    mainProvider = tempItem.InteractItemProvider;
                }
                
                //比较特殊的是 收集者， 自身也是一个交互对象
                var tempCollector = tempItem.Provider as IInteractItemCollector;
                // As with the provider, the last slot whose collector is actively collecting wins.
                if (tempCollector != null && tempCollector.IsInteractingCollectorItem)
                {
                    collector = tempCollector;
                }
            }

            titleText.text = GetTitle();
            // The position is updated every frame, even when no option is shown.
            SetPosition(GetTrackPosition());

            if (isShow)
            {
                canvasGroup.alpha = 1;
                Color titleColor = Color.white;
                // The title is gray only when the focus is an NPC with a gray name, and white
                // otherwise.
                if (InteractSystem.Instance != null && InteractSystem.Instance.CurrentFocus != null)
                {
                    var npcController = InteractSystem.Instance.CurrentFocus as NPCController;
                    if (npcController != null && npcController.IsGrayName)
                    {
                        titleColor = Color.gray;
                    }
                }

                titleText.color = titleColor;

                if (mainProvider != null)
                {
                    // SetPosition already ran this frame, so the option shift that reacts to this
                    // panel change happens on the next frame.
                    requirementPanel.SetupPanel(mainProvider);
                }
                else
                {
                    requirementPanel.HidePanel();
                }

                //拾荒者相关收集进度文本展示
                if (collector != null)
                {
                    text_CollectProgress.gameObject.SetActive(true);
                    float maxProgress = collector.GetCollectorMaximumProgress;
                    float currProgress = collector.GetCollectorCurrentProgress;
                    int currProgressInt = (int)currProgress;
                    // Both parts are truncated, not rounded. For example, progress 2.5 with a
                    // maximum of 5 gives 2 and 50, so the text reads "(50%) 2/5".
                    int currProgressDotInt = (int)((currProgress - currProgressInt) * 100);

                    // The text is rebuilt only when the displayed content changes.
                    var progressText = $"({currProgressDotInt}%) {currProgressInt}/{maxProgress}";
                    if (progressText != text_CollectProgress.text)
                    {
                        text_CollectProgress.text = progressText;
                        robotCollectProgress = currProgressDotInt;
                    }
                }
                else
                {
                    text_CollectProgress.gameObject.SetActive(false);
                }
            }
            else
            {
                requirementPanel.HidePanel();
                text_CollectProgress.gameObject.SetActive(false);
            }
            
            var mainPlayer = CharacterService.GetMainPlayer();
            // Without a main player the sneaking label is left unchanged and the _dirty reset
            // below is skipped.
            if (mainPlayer == null)
            {
                return;
            }
            var isSneaking = mainPlayer.IsSneaking;

            // Only calls SetActive when the state actually changes.
            if (text_isSneaking.gameObject.activeSelf != isSneaking)
            {
                text_isSneaking.gameObject.SetActive(isSneaking);
            }
            
            if (_dirty)
            {
                _dirty = false;
            }
        }

        private Vector3 GetTrackPosition()
        {
            // The default lies far off-screen and is used when there is neither a focus nor a main
            // player.
            Vector3 result = new Vector3(0,10000,0);
            if (InteractSystem.Instance != null && InteractSystem.Instance.CurrentFocus != null)
            {
                result = InteractSystem.Instance.CurrentFocus.GetOperationTipPosition();
            }
            else
            {
                var mainPlayer = CharacterService.GetMainPlayer();
                if (mainPlayer != null)
                {
                    result = mainPlayer.Position;
                }
            }

            return result;
        }

        private string GetTitle()
        {
            // Assumes InteractSystem.Instance is not null, which Update checks before calling
            // this.
            return InteractSystem.Instance.GetOperationTipTitle();
        }

        private void SetPosition(Vector3 worldPosition)
        {
            Vector2 localPos;
            if (mainCamera != null && mainCamera.Value != null)
            {
                localPos = UIService.WorldToUIPoint(worldPosition);
            }
            else
            {
                // Without a camera the anchor lands at (0,10000) plus offset, which is off-screen.
                localPos = new Vector3(0, 10000, 0);
            }
            positonAnchor.localPosition = localPos + offset;
            
            /*如果之前有提示文本，但是显示时候没有，则需要将交互提示选项往下移动一下*/
            if (lastTimeHasPanel && !requirementPanel.gameObject.activeSelf)
            {
                // The panel has just hidden, so the earlier subtraction is undone.
                option1.transform.localPosition = option1.transform.localPosition + adjustDistance;
                option2.transform.localPosition = option2.transform.localPosition + adjustDistance;
                option3.transform.localPosition = option3.transform.localPosition + adjustDistance;
                option4.transform.localPosition = option4.transform.localPosition + adjustDistance;
                lastTimeHasPanel = false;
            }
            else if (!lastTimeHasPanel && requirementPanel.gameObject.activeSelf)
            {
                // The panel has just appeared, so the options shift by minus adjustDistance once,
                // until the panel hides again.
                option1.transform.localPosition = option1.transform.localPosition - adjustDistance;
                option2.transform.localPosition = option2.transform.localPosition - adjustDistance;
                option3.transform.localPosition = option3.transform.localPosition - adjustDistance;
                option4.transform.localPosition = option4.transform.localPosition - adjustDistance;
                lastTimeHasPanel = true;
            }
        }

        private void ShowAndFillOption(InteractOptionUI optionUI, InteractOptionInstance interactOption, int index)
        {
            optionUI.SetActive(true);
            // The button string selects an input action and a ButtonDefine. "Shoot" has no action,
            // and unknown strings fall back to A with no action, so both take the platform sprite.
            var buttonString = interactOption.ButtonString;
            
            PlayerInput playerInput = InputService.PlayerInput;
            InputAction action = null;
            ButtonDefine buttonIndex = ButtonDefine.A;
            switch (buttonString)
            {
                case "FirstAction":
                    action = playerInput.MainPlayer.FirstAction;
                    buttonIndex = ButtonDefine.A;
                    break;
                case "SecondAction":
                    action = playerInput.MainPlayer.SecondAction;
                    buttonIndex = ButtonDefine.B;
                    break;
                case "ThirdAction":
                    action = playerInput.MainPlayer.ThirdAction;
                    buttonIndex = ButtonDefine.X;
                    break;
                case "FourthAction":
                    action = playerInput.MainPlayer.FourthAction;
                    buttonIndex = ButtonDefine.RB;
                    break;
                case "Cancel":
                    action = playerInput.MainPlayer.Cancel;
                    buttonIndex = ButtonDefine.Cancel;
                    break;
                case "Bag":
                    action = playerInput.MainPlayer.Bag;
                    buttonIndex = ButtonDefine.Bag;
                    break;
                case "ForceHoldHands":
                    action = playerInput.MainPlayer.ForceHoldHands;
                    buttonIndex = ButtonDefine.Y;
                    break;
                case "Shoot":
                    buttonIndex = ButtonDefine.RT;
                    break;
                default:
                    buttonIndex = ButtonDefine.A;
                    break;
            }

            var deviceModel = InputService.CurrentInputDevice;

            // The cache is keyed only by ButtonDefine, so "FirstAction" and unknown strings share
            // key A, and whichever one fills the cache first decides the sprite for both.
            if (!_actionButtonNameLookUpDic.TryGetValue(buttonIndex, out var buttonSprite))
            {
                if (action != null)
                {
                    // Resolves the sprite from the action's display string for the current device.
                    buttonSprite = InputService.GetButtonSpriteByName(
                         InputService.GetActionButtonDisplayString(action, deviceModel), deviceModel);
                }
                else
                {
                    buttonSprite  = PlatformInputService.GetButtonSprite(buttonIndex, false);
                }
                _actionButtonNameLookUpDic.Add(buttonIndex, buttonSprite);
            }

            // The last argument is true only when the current device is the mouse.
            optionUI.SetButton(buttonSprite, interactOption.IsHold, InputService.CurrentInputDevice == InputDeviceModel.Mouse);
            optionUI.Description = interactOption.Description;
            // Only the Enable state counts as interactable, and every other state shows the option
            // as disabled.
            bool isInteractable = interactOption.State == InteractOptionState.Enable;
            optionUI.SetInteractable(isInteractable);
        }

        private void ClearOperationTipButtonNameCache()
        {
            _actionButtonNameLookUpDic.Clear();
        }

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            // Cleared so that every cached sprite is rebuilt for the new device.
            _actionButtonNameLookUpDic.Clear();
            _buttonSprites[0] = PlatformInputService.GetButtonSprite(ButtonDefine.A, false);
            _buttonSprites[1] = PlatformInputService.GetButtonSprite(ButtonDefine.B, false);
            _buttonSprites[2] = PlatformInputService.GetButtonSprite(ButtonDefine.X, false);
            _buttonSprites[3] = PlatformInputService.GetButtonSprite(ButtonDefine.Cancel, false);
            _buttonSprites[4] = PlatformInputService.GetButtonSprite(ButtonDefine.Y, false);
            _buttonSprites[5] = PlatformInputService.GetButtonSprite(ButtonDefine.RT, false);
            _buttonSprites[6] = PlatformInputService.GetButtonSprite(ButtonDefine.Bag, false);
        }
    }
}
