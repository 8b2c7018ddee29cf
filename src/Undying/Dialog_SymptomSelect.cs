/*
 * Runs the symptom selection dialog, where the player must pick a set number of offered symptoms,
 * each paired with an optional additional effect. OnReciveData turns the incoming options into
 * SymptomIconInfo entries and pooled icons. Navigation and clicks move the highlight, and submit
 * toggles picks into ordered slots. Once the pick count is exactly met, confirm opens the confirm
 * panel; submitting from there applies every picked symptom through AnlingService, then Clear and
 * Close return the icons to the pool. The _currentState field decides how the shared submit,
 * cancel and confirm inputs behave.
 */
using System;
using System.Collections.Generic;
using SF;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Undying.UI;

using GameData = Undying.GameData;
using Undying.GameCharacter;
using Undying.Service;
using Undying.World;

namespace Undying
{
    /// <summary>
    /// Published through the static Instance so the confirm panel can borrow and return icons from
    /// the same pool.
    /// </summary>
    public class Dialog_SymptomSelect : MonoBehaviour, IInputDeviceChangeListener
    {
        [SerializeField] Text general_day;
        [SerializeField] Text general_selectCount;
        [SerializeField] Text info_title;
        [SerializeField] Text info_buff;
        [SerializeField] Image info_image_buff;
        [SerializeField] Text info_debuff;
        [SerializeField] Text info_hour;
        [SerializeField] Text info_type;
        /// <summary>
        /// image_slotBG and image_slot are parallel per-slot arrays; slot i shows the i-th entry of
        /// list_pickedIcons.
        /// </summary>
        [SerializeField] Image[] image_slotBG;
        [SerializeField] Image[] image_slot;
        /// <summary>
        /// Element 0 is the empty slot background and element 1 the filled one, the same pair
        /// SetPick uses on icons.
        /// </summary>
        [SerializeField] Sprite[] sprite_slot;
        [SerializeField] UISymptomSelectIcon prefab_selectIcon;
        [SerializeField] Transform content;
        [SerializeField] private Scrollbar scrollbar_icon;

        private UISymptomSelectIcon currentSelectIcon;
        private int currentIndex;
        /// <summary>
        /// Exact number of picks required before confirming; set from mandatoryChoicesCount on each
        /// data load.
        /// </summary>
        private int _canPickCount;
        /// <summary>
        /// Indexed in step with list_icons, because ShowInfo reads this list by the highlighted
        /// icon's index.
        /// </summary>
        private List<SymptomIconInfo> list_Virus = new List<SymptomIconInfo>();
        private List<UISymptomSelectIcon> list_icons = new List<UISymptomSelectIcon>();
        /// <summary>
        /// Kept in pick order, and that order is the slot order and the order in which symptoms are
        /// applied.
        /// </summary>
        private List<UISymptomSelectIcon> list_pickedIcons = new List<UISymptomSelectIcon>();
        /// <summary>
        /// Shared with UISymptomSelectConfirmPanel through GetNewIcon and ReturnIcon.
        /// </summary>
        private Stack<UISymptomSelectIcon> iconPool = new Stack<UISymptomSelectIcon>();

        public static Dialog_SymptomSelect Instance { get; private set; }
        private SelectState _currentState;
        enum SelectState
        {
            Pick,
            Confirm
        }

        [SerializeField] Text btnText_Pick;
        [SerializeField] string key_pick;
        [SerializeField] string key_unPick;
        [SerializeField] ButtonController btn_confirm_step1;
        [SerializeField] Image image_confirm_step1;
        [SerializeField] GameObject confirmPanel_root;
        [SerializeField] UISymptomSelectConfirmPanel confirmPanel;
        [SerializeField] ButtonController btn_pick;
        [SerializeField] ButtonController btn_cancel;
        [SerializeField] ButtonController btn_confirm_step2;

        /// <summary>
        /// Both the pick button and the second confirm button go to OnSubmit, which acts by the
        /// current state: toggling a pick while in Pick and applying symptoms while in Confirm.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);

            btn_confirm_step1.AddListener(OnConfirm);
            btn_confirm_step2.AddListener(OnSubmit);
            btn_pick.AddListener(OnSubmit);
            btn_cancel.AddListener(OnCancel);

        }

