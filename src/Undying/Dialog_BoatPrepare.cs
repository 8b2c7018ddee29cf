/*
 * Shows the material and requirement areas of a BoatPrepareBehaviour as UI slots, and lets the
 * player move one item at a time between the two areas. The behaviour arrives through the BaseUI
 * data callback in args[0]. Each open clears the slots, calls OpenBoatPrepare and copies the
 * behaviour's arrays into the slots. Select triggers set in Awake record which side has focus;
 * OnPlace uses that side to pick the send direction and then redraws everything. Which submit
 * button is visible decides which submit input works: Submit has the main player prepare the boat,
 * and Submit2 asks the partner Cody to do it.
 */
using System;
using System.Collections.Generic;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Item;
using Undying.Service;
using Undying.UI;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Undying
{
    /// <summary>
    /// 船具物资摆放
    /// </summary>
    public class Dialog_BoatPrepare : MonoBehaviour, IInputDeviceChangeListener
    {
        /// <summary>
        /// Awake reads every child of materialGridRoot as a UIItemSlot with an EventTrigger, and
        /// every child of requirementPartRoot as a UIRequirementPart, in sibling order.
        /// </summary>
        [Header("引用")]
        [SerializeField] private Transform materialGridRoot;
        [SerializeField] private Transform requirementPartRoot;
        /// <summary>
        /// Shows the North button sprite for the current input device; OnSwitchInputDevice
        /// refreshes it.
        /// </summary>
        [SerializeField] private Image iconImage;

        [Header("按钮")]
        [SerializeField] private Button submitBtn;
        /// <summary>
        /// Whether each button is active also gates OnSubmit and OnSubmit2, so input for a hidden
        /// button is ignored.
        /// </summary>
        [SerializeField] private Button submit2Btn;

        /// <summary>
        /// Slot i shows index i of the behaviour's MaterialArea, and part i shows index i of
        /// RequirementArea, so sibling order must match array order.
        /// </summary>
        private List<UIItemSlot> materialSlots;
        private List<UIRequirementPart> requirementParts;
        /// <summary>
        /// Records the side that received the last Select event; GetCurrSelectIndex and OnPlace
        /// branch on it.
        /// </summary>
        private UISelectState selectState;

        /// <summary>
        /// Replaced on every open from args[0], then used by every later input handler.
        /// </summary>
        private BoatPrepareBehaviour boatPrepareBehaviour;

        void Awake()
        {
            //1.注册选中事件
            //(1)左
            var entry = new EventTrigger.Entry() {
                eventID = EventTriggerType.Select,
            };
            // A single entry object is shared by all left slots, so any of them switches the state
            // to the left side.
            entry.callback.AddListener((_) => { OnLeftPartSelect(); });
            
            //(2)右
            var entry1 = new EventTrigger.Entry() {
                eventID = EventTriggerType.Select,
            };
            entry1.callback.AddListener((_) => { OnRightPartSelect(); });

            //2.给右侧格子添加 EventTrigger
            requirementParts = new List<UIRequirementPart>();
            // The child index becomes the part's array index.
            for (int i = 0; i < requirementPartRoot.childCount; i++)
            {
                requirementParts.Add(requirementPartRoot.GetChild(i).GetComponent<UIRequirementPart>());
                requirementPartRoot.GetChild(i).GetComponent<UIRequirementPart>().AddTriggerEntryToRequirementSlot(entry1);
            }

            //3.给左侧格子添加 EventTrigger
            materialSlots = new List<UIItemSlot>();
            for (int i = 0; i < materialGridRoot.childCount; i++)
            {
                materialSlots.Add(materialGridRoot.GetChild(i).GetComponent<UIItemSlot>());
                materialGridRoot.GetChild(i).GetComponent<EventTrigger>().triggers.Add(entry);
            }

            //4.注册打开回调
            GetComponent<SF.BaseUI>().AddReciveDataHandler(OnReceiveData);
        }

        void OnEnable()
        {
            UISystem.SubmitEvent += OnSubmit;
            UISystem.Submit2Event += OnSubmit2;
            UISystem.CancelEvent += OnCancel;
            InputService.PlayerInput.UI.Submit_Sort.performed += OnPlace;
        }

        void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.Submit2Event -= OnSubmit2;
            UISystem.CancelEvent -= OnCancel;
            if (InputService.PlayerInput != null)
            {
                InputService.PlayerInput.UI.Submit_Sort.performed -= OnPlace;
            }
        }

        //打开回调
        private void OnReceiveData(object[] args)
        {
            // Clearing first leaves empty any slot beyond the lengths of the behaviour's arrays.
            Clear();
            boatPrepareBehaviour = args[0] as BoatPrepareBehaviour;
            boatPrepareBehaviour.OpenBoatPrepare();
            BehaviourData2UI();
            // Selecting the first material slot fires its Select trigger, which sets selectState
            // to WaveLeftPart before any input arrives.
            EventSystem.current.SetSelectedGameObject(materialSlots[0].gameObject);
        }

        //清空
        private void Clear()
        {
            foreach (var item in materialSlots)
            {
                item.RefreshWithItemInfo(ItemInfo.Null);
            }
            foreach (var item in requirementParts)
            {
                item.Clear();
            }
        }

        //数据转换到 UI
        private void BehaviourData2UI()
        {
            // Example: the samples have 3 entries and only requirements[1] is non-null, so the
            // flag becomes true and the buttons are shown according to character type.
            var isRequirementExist = false;
            var materials = boatPrepareBehaviour.MaterialArea;
            // There must be at least as many material slots as MaterialArea entries.
            for (int i = 0; i < materials.Length; i++)
            {
                materialSlots[i].RefreshWithItemInfo(materials[i]);
            }

            var sampRequirement = boatPrepareBehaviour.SampleRequirementArea;
            var requirements = boatPrepareBehaviour.RequirementArea;
            // The sample length drives the loop, and RequirementArea is read at the same indices.
            for (int i = 0; i < sampRequirement.Length; i++)
            {
                requirementParts[i].SetupSample(sampRequirement[i]);
                requirementParts[i].SetUpRequirement(requirements[i]);

                if (!requirements[i].Equals(ItemInfo.Null))
                {
                    isRequirementExist = true;
                }
            }

            if (isRequirementExist)
            {
                // Submit shows only when Siye is the main player; Submit2 shows when Cody is the
                // main player or any Cody exists.
                submitBtn.gameObject.SetActive(CharacterService.MainPlayerMemberType == MemberType.MainPlayerSiye);
                submit2Btn.gameObject.SetActive(
                    CharacterService.MainPlayerMemberType == MemberType.MainPlayerCody
                    || CharacterService.GetCody() != null);
            }
            else
            {
                submitBtn.gameObject.SetActive(false);
                submit2Btn.gameObject.SetActive(false);
            }
        }

        //关闭UI
        private void Close(bool isCancelCall = false)
        {
            // Clears selection before hiding so no slot stays focused.
            EventSystem.current.SetSelectedGameObject(null);
            GameUI.Instance.Dialog.Hide("Dialog_BoatPrepare");
        }

        //获取当前选择的引用Slot在对应数组中的索引
        private int GetCurrSelectIndex()
        {
            // Matches by item id rather than by object, so the first slot or part with that id
            // wins. If nothing matches, or no side has been selected yet, it returns 0.
            var currSelectItemId = EventSystem.current.currentSelectedGameObject.GetComponent<UIItemSlot>().itemInfo.itemId;
            if (selectState == UISelectState.WaveLeftPart)
            {
                for (int i = 0; i < materialSlots.Count; i++)
                {
                    if (materialSlots[i].itemInfo.itemId == currSelectItemId)
                    {
                        return i;
                    }
                }
            }
            else if (selectState == UISelectState.WaveRightPart)
            {
                for (int i = 0; i < requirementParts.Count; i++)
                {
                    if (requirementParts[i].RequirementItemId == currSelectItemId)
                    {
                        return i;
                    }
                }
            }
            return 0;
        }

        #region 事件侦听、注册
        public void OnLeftPartSelect()
        {
            selectState = UISelectState.WaveLeftPart;
        }

        public void OnRightPartSelect()
        {
            selectState = UISelectState.WaveRightPart;
        }

        public void OnSubmit()
        {
            // Gate: a hidden submit button makes this input do nothing.
            if (!submitBtn.gameObject.activeSelf) return;
            boatPrepareBehaviour.MainPlayerPrepareBoat();
            Close();
        }

        public void OnSubmit2()
        {
            if (!submit2Btn.gameObject.activeSelf) return;
            // Closes the dialog first, then hands the boat's GameObject to the partner if the
            // partner is an IPartnerCody.
            Close();
            
            if (CharacterService.GetPartnerPlayer() is IPartnerCody cody)
            {
                cody.BeCallToPrepareBoat(boatPrepareBehaviour.gameObject);
            }
        }

        public void OnCancel()
        {
            Close(true);
        }

        //发送按键
        public void OnPlace(InputAction.CallbackContext context)
        {
            var currSelectSlot = EventSystem.current.currentSelectedGameObject.GetComponent<UIItemSlot>();
            var selectIndex = GetCurrSelectIndex();
            // An empty selected slot stops here, after the index has been computed but before
            // anything is sent.
            if (currSelectSlot.itemInfo.count == 0) return;
            if (selectState == UISelectState.WaveLeftPart)
            {
                boatPrepareBehaviour.SendOneMaterialToRequirementArea(selectIndex);
            }
            else if (selectState == UISelectState.WaveRightPart)
            {
                boatPrepareBehaviour.SendOneMaterialToMaterialArea(selectIndex);
            }
            // Redraws from the behaviour so the counts and the button visibility reflect the move.
            BehaviourData2UI();
        }
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            // Ignores deviceModel and asks PlatformInputService for the sprite for North.
            iconImage.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.North);
        }
        #endregion
    }
}
