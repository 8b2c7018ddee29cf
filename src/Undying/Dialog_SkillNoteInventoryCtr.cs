/*
 * Hosts a tabbed container that shows one of the skill, inventory or character status dialogs at a
 * time inside the GameUI dialog list. Data sent to the container picks the starting tab. After
 * that, a tab change from an arrow button, a bumper event or a title selection hides the cached
 * child dialog and opens the new one. Each child is handed a callback that closes the whole
 * container and one that pauses this container's page input. Awake also installs the check
 * UIService uses to decide whether the bag may open, and the bumper labels follow the active input
 * device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Undying.Storyline;
using Undying.Service;
using Undying.Sound;
using Undying.GameCharacter.Player;
using Undying.UI;
using DG.Tweening;

namespace Undying
{
    public class Dialog_SkillNoteInventoryCtr : MonoBehaviour, IInputDeviceChangeListener
    {
        /// <summary>
        /// Set in Awake to whichever instance woke last.
        /// </summary>
        public static Dialog_SkillNoteInventoryCtr Instance;

        /// <summary>
        /// Right and left page arrows: their clicks step the tab through IndexScroll, Show tints
        /// them grey at the edges, and IndexScroll shakes them when a step is blocked.
        /// </summary>
        public UnityEngine.UI.Button r2;
        public UnityEngine.UI.Button l2;
        /// <summary>
        /// Titles in SkilNoteInventroy order: ReceiveData indexes this list by the enum's integer
        /// value, and OnTitleButtonSelect parses each object's name back into the enum, so the
        /// names must equal the enum member names.
        /// </summary>
        public List<GameObject> titleObjs;
        public Text leftPageText;
        public Text rightPageText;

        [SerializeField] private CanvasGroup canvasGroup;

        [Header("数据")]
        [SerializeField]
        private BoolReference isMovieMode;
        [SerializeField] private BoolReference inScreenTranslation;

        /// <summary>
        /// Tab shown last; it starts at -1, so the first step from IndexScroll always counts as a
        /// change.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// Translucent white used for the titles of tabs that are not selected.
        /// </summary>
        private Color greyColor = new Color(1, 1, 1, 0.2f);
        /// <summary>
        /// Built once in Awake, so every child dialog receives the same delegate instances.
        /// </summary>
        private Action closeCall;
        private Action<bool> onUIInputSkipCall;

        /// <summary>
        /// Working tab index moved by IndexScroll; Show resets it to the selected tab's enum value.
        /// </summary>
        private int index;
        private GameObject lastSelectTitleObj;
        /// <summary>
        /// UIId of the open child dialog; CloseCache hides it and sets this back to null.
        /// </summary>
        private string _cacheDialog;
        /// <summary>
        /// While true, page and cancel input is ignored; only a child dialog sets it, through
        /// OnUIEventPause.
        /// </summary>
        private bool skipUIInput;

        [Header("CodyTip")]
        [SerializeField] private GameObject _transformCodyTip;
        [SerializeField] private Animator _animator;

        void Awake()
        {
            // ReceiveData runs whenever the container is sent data, and that is where the first
            // tab is chosen.
            GetComponent<SF.BaseUI>().AddReciveDataHandler(ReceiveData);
            r2.onClick.AddListener(RightBtn);
            l2.onClick.AddListener(LeftBtn);

            closeCall = () => OnCancel();
            onUIInputSkipCall = OnUIEventPause;

            RegisterImpl();
            Instance = this;
        }

        private void RegistryInput()
        {
            UISystem.PageLeftEvent += OnPageLeft;
            UISystem.PageRightEvent += OnPageRight;
        }

        private void UnRegistryInput()
        {
            UISystem.PageLeftEvent -= OnPageLeft;
            UISystem.PageRightEvent -= OnPageRight;
        }


        /// <summary>
        /// Overwrites UIService's bag-open check, so the most recent Awake decides which instance
        /// answers.
        /// </summary>
        private void RegisterImpl()
        {
            UIService.CheckCanOpenBagImpl = OpenInventorySkillNoteCheck;
        }

        /// <summary>
        /// Removes the bumper handlers and greys the selected title; ReceiveData registers the
        /// handlers again on the next open.
        /// </summary>
        private void OnDisable()
        {
            UnRegistryInput();
            if (lastSelectTitleObj != null)
            {
                TitleButtonDeselect(lastSelectTitleObj);
            }
        }

        public void SetInteract(bool enable)
        {
            canvasGroup.blocksRaycasts = enable;
            canvasGroup.interactable = enable;
        }

        void OnPageLeft()
        {
            // Bumper input is dropped while the canvas is not interactable or while a child dialog
            // has paused input.
            if (!canvasGroup.interactable)
            {
                return;
            }

            if (skipUIInput)
            {
                return;
            }

            IndexScroll(-1);
        }

        void OnPageRight()
        {
            if (!canvasGroup.interactable)
            {
                return;
            }

            if (skipUIInput)
            {
                return;
            }

            IndexScroll(1);

        }
        /// <summary>
        /// Reached from a child dialog through closeCall, and ignored while that child has paused
        /// input.
        /// </summary>
        void OnCancel()
        {
            if (skipUIInput)
            {
                return;
            }

            // Clears the UI selection before closing so no button of the closing container stays
            // selected.
            EventSystem.current.SetSelectedGameObject(null);

            UnRegistryInput();
            OnBackBtn();
        }

        private void Start()
        {
            OnInitInputDeviceListen();
        }

        void OnInitInputDeviceListen()
        {
            // Sets the labels for the device in use now, then listens for changes.
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }


        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// Expects args[0] to be a SkilNoteInventroy. All titles are greyed, input is enabled and
        /// the bumper handlers are registered before the matching tab is selected, which also opens
        /// its child dialog.
        /// </summary>
        void ReceiveData(params object[] args)
        {
            foreach (var c in titleObjs)
            {
                TitleButtonDeselect(c);
            }

            SetInteract(true);

            var type = (SkilNoteInventroy) args[0];

            RegistryInput();
            OnTitleButtonSelect(titleObjs[(int) type]);
        }


        /// <summary>
        /// Index 0 greys the left arrow and index 2 greys the right arrow, then the child dialog is
        /// swapped and the tab recorded.
        /// </summary>
        void Show(SkilNoteInventroy whichOne)
        {
            index = (int) whichOne;

            if (index == 0)
            {
                l2.GetComponent<Image>().color = Color.gray;
            }
            else
            {
                l2.GetComponent<Image>().color = Color.white;
            }

            if (index == 2)
            {
                r2.GetComponent<Image>().color = Color.gray;
            }
            else
            {
                r2.GetComponent<Image>().color = Color.white;
            }

            // The previous child has to be hidden first, because Open only opens a child when the
            // dialog list holds exactly one entry.
            CloseCache(false);
            Open(whichOne);

            currentIndex = index;
        }

        private void CloseCache(bool resume)
        {
            if (_cacheDialog != null)
            {
                GameUI.Instance.Dialog.Hide(_cacheDialog);
                // Closing the notebook also closes a Plot dialog shown over it.
                if (_cacheDialog == "Dialog_NoteBookV2" && GameUI.Instance.Dialog.IsShow("Dialog_Plot"))
                {
                    GameUI.Instance.Dialog.Hide("Dialog_Plot");
                }

                _cacheDialog = null;
            }
        }

        private void Open(SkilNoteInventroy whichOne)
        {
            var d = GameUI.Instance.Dialog;

            // If any other dialog is listed, a tab switch only recolours the titles and arrows and
            // opens nothing.
            if (d.ShowingDialogCount == 1)
            {
                // The Cody tip is shown whenever the HUD learn-tip flag is on. The skill tab then
                // hides it and clears that flag, so the tip stays visible only on the other tabs
                // until skills are viewed.
                if (HUD_MenuV2.Instance.CodyLearnTipIsOn)
                {
                    SetCodyTips(true);
                }

                switch (whichOne)
                {
                    case SkilNoteInventroy.UI_SKILL:
                        _cacheDialog = "Dialog_Skill";
                        OpenSkill(d);
                        
                        if (HUD_MenuV2.Instance.CodyLearnTipIsOn)
                        {
                            SetCodyTips(false);
                            HUD_MenuV2.Instance.CloseLearnTip();
                        }
                        break;
                    case SkilNoteInventroy.UI_INVENTORY:
                        _cacheDialog = "Dialog_Inventory";
                        OpenBag(d);
                        break;
                    case SkilNoteInventroy.UI_Status:
                        _cacheDialog = "Dialog_CharacterStatus";
                        OpenStatus(d);
                        break;
                }
            }
        }

        /// <summary>
        /// Each child receives closeCall, then onUIInputSkipCall.
        /// </summary>
        void OpenBag(GameUI._Dialog d)
        {
            d.Show(_cacheDialog).SendData(closeCall, onUIInputSkipCall);
        }

        void OpenSkill(GameUI._Dialog d)
        {
            d.Show(_cacheDialog).SendData(closeCall, onUIInputSkipCall);
        }

        void OpenNote(GameUI._Dialog d)
        {
            d.Show(_cacheDialog).SendData(closeCall, onUIInputSkipCall);
        }

        void OpenMission(GameUI._Dialog d)
        {
            // This variant also appends a list of the active mission tips.
            d.Show(_cacheDialog).SendData(closeCall, onUIInputSkipCall,
                StorylineSystem.Instance.ActiveMissionTips.ToList());
        }

        void OpenMap(GameUI._Dialog d)
        {
            d.Show(_cacheDialog).SendData(closeCall, onUIInputSkipCall);
        }

        void OpenStatus(GameUI._Dialog d)
        {
            d.Show(_cacheDialog).SendData(closeCall, onUIInputSkipCall);
        }

        /// <summary>
        /// 打开物品背包返回Skill或Tips的检查
        /// </summary>
        /// <returns></returns>
        private bool OpenInventorySkillNoteCheck()
        {
            // Each early return vetoes opening: an active DreamSystem, screen translation, any
            // dialog already shown, a dead main player, movie mode, or a visible map screen. A
            // null player does not veto.
            if (DreamSystem.Instance)
            {
                return false;
            }

            if (inScreenTranslation.Value)
            {
                return false;
            }

            if (GameUI.GetShowingDialogCount() != 0)
            {
                return false;
            }

            var player = CharacterService.GetMainPlayer();
            if (player != null && player.Dead)
            {
                return false;
            }

            if (isMovieMode.Value)
            {
                return false;
            }

            // First requires at least one Screen/Map view to exist, and only the first one found
            // is checked.
            if (UIView.GetViews("Screen", "Map").First().isVisible)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Highlights the given title, greys the previous one, and opens the tab named by the
        /// object's name. Enum.Parse throws if that name is not a SkilNoteInventroy member.
        /// </summary>
        public void OnTitleButtonSelect(GameObject titleObj)
        {
            titleObj.GetComponent<Image>().color = Color.white;
            titleObj.transform.GetChild(0).GetComponent<Text>().color = Color.white;

            if (lastSelectTitleObj != null && lastSelectTitleObj != titleObj)
            {
                TitleButtonDeselect(lastSelectTitleObj);
            }

            Show((SkilNoteInventroy) Enum.Parse(typeof(SkilNoteInventroy), titleObj.name));
            lastSelectTitleObj = titleObj;
        }

        void TitleButtonDeselect(GameObject titleObj)
        {
            titleObj.GetComponent<Image>().color = greyColor;
            titleObj.transform.GetChild(0).GetComponent<Text>().color = greyColor;
        }

        /// <summary>
        /// Steps the tab and clamps it to the title list. E.g. with three titles at index 2, +1
        /// gives 3, which is clamped back to 2; that equals currentIndex, so the tab stays and the
        /// right arrow shakes instead.
        /// </summary>
        void IndexScroll(int val)
        {
            index += val;
            index = Mathf.Clamp(index, 0, titleObjs.Count - 1);

            if (index != currentIndex)
            {
                OnTitleButtonSelect(titleObjs[index]);
            }
            else
            {
                // The shaking flag blocks a second shake until the first one's OnComplete clears
                // it. SetUpdate(true) runs the tween on unscaled time, so it still plays while the
                // time scale is zero.
                if (index == 0 && !shaking)
                {
                    shaking = true;
                    l2.transform.DOShakePosition(0.5f, 5, 10, 90, false, true).SetUpdate(true).OnComplete(() =>
                    {
                        shaking = false;
                    });
                }

                if (index == titleObjs.Count - 1 && !shaking)
                {
                    shaking = true;
                    r2.transform.DOShakePosition(0.5f, 5, 10, 90, false, true).SetUpdate(true).OnComplete(() =>
                    {
                        shaking = false;
                    });
                }
            }

            currentIndex = index;
        }


        /// <summary>
        /// True while an edge-arrow shake tween is running.
        /// </summary>
        private bool shaking = false;

        void RightBtn()
        {
            IndexScroll(1);
        }

        void LeftBtn()
        {
            IndexScroll(-1);
        }

        void OnBackBtn()
        {
            OnCloseThis();
        }

        /// <summary>
        /// 关闭自身
        /// </summary>
        void OnCloseThis()
        {
            // Hides the child first, then the container only if it is shown, because GameUI's Hide
            // logs an error for an id it cannot find.
            CloseCache(true);
            if (GameUI.Instance.Dialog.IsShow("Dialog_1SkillNoteInventory"))
            {
                GameUI.Instance.Dialog.Hide("Dialog_1SkillNoteInventory");
            }
        }

        /// <summary>
        /// Called by child dialogs to pause or resume this container's page and cancel handling.
        /// </summary>
        void OnUIEventPause(bool skipInput)
        {
            skipUIInput = skipInput;
        }

        /// <summary>
        /// Showing the tip restarts its bag-UI animation; hiding it only deactivates the object.
        /// </summary>
        void SetCodyTips(bool enable)
        {
            if (enable)
            {
                _transformCodyTip.SetActive(enable);
                _animator.Play("HUDanim_CodyCanLearn_BagUI");
            }
            else
            {
                _transformCodyTip.SetActive(enable);
            }
        }

        private void LateUpdate()
        {
        }

        /// <summary>
        /// The device argument is not read; the labels come from PlatformInputService's left and
        /// right bumper text.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel InputDevice)
        {
            leftPageText.text = PlatformInputService.GetButtonText(ButtonDefine.Bumper_L);
            rightPageText.text = PlatformInputService.GetButtonText(ButtonDefine.Bumper_R);
        }
    }
}