        void Start()
        {
            OnInitInputDeviceListen();
        }
        void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }
        private void OnDestroy()
        {
            Instance = null;
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// The UISystem input events are hooked only while the dialog is enabled, so a hidden
        /// dialog ignores controller and keyboard input.
        /// </summary>
        private void OnEnable()
        {
            UISystem.SubmitEvent += OnSubmit;
            UISystem.NavigateBtnEvent += OnNavigate;
            UISystem.Submit_Sort += OnConfirm;
            UISystem.CancelEvent += OnCancel;
        }

        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.NavigateBtnEvent -= OnNavigate;
            UISystem.Submit_Sort -= OnConfirm;
            UISystem.CancelEvent -= OnCancel;
        }

        private void OnReciveData(object[] args)
        {
            // The first argument must be a SymptomSelectInfo; with any other object, or no
            // options, the dialog keeps its previous contents.
            SymptomSelectInfo info = args[0] as SymptomSelectInfo;
            if (info == null) return;

            int mandatoryChoicesCount = info.mandatoryChoicesCount;
            SymptomOption[] options = info.options;

            if (options == null)
                return;

            general_day.text = string.Format(Language.GetTheTranslation("UI_Notebook_DayCount"),TimeService.GetCurrentDay());
            btn_confirm_step1.interactable = false;
            list_pickedIcons.Clear();

            // Only as many slot backgrounds are shown as picks are required; with 2 required and 4
            // slots, slots 0 and 1 are active.
            _canPickCount = mandatoryChoicesCount;

            // 挑选数量对应几个副背包格子icon
            for (int i = 0; i < image_slotBG.Length; i++)
                image_slotBG[i].gameObject.SetActive(i < _canPickCount);

            // Resets the state to Pick and returns any icons still held by the confirm panel from
            // a previous selection.
            CloseConfirmPanel();

            //获取病毒数据
            list_Virus.Clear();
            for (int i = 0; i < options.Length; i++)
            {
                string additionalEffect = options[i].additionalEffectId;
                string symptom = options[i].symptomId;
                SymptomLevelType level = options[i].level;

                // An option without an additional effect gets empty texts, a default sprite and
                // zero duration instead of lookups on an empty id.
                var addEffectInfo
                    = string.IsNullOrEmpty(additionalEffect)
                    ? ("", "", default, 0)
                    : (AnlingService.GetSymptomPlainTitle(additionalEffect, level), 
                        GetEffectDescription(additionalEffect, level), 
                        AnlingService.GetSymptomIcon(additionalEffect), 
                        AnlingService.GetSymptomDefaultDuration(additionalEffect, level));

                var symptomInfo = (
                    AnlingService.GetSymptomPlainTitle(symptom, level),
                    GetEffectDescription(symptom, level),
                    AnlingService.GetSymptomIcon(symptom), 
                    AnlingService.GetSymptomDefaultDuration(symptom, level)
                );

                //免疫剩余机会
                ImmunityData data = AnlingService.GetImmunityData(options[i].symptomId);
                // A value of -1 means no immunity data exists and is shown as "???"; otherwise it
                // is the remaining count clamped at 0, for example needCount 3 and currentCount 1
                // gives 2, and currentCount 5 gives 0.
                int lastCount = -1;
                if (data != null)
                {
                    lastCount = data.needCount - data.currentCount;
                    lastCount = lastCount <= 0 ? 0 : lastCount;
                }

                list_Virus.Add(new SymptomIconInfo()
                {
                    _name = symptomInfo.Item1,
                    categoryType = AnlingService.GetSymptomCategory(options[i].symptomId).ToString(),
                    immuLastCount = lastCount,
                    additionalEffect = additionalEffect,
                    positiveSymptomDuration = addEffectInfo.Item4,
                    additionalEffect_description = addEffectInfo.Item2,
                    additionalEffect_image = addEffectInfo.Item3,
                    symptom = symptom,
                    symptomDuration = symptomInfo.Item4,
                    symptom_description = symptomInfo.Item2,
                    symptom_image = symptomInfo.Item3,
                    level = options[i].level
                });
            }

            // Expects at least one option, since SelectIcon(0) reads list_icons[0] right after the
            // icons are built.
            RefreshItems(list_Virus);

            SelectIcon(0);
            currentIndex = 0;
            UpdateBtn();
        }
        /// <summary>
        /// Each icon's click action carries its position i, so a click highlights that icon through
        /// the same SelectIcon path used by navigation.
        /// </summary>
        private void RefreshItems(List<SymptomIconInfo> symptoms)
        {
            for (int i = 0; i < symptoms.Count; i++)
            {
                UISymptomSelectIcon item = GetNewIcon(); // Pool
                item.transform.SetParent(content.transform);
                item.SetInfo(symptoms[i]);
                item.RegistryClickAction((index) =>
                {
                    SelectIcon(index);
                    UpdateBtn();
                }, i);
                list_icons.Add(item);
            }
        }

        /// <summary>
        /// Only the sign of x matters, so each navigate event moves one step; at the ends the index
        /// is clamped, for example left at 0 stays at 0.
        /// </summary>
        private void OnNavigate(Vector2 value)
        {
            if (_currentState != SelectState.Pick) return;

            if (value.x < 0) currentIndex--;
            else if (value.x > 0) currentIndex++;
            currentIndex = Mathf.Clamp(currentIndex, 0, list_icons.Count - 1);
            SelectIcon(currentIndex);
            UpdateBtn();
        }

        /// <summary>
        /// In Pick state this toggles the highlighted icon; in Confirm state it applies the picked
        /// symptoms in pick order and then closes the dialog.
        /// </summary>
        public void OnSubmit()
        {
            switch (_currentState)
            {
                case SelectState.Pick:
                    PickCurrentSelection();
                    UpdateBtn();
                    break;
                case SelectState.Confirm:
                    for (int i = 0; i < list_pickedIcons.Count; i++)
                    {
                        SymptomIconInfo data = list_pickedIcons[i].GetSymptomInfo;

                        string addition = data.additionalEffect;

                        // 添加病毒
                        Symptom symptom = AnlingService.AddSymptom(data.symptom, data.level);

                        // 添加病毒附带的积极效果
                        AnlingService.AddAdditionalEffect(addition, symptom.Guid);

                        // This runs when the "AddAdditionalSymptom" buff is active and the symptom
                        // just added is not its source: a random symptom is then added at Middle
                        // level, together with a random additional effect when one is found.
                        if (AnlingService.GetBuff("AddAdditionalSymptom") is CharacterBuffBase buff && symptom.Guid != buff.BuffSourceUniqueId)
                        {
                            // 对于为了去除副作用而添加副作用的情况，需要重新设置互斥系统
                            var source = buff.BuffSource;
                            // The exclusion set starts from the buff's source and is extended by
                            // AddExclusive for every current effect and for the chosen symptom, so
                            // the random picks are drawn against it.
                            var exclusiveWith = new HashSet<string> { source };

                            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                                AnlingService.AddExclusive(effect.id, exclusiveWith);

                            // 随机添加一个病毒症状
                            var symptomId = AnlingService.GetRandomSymptom(exclusiveWith);
                            // When no symptom id can be drawn, nothing extra is added for this
                            // pick.
                            if (!string.IsNullOrEmpty(symptomId))
                            {
                                AnlingService.AddExclusive(symptomId, exclusiveWith);

                                // 随机添加一个病毒附加的增益效果
                                var additionalEffectId = AnlingService.GetRandomAdditionalEffect(exclusiveWith);

                                // 添加病毒
                                var sym = AnlingService.CreateSymptom(symptomId, SymptomLevelType.Middle);

                                // 需要作为派生的副作用添加到系统中
                                AnlingService.AddSymptomDirectional(sym);

                                // 添加病毒附带的积极效果
                                if (!string.IsNullOrEmpty(additionalEffectId))
                                    AnlingService.AddAdditionalEffect(additionalEffectId, sym.Guid);
                            }
                        }
                    }

                    Close();
                    break;
            }
        }
        /// <summary>
        /// Cancel only backs out of the confirm panel; in Pick state it does nothing here.
        /// </summary>
        public void OnCancel()
        {
            if (_currentState == SelectState.Confirm)
            {
                CloseConfirmPanel();
            }
        }
        /// <summary>
        /// The confirm panel opens only when the number of picks exactly equals the required count.
        /// </summary>
        public void OnConfirm()
        {
            if (_currentState == SelectState.Pick && list_pickedIcons.Count == _canPickCount)
            {
                OpenConfirmPanel();
            }
        }

        /// <summary>
        /// Icons go back to the pool before the dialog is hidden, so the next OnReciveData starts
        /// from an empty list_icons.
        /// </summary>
        private void Close(bool recover = true)
        {
            Clear();

            GameUI.Instance.Dialog.Hide(nameof(Dialog_SymptomSelect));
        }

        /// <summary>
        /// Icons held by the confirm panel are not returned here; that happens when
        /// CloseConfirmPanel runs at the next data load.
        /// </summary>
        private void Clear()
        {
            foreach (var item in list_icons)
            {
                ReturnIcon(item);
            }
            list_icons.Clear();

            list_pickedIcons.Clear();

            for (int i = 0; i < image_slotBG.Length; i++)
            {
                image_slotBG[i].sprite = sprite_slot[0];
                image_slot[i].enabled = false;
            }
        }

        /// <summary>
        /// The arrow direction shows where navigation can still go: with 3 icons, index 0 gives
        /// Right, index 2 gives Left and index 1 gives Both, while a single icon gives None.
        /// </summary>
        private void SelectIcon(int index)
        {
            if (currentSelectIcon != null)
            {
                currentSelectIcon.SetHighLight(false);
            }

            currentSelectIcon = list_icons[index];
            AvailableSelectDirection direction = AvailableSelectDirection.Both;
            if (index == 0 && index == list_icons.Count - 1)
                direction = AvailableSelectDirection.None;
            else if (index == list_icons.Count - 1)
                direction = AvailableSelectDirection.Left;
            else if (index == 0)
                direction = AvailableSelectDirection.Right;
            currentSelectIcon.SetHighLight(true, direction);

            currentIndex = index;
            ShowInfo(currentIndex);
            SetSelectionCenter();
        }

        /// <summary>
        /// Durations are in seconds and are shown as whole hours by integer division, for example
        /// 5400 becomes "1"; a value of 0 or less shows the UI/Duration text instead.
        /// </summary>
        private void ShowInfo(int index)
        {
            SymptomIconInfo info = list_Virus[index];

            info_title.text = info._name;
            info_debuff.text = info.symptom_description;
            info_buff.text = info.additionalEffect_description;
            info_image_buff.sprite = info.additionalEffect_image;

            // 副作用持续时间
            int _time = info.symptomDuration;
            info_hour.text =  _time <= 0 ? Language.GetTheTranslation("UI/Duration") : (_time / 3600).ToString() + Language.GetTheTranslation("UI_Hour");

            // Any category other than General or Mad falls through to the Will label.
            string symType = info.categoryType == SymptomCategoryType.General.ToString() ? "UI/BuffType_General"
                : info.categoryType == SymptomCategoryType.Mad.ToString() ? "UI/BuffType_Mad" : "UI/BuffType_Will";
            info_type.text = Language.GetTheTranslation(symType);

            // The remaining immunity count is shown only while the "SymptomImmunity" buff is
            // present.
            if (AnlingService.GetBuff("SymptomImmunity") != null)
            {
                //剩余免疫次数
                var immuSourCount = info.immuLastCount >= 0 ? info.immuLastCount.ToString() : "???";                  
                string immuCountStr = "[" + string.Format(Language.GetTheTranslation("UI/Immunity"), immuSourCount) + "]";
                info_type.text += immuCountStr;
            }
        }

        /// <summary>
        /// Maps the index onto the scrollbar's 0 to 1 range, for example index 2 of 5 icons gives
        /// 2/4 = 0.5; a single icon gives 0.
        /// </summary>
        private void SetSelectionCenter()
        {
            int icon_Count = list_icons.Count - 1;
            float scrollValue = icon_Count > 0 ? currentIndex / (float)icon_Count : 0f;
            scrollbar_icon.value = scrollValue;
            // Any running scroll tween is killed first so two tweens never drive the scrollbar at
            // once.
            if (tempTween != null)
            {
                tempTween.Kill();
                tempTween = null;
            }
            // SetUpdate(true) makes DOTween run the tween independent of Time.timeScale.
            tempTween = DOTween.To(() => scrollbar_icon.value, x => scrollbar_icon.value = x, scrollValue, 0.5f).SetUpdate(true).Play();
        }

        private Tween tempTween;

        /// <summary>
        /// Picking an already picked icon unpicks it and shifts the remaining slots left; picking a
        /// new one appends it to the next free slot.
        /// </summary>
        private void PickCurrentSelection()
        {
            if (list_pickedIcons.Contains(currentSelectIcon))
            {
                int index = list_pickedIcons.IndexOf(currentSelectIcon);
                image_slotBG[index].sprite = sprite_slot[0];
                image_slot[index].enabled = false;
                currentSelectIcon.SetPick(false);
                list_pickedIcons.Remove(currentSelectIcon);

                // The slots are redrawn to close the gap; for example, with picks [A, B, C],
                // unpicking B redraws A and C in slots 0 and 1 and clears slot 2.
                if (list_pickedIcons.Count > 0)
                {
                    for (int i = 0; i < list_pickedIcons.Count; i++)
                    {
                        UISymptomSelectIcon icon = list_pickedIcons[i];
                        image_slotBG[i].sprite = sprite_slot[1];
                        image_slot[i].sprite = icon.GetIconSprite;
                        image_slot[i].enabled = true;
                    }

                    for (int i = list_pickedIcons.Count; i < image_slotBG.Length; i++)
                    {
                        image_slotBG[i].sprite = sprite_slot[0];
                        image_slot[i].enabled = false;
                    }
                }
            }
            else
            {
                // 如果满了，自动顶替最后一个
                if (list_pickedIcons.Count >= _canPickCount)
                {
                    list_pickedIcons[_canPickCount - 1].SetPick(false);
                    list_pickedIcons.RemoveAt(_canPickCount - 1);
                }


                currentSelectIcon.SetPick(true);
                image_slotBG[list_pickedIcons.Count].sprite = sprite_slot[1];
                image_slot[list_pickedIcons.Count].sprite = currentSelectIcon.GetIconSprite;
                image_slot[list_pickedIcons.Count].enabled = true;
                list_pickedIcons.Add(currentSelectIcon);
            }
        }

        /// <summary>
        /// Switching to Confirm makes navigation ignored and makes submit apply the picks.
        /// </summary>
        private void OpenConfirmPanel()
        {
            confirmPanel_root.gameObject.SetActive(true);
            confirmPanel.SetConfirmInfo(list_pickedIcons);
            _currentState = SelectState.Confirm;
        }
        private void CloseConfirmPanel()
        {
            confirmPanel.Clear();
            confirmPanel_root.gameObject.SetActive(false);
            _currentState = SelectState.Pick;
        }

        /// <summary>
        /// A new instance is parented to the dialog itself; callers then move it under their own
        /// content.
        /// </summary>
        public UISymptomSelectIcon GetNewIcon()
        {
            if (iconPool.Count > 0)
            {
                var icon = iconPool.Pop();
                icon.gameObject.SetActive(true);
                return icon;
            }
            else
            {
                return Instantiate(prefab_selectIcon, transform);
            }
        }
        /// <summary>
        /// Highlight, pick state and click action are reset so a reused icon carries nothing from
        /// its previous use.
        /// </summary>
        public void ReturnIcon(UISymptomSelectIcon icon)
        {
            icon.SetHighLight(false);
            icon.SetPick(false);
            icon.RegistryClickAction(null, -1);

            icon.transform.SetParent(transform);
            icon.gameObject.SetActive(false);
            iconPool.Push(icon);
        }

        /// <summary>
        /// For example, with 3 required and 1 picked, the count text is formatted with 2; at
        /// exactly 3 it shows the finish text and enables the first confirm button.
        /// </summary>
        private void UpdateBtn()
        {
            if (currentSelectIcon.Picked)
                btn_pick.text = Language.GetTheTranslation(key_unPick);
            else
                btn_pick.text = Language.GetTheTranslation(key_pick);

            btn_confirm_step1.interactable = list_pickedIcons.Count == _canPickCount;
            if (list_pickedIcons.Count == _canPickCount)
                general_selectCount.text = Language.GetTheTranslation("UI/SymptomSelect/Finish");
            else
                general_selectCount.text = string.Format(Language.GetTheTranslation("UI/SymptomSelect/Times"), _canPickCount - list_pickedIcons.Count);
        }

        #region physical input
        [SerializeField] Image btnImage_navigate;

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
        }
        #endregion

        /// <summary>
        /// Builds the current and resulting bag slot counts, for example 10 slots with delta -2
        /// gives 10 and 8.
        /// </summary>
        protected string GetBagSlotCountDescription(int delta)
        {
            int oldCount = AnlingService.CalculateAnlingBagSlotCount();
            int newCount = oldCount + delta;
            return string.Format("({0} : [{1}] {2}  : [{3}])", LanguageService.GetTranslation("UI/Slot/Current"), oldCount, LanguageService.GetTranslation("UI/Slot/After"), newCount);
        }

        /// <summary>
        /// Only the "Weakness" and "FullOfEnergy" effects get a bag slot suffix; Weakness negates
        /// its level config value, and both values are truncated to int.
        /// </summary>
        private string GetEffectDescription(string effectId, SymptomLevelType level)
        {
            string des = AnlingService.GetSymptomDescription(effectId, level);
            if (effectId == "Weakness")
            {
                int delta = -(int)AnlingService.GetSymptomLevelConfigFloat(effectId, "减少背包格子数量", level);
                des += GetBagSlotCountDescription(delta);
            }
            if (effectId == "FullOfEnergy")
            {
                int delta = (int)AnlingService.GetSymptomLevelConfigFloat(effectId, "增加背包格子数量", level);
                des += GetBagSlotCountDescription(delta);
            }
            return des;
        }
    }
}
