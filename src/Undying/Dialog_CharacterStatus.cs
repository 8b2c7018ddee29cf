/*
 * Builds and runs a character status dialog. Each time data arrives, it returns pooled icons and
 * then rebuilds three icon rows: declines, symptoms, and the additional effect paired with each
 * symptom. It links those rows into a grid for directional navigation and shows the details of the
 * highlighted icon. It also fills a zombie-conversion panel and picks background sprites from the
 * balance of decline categories. When opened through WaitSelectEffectAsync with an operation, it
 * runs a selection flow: one submit opens a confirm panel, and a second writes the chosen effect
 * into the operation's Target and clears _selecting, which ends the awaiting loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;
using Undying.UI;
using Undying.World;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using UnityEngine.EventSystems;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using System.Threading;
using DG.Tweening;

namespace Undying
{
    public class Dialog_CharacterStatus : MonoBehaviour, IInputDeviceChangeListener
    {
        #region 页面主体和项目状态面板(UIPanelBasicStatus,UISubPanelStatus)

        [SerializeField]
        private UIPanelBasicStatus _basicStatusAnling;
        [SerializeField]
        private UIPanelBasicStatus _basicStatusCody;
        [SerializeField]
        private GameObject root_openPanelLabel;
        [SerializeField]
        private ButtonController btn_openSubPanel;
        [SerializeField]
        private Image img_openLabel;
        [SerializeField]
        private Image img_openLabelLight;

        [SerializeField]
        private GameObject root_sympPanel;
        [SerializeField]
        private Image img_sympPanelBG;
        [SerializeField]
        private Image img_sympPanelHeartLight;
        [SerializeField]
        private Image img_anlingBG;
        [SerializeField]
        private ButtonController btn_closeSympPanel;
        [SerializeField]
        private Text text_sympBuffTitle;
        [SerializeField]
        private UISmallSympIcon prefab_smallIcon;
        [SerializeField]
        private UISmallSympIconGroup prefab_smallIconGroup;

        [SerializeField]
        private Transform content_decline;
        [SerializeField]
        private Scrollbar scrollbar_decline;
        [SerializeField]
        private ScrollRect scrollRect_decline;
        [SerializeField]
        private Transform content_symptoms;
        [SerializeField]
        private Scrollbar scrollbar_symptoms;
        [SerializeField]
        private ScrollRect scrollRect_symptoms;
        [SerializeField]
        private Text text_infectState;//感染度
        [SerializeField]
        private Text text_symotomsCount;
        [SerializeField]
        private Text text_buffCount;
        [SerializeField]
        private UIStatusBar bar_virus;

        [SerializeField]
        private RectTransform _highLight;
        [SerializeField]
        private Image _highLeft;
        [SerializeField]
        private Image _highRight;
        [SerializeField]
        private Image _highUp;
        [SerializeField]
        private Image _highDown;

        /// <summary>
        /// Icons in display order. An icon's index in its list is its column x in BuildNavigation
        /// and GetSelectableByCoor, and list_symptoms[i] and list_buff[i] always describe the same
        /// symptom.
        /// </summary>
        private List<UISmallSympIcon> list_decline = new List<UISmallSympIcon>();
        private List<UISmallSympIcon> list_symptoms = new List<UISmallSympIcon>();
        private List<UISmallSympIcon> list_buff = new List<UISmallSympIcon>();
        private List<UISmallSympIconGroup> list_sympGroup = new List<UISmallSympIconGroup>();
        /// <summary>
        /// The highlighted icon. A null argument to SetCurrentIcon only hides the highlight and
        /// leaves this field unchanged.
        /// </summary>
        private UISmallSympIcon _currentIcon;
        /// <summary>
        /// Pools of inactive icons and groups. ClearIcons pushes into them, and GetNewIcon and
        /// GetIconGroup pop from them before instantiating new prefabs.
        /// </summary>
        private Stack<UISmallSympIcon> stackIcon = new Stack<UISmallSympIcon>();
        private Stack<UISmallSympIconGroup> stackGroup = new Stack<UISmallSympIconGroup>();


        //近因1
        [SerializeField]
        private Text text_title;
        //近因2
        [SerializeField]
        private Text text_des;
        //近因3
        [SerializeField]
        private Text text_type;//「良」「恶」「特性」
        [SerializeField]
        private Text text_dura;//持续时间

        [SerializeField]
        private Image image_symp;

        #endregion

        #region 僵尸化面板（UIPanelZombieInfo）

        [SerializeField]
        private GameObject root_zombiePanel;
        [SerializeField]
        private Image img_zombiePanelBG;
        [SerializeField]
        private ButtonController btn_closeZombiePanel;
        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_decline;
        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_declineWill;
        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_declineBerserk;

        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_symp;
        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_sympCommon;
        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_sympWill;
        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_sympBerserk;

        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_buff;
        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_buffCommon;
        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_buffWill;
        [SerializeField]
        private UIZombieAnlingAttributeBar _zBar_buffBerserk;

        #endregion

        [SerializeField]
        private GameObject panel_removeConfirm;
        [SerializeField]
        private Text text_removeContent;

        /// <summary>
        /// Taken from args[0] and args[1] in OnReciveData. WaitSelectEffectAsync sends null for
        /// both, so every call goes through ?.Invoke.
        /// </summary>
        private Action onCloseCall;
        private Action<bool> onUIInputLock;

        #region 提示
        [SerializeField]
        private Text informTip;
        #endregion

        [SerializeField]
        private Sprite openLabelNormal;
        [SerializeField]
        private Sprite openLabelZombify;
        [SerializeField]
        private Sprite openLabelLightNormal;
        [SerializeField]
        private Sprite openLabelLightZombify;
        [SerializeField]
        private Sprite sympBgCommon;
        [SerializeField]
        private Sprite sympBgWill;
        [SerializeField]
        private Sprite sympBgBerserk;
        [SerializeField]
        private Sprite zombieBgCommon;
        [SerializeField]
        private Sprite zombieBgWill;
        [SerializeField]
        private Sprite zombieBgBerserk;

        #region 移除近因模式
        /// <summary>
        /// Set in OnReciveData: RemoveSymptom when the args carry an operation, Normal otherwise.
        /// OnPage works only in Normal.
        /// </summary>
        private PageMode _pageMode;
        /// <summary>
        /// Selecting until the first valid submit, Confirm while panel_removeConfirm is shown.
        /// OnCancel and OnSubmit both branch on it.
        /// </summary>
        private RemoveMode _removeMode;
        private Action<Symptom> removeAction;
        private Inventory.ItemReference _tempSaveItem;
        #endregion

        #region 新移除接口

        /// <summary>
        /// The operation being served in selection mode. SetCurrentIcon writes its PendingTarget on
        /// every highlight change, and OnSubmit in Confirm writes its Target. OnEnable resets it to
        /// null.
        /// </summary>
        private EffectOperationBase _operation;

        private enum PageMode
        {
            Normal = 0,
            RemoveSymptom = 1,
        } 
        private enum RemoveMode
        {
            Selecting = 0,
            Confirm = 1,            
        }

        #endregion

        /// <summary>
        /// Assigning WaitSelectEffectAsync to the service's hook sends later selection requests to
        /// this instance and replaces any handler assigned earlier. Both close buttons go to
        /// CloseSubPanel, which hides both sub panels whichever is open.
        /// </summary>
        private void Awake()
        {
            AnlingService.WaitSelectSymptomAsyncImpl = WaitSelectEffectAsync;

            GetComponent<SF.BaseUI>().AddReciveDataHandler(OnReciveData);
            btn_openSubPanel.AddListener(ShowSubPanel);
            btn_closeSympPanel.AddListener(CloseSubPanel);
            btn_closeZombiePanel.AddListener(CloseSubPanel);
        }

        private void Start() 
        {
            OnInitInputDeviceListen();
        }

        #region 接收按键
        /// <summary>
        /// Applies the current device's button label once, then listens for changes. OnDestroy
        /// removes the listener.
        /// </summary>
        private void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// These subscriptions are matched one for one in OnDisable, so navigation, cancel, submit
        /// and page input only reach a dialog that is enabled.
        /// </summary>
        private void OnEnable()
        {
            UISystem.NavigateBtnEvent += OnNavigate;
            UISystem.CancelEvent += OnCancel;
            UISystem.SubmitEvent += OnSubmit;
            UISystem.PageRight2Event += OnPage;

            // Clears any operation left from an earlier selection, so a plain opening does not
            // inherit it. OnReciveData sets it again when the args carry one.
            _operation = null;

            string title_symptom = Language.GetTheTranslation("UI/Status/Symptom") + " & " + Language.GetTheTranslation("UI/Status/AddEffect");//近因 & 附加效果条目名称
            text_sympBuffTitle.text = title_symptom;
        }

        private void OnDisable()
        {
            UISystem.NavigateBtnEvent -= OnNavigate;
            UISystem.CancelEvent -= OnCancel;
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.PageRight2Event -= OnPage;


            // Removes the public submit and cancel listeners that OnReciveData or the confirm-mode
            // methods registered.
            PublicButtonController.Instance().ClearPublicButtons();
        }

        #endregion

        /// <summary>
        /// args[0] is the close callback and args[1] the input-lock callback. An array longer than
        /// two means selection mode, and the operation is read from index 3, which matches the
        /// four-element array WaitSelectEffectAsync sends.
        /// </summary>
        private async void OnReciveData(object[] args)
        {
            onCloseCall = (Action)args[0];
            onUIInputLock = (Action<bool>)args[1];

            //填入数据
            ClearIcons();
            RefreshStatusPanelInfo();
            RefreshSubPanelInfo();
            //示例设置
            bool showSubmit;
            if (args.Length > 2)
            {
                // Raising _selecting keeps WaitSelectEffectAsync polling until OnCancel or
                // OnSubmit lowers it again.
                _selecting = true;
                _operation = (EffectOperationBase)args[3];
                EnterSymptomRemoveMode();
                showSubmit = true;
                btn_closeSympPanel.gameObject.SetActive(false);
            }
            else
            {
                _pageMode = PageMode.Normal;
                showSubmit = false;
                btn_closeSympPanel.gameObject.SetActive(true);
            }
            // Public buttons are registered only after four yields. Anything running in between
            // sees the icons built but no submit or cancel listener yet.
            await Task.Yield();
            await Task.Yield();
            await Task.Yield();
            await Task.Yield();
            PublicButtonController.Instance().AddSubmit1Listener(OnSubmit, showSubmit);
            PublicButtonController.Instance().AddCancelListener(OnCancel);
            PublicButtonController.Instance().ShowFullNavigation();

            // The decline count includes paused declines. The symptom count comes from the service
            // rather than from list_symptoms.Count, so the two can differ.
            text_infectState.text = list_decline.Count.ToString();
            int current = AnlingService.GetCurrentAvailableSymptomCount();
            _ = current == list_symptoms.Count ? "" : $" ({string.Format(Language.GetTheTranslation("UI/Status/ActiveSymptom/Amount"), current)})";
            text_symotomsCount.text = current.ToString();//激活的近因数量
            text_buffCount.text = list_buff.Count.ToString();

            // Default highlight order is the first decline, then the first symptom, then the first
            // buff. With all rows empty it stays null, and SetCurrentIcon then hides the highlight
            // and blanks the info texts.
            UISmallSympIcon defaultIcon = null;
            if (list_decline.Count > 0)
                defaultIcon = list_decline[0];
            else if (list_symptoms.Count > 0)
                defaultIcon = list_symptoms[0];
            else if (list_buff.Count > 0)
                defaultIcon = list_buff[0];

            // Selection mode prefers the first symptom, because symptoms are the usual targets.
            // With no symptoms it falls back to the same default as normal mode.
            if (_pageMode == PageMode.RemoveSymptom)
            {
                if (list_symptoms.Count > 0)
                    SetCurrentIcon(list_symptoms[0], true);
                else
                    SetCurrentIcon(defaultIcon, true);
            }
            else
                SetCurrentIcon(defaultIcon, true);


            SetInformTip();
        }

        /// <summary>
        /// Ignored while the confirm panel is up, when nothing is highlighted, or when the symptom
        /// panel is closed. While the zombie panel is shown instead, the arrow keys do nothing.
        /// </summary>
        private void OnNavigate(Vector2 value)
        {
            if (panel_removeConfirm.activeSelf)
                return;

            if (_currentIcon == null)
                return;

            if (!IsSympPanelOpen)
                return;

            UISmallSympIcon target = null;

            // A direction counts only when one axis passes 0.2 and the other stays within ±0.2.
            // For example, (0.9, 0.1) moves right, while the diagonal (0.5, 0.5) matches no
            // direction and nothing moves.
            bool up = value.y > 0.2f && Mathf.Abs(value.x) <= 0.2f;
            bool down = value.y < -0.2f && Mathf.Abs(value.x) <= 0.2f;
            bool left = value.x < -0.2f && Mathf.Abs(value.y) <= 0.2f;
            bool right = value.x > 0.2f && Mathf.Abs(value.y) <= 0.2f;
            if (up)
            {
                // Neighbours come from the explicit navigation that BuildNavigation set on each
                // icon's Selectable. A neighbour without a UISmallSympIcon leaves target null, so
                // the highlight stays where it is.
                UnityEngine.UI.Selectable selectable = _currentIcon.GetSelectable.FindSelectableOnUp();
                if (selectable != null)
                    target = selectable.GetComponent<UISmallSympIcon>();
            }

            else if (down)
            {
                UnityEngine.UI.Selectable selectable = _currentIcon.GetSelectable.FindSelectableOnDown();
                if (selectable != null)
                    target = selectable.GetComponent<UISmallSympIcon>();
            }

            else if (left)
            {
                UnityEngine.UI.Selectable selectable = _currentIcon.GetSelectable.FindSelectableOnLeft();
                if (selectable != null)
                    target = selectable.GetComponent<UISmallSympIcon>();
            }

            else if (right)
            {
                UnityEngine.UI.Selectable selectable = _currentIcon.GetSelectable.FindSelectableOnRight();
                if (selectable != null)
                    target = selectable.GetComponent<UISmallSympIcon>();
            }

            if (target != null)
                SetCurrentIcon(target);
        }

        /// <summary>
        /// In selection mode, cancelling while still selecting abandons the whole request. It hides
        /// the dialog and clears _selecting without writing the operation's Target. Cancelling from
        /// the confirm panel only steps back to selecting.
        /// </summary>
        private void OnCancel()
        {
            if (_pageMode == PageMode.RemoveSymptom)
            {
                switch (_removeMode)
                {
                    case RemoveMode.Selecting:
                        CloseSubPanel();
                        onCloseCall?.Invoke();
                        GameUI.Instance.Dialog.Hide("Dialog_CharacterStatus");
                        _selecting = false;
                        break;
                    case RemoveMode.Confirm:
                        ExitConfirmMode();
                        break;
                }
                return;
            }

            // In normal mode, cancel closes any open sub panel and hands control back to the
            // opener's callback.
            CloseSubPanel();
            onCloseCall?.Invoke();
        }

        private void OnSubmit()
        {
            // Submit is honoured only when the public submit1 button is active and interactable.
            // SetCurrentIcon turns interactability off in selection mode for icons the operation
            // cannot take, so this gate filters invalid picks.
            if(!PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.submit1) ||
                !PublicButtonController.Instance().GetSubmit1ButtonController().IsInteractable)
            {
                return;
            }

            switch (_removeMode)
            {
                case RemoveMode.Selecting:
                    if (_currentIcon != null)
                    {
                        string tip = string.Empty;
                        // The operation builds the confirm text for the highlighted effect.
                        // EnterConfirmMode leaves the text blank when the tip is null or empty.
                        tip = _operation.GetTipContent(_currentIcon.GetSympInfo.Effect);
                        EnterConfirmMode(tip);
                    }
                    break;
                case RemoveMode.Confirm:
                    if (_currentIcon != null)
                    {
                        // Delivers the result. WaitSelectEffectAsync returns once _selecting turns
                        // false, and its caller reads the choice from this Target.
                        _operation.Target = _currentIcon.GetSympInfo.Effect;

                        _selecting = false;
                        ExitConfirmMode();
                        CloseSubPanel();
                        GameUI.Instance.Dialog.Hide("Dialog_CharacterStatus");
                    }
                    break;
            }
        }

        /// <summary>
        /// Toggles the sub panel only in normal mode. In selection mode the symptom panel is forced
        /// open and must stay open.
        /// </summary>
        private void OnPage()
        {
            if (_pageMode != PageMode.Normal)
                return;

            if (IsSympPanelOpen || IsZombiePanelOpen)
                CloseSubPanel();
            else
                ShowSubPanel();
        }

        #region 菜单主面板
        private void RefreshStatusPanelInfo()
        {
           _basicStatusAnling.Refresh();
           _basicStatusCody.Refresh();
        }

        #endregion

        #region 左侧子菜单面板
        /// <summary>
        /// Queried on every access, so a form change shows up the next time a panel is opened or
        /// the sprites are refreshed.
        /// </summary>
        private bool AnlingIsZombie
        {
            get
            {
                return WorldService.GetMainPlayerType() == MemberType.Zombie;
            }
        }

        /// <summary>
        /// A zombie main player gets the attribute-conversion panel, and a human gets the symptom
        /// panel. Each one hides the open label while it is shown.
        /// </summary>
        private void ShowSubPanel()
        {
            if (AnlingIsZombie)
                ShowZombiePanel(true);
            else
                ShowSympPanel(true);
        }

        private void CloseSubPanel()
        {
            ShowZombiePanel(false);
            ShowSympPanel(false);
        }

        /// <summary>
        /// declineBalance is the decline count at category index 1 minus the one at index 0. Zero
        /// picks the common background, a positive value the will one, and a negative value the
        /// berserk one. For example, 3 and 1 give 2, so the will sprites are used. The open-label
        /// sprites follow the player's form, not the balance.
        /// </summary>
        private void CheckAnlingIsZombie(int declineBalance)
        {
            bool isHuman = !AnlingIsZombie;//主角是否人态

            img_openLabel.sprite = isHuman ? openLabelNormal : openLabelZombify;
            img_openLabelLight.sprite = isHuman ? openLabelLightNormal : openLabelLightZombify;

            Sprite bg = declineBalance == 0 ? sympBgCommon : declineBalance > 0 ? sympBgWill : sympBgBerserk;
            img_anlingBG.sprite = bg;

            img_zombiePanelBG.sprite = declineBalance == 0 ? zombieBgCommon : declineBalance > 0 ? zombieBgWill : zombieBgBerserk;
        } 

        private void RefreshSubPanelInfo()
        {
            // Indexed by the integer value of DeclineCategoryType. A category value outside 0..1
            // would throw IndexOutOfRangeException here.
            int[] declineCountByCategory = new int[2];

            //创建病态icon
            var declines = AnlingService.GetCurrentDeclines();
            var pausedDeclines = GameWorldBase.Instance.anling.PausedEffects;
            // Active declines go first, then paused ones, into the same row. Paused ones pass true
            // to SetInfo, and both kinds add to the category counts.
            for (int i = 0; i < declines.Length; i++)
            {
                UISmallSympIcon icon = GetNewIcon();
                icon.transform.SetParent(content_decline);
                icon.BaseSetting(UISmallSympIcon.SympIconType.Decline, i);
                SymptomIconInfo info = CreateIconInfo(UISmallSympIcon.SympIconType.Decline, declines[i].id, SymptomLevelType.UIGlobal, 0);
                info.Effect = declines[i];
                icon.SetInfo(info);
                list_decline.Add(icon);

                DeclineCategoryType decCat = AnlingService.GetDeclineCategoryType(declines[i].id);
                declineCountByCategory[(int)decCat]++;
            }

            for (int i = 0; i < pausedDeclines.Count; i++)
            {
                UISmallSympIcon icon = GetNewIcon();
                icon.transform.SetParent(content_decline);
                icon.BaseSetting(UISmallSympIcon.SympIconType.Decline, i);
                SymptomIconInfo info = CreateIconInfo(UISmallSympIcon.SympIconType.Decline, pausedDeclines[i].effect.id, SymptomLevelType.UIGlobal, 0);
                info.Effect = pausedDeclines[i].effect;
                icon.SetInfo(info,true);
                list_decline.Add(icon);

                DeclineCategoryType decCat = AnlingService.GetDeclineCategoryType(pausedDeclines[i].effect.id);
                declineCountByCategory[(int)decCat]++;
            }

            //创建近因icon
            var symptoms = AnlingService.GetCurrentSymptoms();
            // Symptom icons are not parented here. The grouping loop below places each one into a
            // group under content_symptoms together with its paired buff.
            for (int i = 0; i < symptoms.Length; i++)
            {
                UISmallSympIcon icon = GetNewIcon();
                icon.BaseSetting(UISmallSympIcon.SympIconType.Symptom, i);
                SymptomIconInfo info = CreateIconInfo(UISmallSympIcon.SympIconType.Symptom, symptoms[i].id, (SymptomLevelType)symptoms[i].level, symptoms[i].RemainTime, symptoms[i]);
                info.Effect = symptoms[i];
                icon.SetInfo(info);
                list_symptoms.Add(icon);
            }

            //创建附加效果icon
            var additions = symptoms.Select(x =>
            {
                foreach(var each in GameWorldBase.Instance.anling.Effects)
                {
                    if (each is AdditionalEffect ae && ae.OwnerGuid == x.Guid)
                        return ae;
                }
                AdditionalEffect effect = new AdditionalEffect(System.Guid.NewGuid());
                effect.id = "EmptyBuff";
                effect.OwnerGuid = x.Guid;
                return effect;
            }).ToArray();
            for (int i = 0; i < additions.Length; i++)
            {
                UISmallSympIcon icon = GetNewIcon();
                icon.BaseSetting(UISmallSympIcon.SympIconType.Buff, i);
                // A buff icon shows the remaining time of its owning symptom, since the index
                // matches the symptom array.
                SymptomIconInfo info = CreateIconInfo(UISmallSympIcon.SympIconType.Buff, additions[i].id, SymptomLevelType.UIGlobal, symptoms[i].RemainTime);
                info.Effect = additions[i];
                icon.SetInfo(info);
                list_buff.Add(icon);
            }

            // Each group holds one symptom icon and the buff at the same index, so a column in the
            // symptom row lines up with the same column in the buff row.
            for (int i = 0; i < symptoms.Length; i++)
            {
                UISmallSympIcon symptomIcon = list_symptoms[i];
                UISmallSympIcon addiEffIcon = list_buff[i];

                UISmallSympIconGroup iconGroup = GetIconGroup();
                iconGroup.AddIcons(symptomIcon, addiEffIcon);
                iconGroup.transform.SetParent(content_symptoms);

                list_sympGroup.Add(iconGroup);
            }

            // Navigation is built only after all three rows are filled, because neighbour lookups
            // read the final list lengths.
            BuildNavigation();
            CheckAnlingIsZombie(declineCountByCategory[1] - declineCountByCategory[0]);
            RefreshZombieInfo();
        }

        private void ShowSympPanel(bool show)
        {
            root_openPanelLabel.gameObject.SetActive(!show);
            root_sympPanel.gameObject.SetActive(show);
        }

        private bool IsSympPanelOpen
        {
            get
            {
                return root_sympPanel.gameObject.activeSelf;
            }
        }

        /// <summary>
        /// Treats the rows as a grid: y=0 declines, y=1 symptoms, y=2 buffs, and x is the index
        /// within a row. Left from x=0 gets null, so there is no wrap. Right from the last icon
        /// clamps back to the same icon, so pressing it again keeps the highlight in place.
        /// </summary>
        private void BuildNavigation()
        {
            //病态导航
            for(int x = 0; x < list_decline.Count; x++)
            {
                int y = 0;
                var icon = list_decline[x];

                var up = GetSelectableByCoor(x, y - 1);
                var left = GetSelectableByCoor(x - 1, y);
                var down = GetSelectableByCoor(x, y + 1);
                // With an empty symptom row, Down from a decline skips straight to the buff row.
                // The clamp means a decline at x=4 above two buffs lands on the buff at x=1.
                if (down == null)
                    down = GetSelectableByCoor(x, y + 2);
                var right = GetSelectableByCoor(x + 1, y);

                icon.SetNavigation(UIItemSlot.NavigationDirection.Left, left);
                icon.SetNavigation(UIItemSlot.NavigationDirection.Up, up);
                icon.SetNavigation(UIItemSlot.NavigationDirection.Right, right);
                icon.SetNavigation(UIItemSlot.NavigationDirection.Down, down);
            }

            //近因导航
            for (int x = 0; x < list_symptoms.Count; x++)
            {
                int y = 1;
                var icon = list_symptoms[x];

                var up = GetSelectableByCoor(x, y - 1);
                var left = GetSelectableByCoor(x - 1, y);
                var down = GetSelectableByCoor(x, y + 1);
                var right = GetSelectableByCoor(x + 1, y);

                icon.SetNavigation(UIItemSlot.NavigationDirection.Left, left);
                icon.SetNavigation(UIItemSlot.NavigationDirection.Up, up);
                icon.SetNavigation(UIItemSlot.NavigationDirection.Right, right);
                icon.SetNavigation(UIItemSlot.NavigationDirection.Down, down);
            }

            //附加效果导航
            for (int x = 0; x < list_buff.Count; x++)
            {
                int y = 2;

                var icon = list_buff[x];

                var up = GetSelectableByCoor(x, y - 1);
                // The mirror case: with an empty symptom row, Up from a buff goes to the decline
                // row.
                if(up == null)
                    up = GetSelectableByCoor(x, y - 2);
                var left = GetSelectableByCoor(x - 1, y);
                var down = GetSelectableByCoor(x, y + 1);
                var right = GetSelectableByCoor(x + 1, y);

                icon.SetNavigation(UIItemSlot.NavigationDirection.Left, left);
                icon.SetNavigation(UIItemSlot.NavigationDirection.Up, up);
                icon.SetNavigation(UIItemSlot.NavigationDirection.Right, right);
                icon.SetNavigation(UIItemSlot.NavigationDirection.Down, down);
            }
        }

        /// <summary>
        /// Returns null for a negative x, for a y outside 0..2, or for an empty row. An x past the
        /// row's end clamps to the last icon; for example, x=5 in a three-icon row returns index 2.
        /// </summary>
        private UnityEngine.UI.Selectable GetSelectableByCoor(int x, int y)
        {
            if (x >= 0)
            {
                switch(y)
                {
                    case 0:
                        if (list_decline.Count > 0)
                        {
                            if (x < list_decline.Count)
                                return list_decline[x].GetSelectable;
                            else
                                return list_decline[list_decline.Count - 1].GetSelectable;
                        }
                        break;
                    case 1:
                        if (list_symptoms.Count > 0)
                        {
                            if (x < list_symptoms.Count)
                                return list_symptoms[x].GetSelectable;
                            else
                                return list_symptoms[list_symptoms.Count - 1].GetSelectable;
                        }
                        break;
                    case 2:
                        if (list_buff.Count > 0)
                        {
                            if (x < list_buff.Count)
                                return list_buff[x].GetSelectable;
                            else
                                return list_buff[list_buff.Count - 1].GetSelectable;
                        }
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// The scroll tween of the current highlight. It is killed before a new one starts, so a
        /// quick run of moves never leaves two tweens fighting over the scrollbar.
        /// </summary>
        private Tween _tween;

        /// <summary>
        /// Moves the highlight, scrolls the icon into view and shows its details. In selection mode
        /// it also decides whether submit is allowed, and it keeps the operation's PendingTarget in
        /// step with the highlight.
        /// </summary>
        public void SetCurrentIcon(UISmallSympIcon icon,bool naviInput = true)
        {
            if(icon == null)
            {
                _highLight.gameObject.SetActive(false);
                ShowSympInfo(null);
                return;
            }

            // Deselects the previous icon first, so only one icon ever shows the selected state.
            if(_currentIcon != null)
            {
                _currentIcon.OnSelect(false);
            }
            _currentIcon = icon;
            _currentIcon.OnSelect(true);
            _highLight.gameObject.SetActive(true);

            var iconScrollBar = null as Scrollbar;
            var iconScrollRect = null as ScrollRect;
            switch (_currentIcon.GetIconType)
            {
                case UISmallSympIcon.SympIconType.Decline:
                    iconScrollBar = scrollbar_decline;
                    iconScrollRect = scrollRect_decline;
                    break;
                case UISmallSympIcon.SympIconType.Symptom:
                case UISmallSympIcon.SympIconType.Buff:
                    iconScrollBar = scrollbar_symptoms;
                    iconScrollRect = scrollRect_symptoms;
                    break;
            }
            // Declines scroll by their own rect. Symptom and buff icons scroll by their parent
            // group's rect, because they sit inside groups within the symptom content.
            RectTransform target = _currentIcon.GetIconType == UISmallSympIcon.SympIconType.Decline ? _currentIcon.GetComponent<RectTransform>() : _currentIcon.transform.parent.GetComponent<RectTransform>();
            float val = UIService.GetScrollBarValue_Horizontal(iconScrollRect, target, 1.3f);
            // A negative value from the scroll helper means no scrolling. Otherwise the bar eases
            // to the value over 0.2 s, and SetUpdate(true) makes the ease ignore Time.timeScale.
            if (val >= 0)
            {
                if (_tween != null)
                {
                    _tween.Kill();
                    _tween = null;
                }

                _tween = DOTween.To(() => iconScrollBar.value, (x) => iconScrollBar.value = x, val, 0.2f)
                    .SetUpdate(true).Play();
            }

            // The highlight is reparented under the icon, so it moves with the icon while the row
            // scrolls.
            _highLight.transform.SetParent(icon.transform);
            _highLight.position = icon.GetIconPos;

            ShowSympInfo(_currentIcon);

            if (_pageMode == PageMode.RemoveSymptom)
            {
                bool isRemoveableSymptom = icon.GetIconType == UISmallSympIcon.SympIconType.Symptom;
                bool isDecline = icon.GetIconType == UISmallSympIcon.SympIconType.Decline;
                // Because of &&, the service lookup by Guid runs only for symptom icons. Decline
                // and buff icons get false without a lookup.
                bool isPauseable = isRemoveableSymptom && AnlingService.CheckSymptomRemovable(AnlingService.FindSymptom(_currentIcon.GetSympInfo.Effect.Guid).id);
                // Operation types not listed below leave pickable true, so any icon can be
                // confirmed for them.
                bool pickable = true;
                switch (_operation)
                {
                    case RemoveSymptomBuffAndAdditionEffectBuff remove01:
                        pickable = isPauseable;
                        break;
                    case RemoveSymptomBuff remove02:
                        pickable = isPauseable && !icon.GetSympInfo.effectRemoved;
                        break;
                    case ProlongedDuration remove03:
                        pickable = isRemoveableSymptom && icon.GetSympInfo.symptom != "SymptomActivation";
                        break;
                    case ReducedDuration remove04:
                        pickable = isRemoveableSymptom;
                        break;
                    case PauseDecline remove05:
                        pickable = isDecline;
                        break;
                }
                // Enables or disables the very submit button that OnSubmit checks, so an
                // unpickable icon cannot reach the confirm panel.
                PublicButtonController.Instance().GetSubmit1ButtonController().interactable = pickable;
            }

            if(_operation != null)
                _operation.PendingTarget = _currentIcon.GetSympInfo.Effect;
        }

        /// <summary>
        /// A null icon blanks all detail texts and hides the image.
        /// </summary>
        private void ShowSympInfo(UISmallSympIcon icon)
        {
            if(icon == null)
            {
                text_title.text = text_des.text = text_type.text = text_dura.text =  "";
                image_symp.enabled = false;
                return;
            }

            var info = icon.GetSympInfo;
            text_title.text = info._name;
            if (icon.GetSympInfo.effectRemoved)
                text_title.text += Language.GetTheTranslation("UI/Symptom/Removed");
            // The category is compared as a string against the enum names. Anything other than
            // General or Mad, including decline category names, falls through to the Will key and
            // the yellow colour.
            string str_type = info.categoryType == SymptomCategoryType.General.ToString() ? "UI/BuffType_General" : info.categoryType == SymptomCategoryType.Mad.ToString() ? "UI/BuffType_Mad" : "UI/BuffType_Will";
            text_type.text = Language.GetTheTranslation(str_type);
            text_type.color = info.categoryType == SymptomCategoryType.General.ToString() ? UIService.GetColor_General_GrayWhite :
                info.categoryType == SymptomCategoryType.Mad.ToString() ? UIService.GetColor_Mad_Pink :
                UIService.GetColor_Will_Yellow;

            // The immunity suffix appears only while the "SymptomImmunity" buff exists and the
            // icon has immunity data. A count of -1, set by CreateIconInfo when there is no data,
            // adds nothing.
            if (AnlingService.GetBuff("SymptomImmunity") is not null)
            {
                string text = info.immuLastCount >= 0 ? $" [{string.Format(Language.GetTheTranslation("UI/Immunity"), info.immuLastCount)}]" : "";
                text_type.text += text;
            }

            
            text_des.text = info.symptom_description;
            //将持续时间由秒替换为小时整数
            int seconds = info.symptomDuration; 
            // Whole hours, using integer division, so 7300 s shows 2. CreateIconInfo clamps
            // durations to at least 0, so its infos always take the hour branch, and declines,
            // built with 0, show 0.
            text_dura.text = seconds < 0 ? Language.GetTheTranslation("UI/Duration") : $"{seconds / 3600}" + Language.GetTheTranslation("UI_Hour");

            image_symp.enabled = true;
            image_symp.sprite = info.symptom_image;
        }

        /// <summary>
        /// Collects the title, description, icon, category, immunity progress and removed flag for
        /// one effect id. Callers overwrite Effect with the instance afterwards.
        /// </summary>
        private SymptomIconInfo CreateIconInfo(UISmallSympIcon.SympIconType iconType, string symp,SymptomLevelType level, int duration, Symptom _sympInstance = null)
        {
            var (title,description,image) = (
                AnlingService.GetSymptomPlainTitle(symp, level),
                AnlingService.GetSymptomDescription(symp, level),
                AnlingService.GetSymptomIcon(symp));
            
            var immuData = AnlingService.GetImmunityData(symp);

            // Remaining hits until immunity is needCount minus currentCount, floored at 0. For
            // example, 5 and 3 give 2, and 5 and 6 give 0. The value stays -1 when the effect has
            // no immunity data.
            int immuLastCount = -1;
            if (immuData != null)
            {
                immuLastCount = immuData.needCount - immuData.currentCount;
                immuLastCount = immuLastCount <= 0 ? 0 : immuLastCount;
            }

            // Decline and buff icons take their category from the decline lookup, and only symptom
            // icons use the symptom lookup. effectRemoved reads _sympInstance.Guid only for
            // symptom icons, so symptom calls must pass the instance.
            return new SymptomIconInfo
            {
                _name = title,
                categoryType = iconType != UISmallSympIcon.SympIconType.Symptom ? AnlingService.GetDeclineCategoryType(symp).ToString() : AnlingService.GetSymptomCategory(symp).ToString(),
                immuLastCount = immuLastCount,
                symptom = symp,
                symptomDuration = Mathf.Max(duration, 0),
                symptom_description = description,
                symptom_image = image,
                effectRemoved = iconType == UISmallSympIcon.SympIconType.Symptom && AnlingService.CheckSymptomEffectRemoved(_sympInstance.Guid),
                Effect = _sympInstance,
            };
        }

        /// <summary>
        /// Stops both tweens and clears the references, so a later Kill is not called on a finished
        /// tween.
        /// </summary>
        private void TryKillTween()
        {
            if (_tween != null)
            {
                _tween.Kill();
                _tween = null;
            }
            if (_tween2 != null)
            {
                _tween2.Kill();
                _tween2 = null;
            }
        }

        private Tween _tween2;

        #endregion

        #region 僵尸化面板
        private bool IsZombiePanelOpen
        {
            get 
            {
                return root_zombiePanel.gameObject.activeSelf;
            }
        }

        /// <summary>
        /// Paired with ShowSympPanel: whichever panel is shown hides the open label, and hiding
        /// both restores it.
        /// </summary>
        private void ShowZombiePanel(bool show)
        {
            root_openPanelLabel.gameObject.SetActive(!show);
            root_zombiePanel.gameObject.SetActive(show);
        }

        /// <summary>
        /// Fills each bar with a count and a localized detail line built from the conversion data.
        /// The decline total is the will count plus the berserk count.
        /// </summary>
        private void RefreshZombieInfo()
        {
            string strBuff = Language.GetTheTranslation("UI/Status/AttrConvention/Num/Buff");

           var conInfo = AnlingService.GetZombieConversionInfo();

            //病态标记数
            int declineCount = conInfo.OriginInfo.totalWillDeclineCount;
            int madDeclineCount = conInfo.OriginInfo.totalBerserkDeclineCount;
            int anyDecline = declineCount + madDeclineCount;
            _zBar_decline.SetInfo(anyDecline, null);

            string detailInfo = string.Format(Language.GetTheTranslation("UI/Status/AttrConvention/Num/Will/Decline"), conInfo.EarlyMadTime);
            _zBar_declineWill.SetInfo(declineCount, detailInfo);

            detailInfo = string.Format(Language.GetTheTranslation("UI/Status/AttrConvention/Num/Mad/Decline"), conInfo.ExtendedMadTime);
            _zBar_declineBerserk.SetInfo(madDeclineCount, detailInfo);


            //近因标记数
            int sympCount = conInfo.OriginInfo.totalSymptomCount;
            int willSympCount = conInfo.OriginInfo.totalWillSymptomCount;
            int madSympCount = conInfo.OriginInfo.totalBerserkSymptomCount;
            // Common symptoms are whatever is neither will nor berserk. For example, 7 total with
            // 2 will and 1 berserk leaves 4.
            int commonSympCount = sympCount - willSympCount - madSympCount;
            detailInfo = "- " + string.Format(Language.GetTheTranslation("UI/Status/AttrConvention/Num/All/Symptoms"), conInfo.ReducedHpUpperLimitValue);
            _zBar_symp.SetInfo(sympCount, detailInfo);

            _zBar_sympCommon.SetInfo(commonSympCount, null);

            detailInfo = "+ " + string.Format(strBuff, conInfo.ReducedDamageTaken);
            _zBar_sympWill.SetInfo(willSympCount, detailInfo);

            detailInfo = "+ " + string.Format(strBuff, conInfo.IncreasedAttackPowerValue);
            _zBar_sympBerserk.SetInfo(madSympCount, detailInfo);


            //buff标记数
            int buffCount = conInfo.OriginInfo.totalAdditionalEffectCount;
            int willBuffCount = conInfo.OriginInfo.totalWillAdditionalEffectCount;
            int madBuffCount = conInfo.OriginInfo.totalBerserkAdditionalEffectCount;
            int commonBuffCount = buffCount - willBuffCount - madBuffCount;
            detailInfo = "+ " + string.Format(Language.GetTheTranslation("UI/Status/AttrConvention/Num/All/Buff"), conInfo.RecoverHpPerHour);
            _zBar_buff.SetInfo(buffCount, detailInfo);

            _zBar_buffCommon.SetInfo(commonBuffCount, null);

            // The fractions are turned into percentages with one decimal place: 0.125 becomes
            // "12.5", and "%" is appended after the localized template.
            detailInfo = "+ " + string.Format(strBuff, string.Format("{0:F1}", conInfo.ReducedDamagePercent * 100)) + "%";
            _zBar_buffWill.SetInfo(willBuffCount, detailInfo);

            detailInfo = "+ " + string.Format(strBuff, string.Format("{0:F1}", conInfo.IncreasedAttackPowerPercent * 100)) + "%";
            _zBar_buffBerserk.SetInfo(madBuffCount, detailInfo);
        }
        #endregion

        #region 对象池相关
        /// <summary>
        /// Reuses a pooled icon when one is available, otherwise instantiates under this transform.
        /// Both paths call SetOwner, and the caller is responsible for reparenting the icon into a
        /// row.
        /// </summary>
        private UISmallSympIcon GetNewIcon()
        {
            if (stackIcon.Count > 0)
            {
                UISmallSympIcon _p = stackIcon.Pop();
                _p.gameObject.SetActive(true);
                _p.SetOwner(this);
                return _p;
            }
            else
            {
                var newp = Instantiate(prefab_smallIcon, transform);
                newp.SetOwner(this);
                return newp;
            }
        }

        /// <summary>
        /// Deselecting first means a reused icon never starts with a stale selected look.
        /// Reparenting to the dialog root takes it out of its row or group before it is deactivated
        /// and pooled.
        /// </summary>
        private void ReturnIcon(UISmallSympIcon icon)
        {
            icon.OnSelect(false);
            icon.transform.SetParent(transform);
            icon.gameObject.SetActive(false);
            stackIcon.Push(icon);
        }

        /// <summary>
        /// Returns every icon, then every group, and empties all four lists. _currentIcon still
        /// points at its pooled icon until the next SetCurrentIcon.
        /// </summary>
        private void ClearIcons()
        {
            foreach(var icon in list_decline)
            {
                ReturnIcon(icon);
            }
            foreach (var icon in list_buff)
            {
                ReturnIcon(icon);
            }
            foreach (var icon in list_symptoms)
            {
                ReturnIcon(icon);
            }
            list_decline.Clear();
            list_buff.Clear();
            list_symptoms.Clear();

            foreach(var icon in list_sympGroup)
            {
                ReturnGroup(icon);
            }
            list_sympGroup.Clear();
        }


        /// <summary>
        /// The same pooling as icons. A reused group is reactivated but not reset here, so AddIcons
        /// must set its contents.
        /// </summary>
        private UISmallSympIconGroup GetIconGroup()
        {
            if(stackGroup.Count > 0)
            {
                UISmallSympIconGroup _p = stackGroup.Pop();
                _p.gameObject.SetActive(true);
                return _p;
            }
            else
            {
                return Instantiate(prefab_smallIconGroup, transform);
            }
        }

        private void ReturnGroup(UISmallSympIconGroup group)
        {
            group.transform.SetParent(transform);
            group.gameObject.SetActive(false);
            stackGroup.Push(group);
        }

        #endregion

        #region 输入设备
        /// <summary>
        /// All three panel buttons show the same label, the one for the open-panel button on the
        /// current platform.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            btn_openSubPanel.text = btn_closeSympPanel.text = btn_closeZombiePanel.text = PlatformInputService.GetButtonText(ButtonDefine.openPanelOnUI);
        }
        #endregion

        #region 移除近因确认模式
        /// <summary>
        /// Locks outside UI input through the opener's callback. That callback is null when the
        /// dialog is opened through WaitSelectEffectAsync. The symptom panel opens whatever the
        /// player's form.
        /// </summary>
        private void EnterSymptomRemoveMode()
        {
            _pageMode = PageMode.RemoveSymptom;
            onUIInputLock?.Invoke(true);
            _removeMode = RemoveMode.Selecting;
            ShowSympPanel(true);
        }

        /// <summary>
        /// Clears and rebinds the public buttons for the confirm step. The mode switches to Confirm
        /// last, after the panel and listeners are in place.
        /// </summary>
        private void EnterConfirmMode(string content)
        {
            text_removeContent.text = string.Empty;
            if (!string.IsNullOrEmpty(content))
            {
                text_removeContent.text = content;
            }
            panel_removeConfirm.SetActive(true);
            PublicButtonController.Instance().ClearPublicButtons();
            PublicButtonController.Instance().AddSubmit1Listener(OnSubmit);
            PublicButtonController.Instance().AddCancelListener(OnCancel);
            _removeMode = RemoveMode.Confirm;
        }

        /// <summary>
        /// Also restores full navigation, which clearing the public buttons on entry removed.
        /// </summary>
        private void ExitConfirmMode()
        {
            panel_removeConfirm.SetActive(false);
            PublicButtonController.Instance().ClearPublicButtons();
            PublicButtonController.Instance().AddSubmit1Listener(OnSubmit);
            PublicButtonController.Instance().AddCancelListener(OnCancel);
            PublicButtonController.Instance().ShowFullNavigation();
            _removeMode = RemoveMode.Selecting;
        }
        #endregion

        /// <summary>
        /// True while a selection request is pending. Cleared by cancelling in the Selecting step
        /// or by confirming.
        /// </summary>
        private bool _selecting = false;

        /// <summary>
        /// Opens this dialog with a four-element payload, so OnReciveData takes the selection path,
        /// then yields each frame until _selecting turns false. Cancelling the token ends the wait
        /// without an exception, without hiding the dialog and without touching the operation's
        /// Target.
        /// </summary>
        private async UniTask WaitSelectEffectAsync(EffectOperationBase operation, CancellationToken token)
        {
            GameUI.Instance.Dialog.Show("Dialog_CharacterStatus").SendData(new object[] { null, null, null, operation });

            while (_selecting)
            {
                if (token.IsCancellationRequested)
                    break;
                await Task.Yield();
            }
        }

        #region 支撑提示

        /// <summary>
        /// Does nothing when no tip text is assigned.
        /// </summary>
        private void SetInformTip()
        {
            if (informTip == null)
                return;

            var temperature = CharacterService.GetMainPlayer().GetAttributeValue("Temperature");

            // The tip shows only when the main player's Temperature is at most 20 and the
            // difficulty is not Easy. For example, 20 on Easy stays hidden.
            var isFrozen = temperature <= 20f && DifficultyService.GetCurrentDifficulty() != DifficultyType.Easy;

            informTip.gameObject.SetActive(isFrozen);

            if (isFrozen)
            {

                // Rain level 0 and level 1 each pick their own localized key. Any other level
                // keeps the previous text while the tip is visible.
                if (WeatherService.GetCurrentRainLevel() == 0)
                {
                    informTip.text = Language.GetTheTranslation("Hungertip_LightRain");
                }
                else if (WeatherService.GetCurrentRainLevel() == 1)
                {
                    informTip.text = Language.GetTheTranslation("Hungertip_HeavyRain");
                }
            }
        }

        #endregion
    }
}
