/*
 * Drives a trick book dialog with two pages: an equipment page of active and passive equip slots,
 * and a book page of trick cells shown as locked, unlocked or unknown. OnReciveData takes the
 * close callback, fills both pages from the trick runtime database and subscribes tab, submit and
 * cancel input; OnDisable removes those subscriptions and clears the chooser. Selecting a slot
 * sets PanelCurrentState, which relabels the confirm button and decides what Submit and Cancel do:
 * open the chooser for an empty slot, equip the chosen trick, or unequip the selected one. After
 * each equip or unequip the slots are redrawn from the database and focus is restored by
 * SetFirstActiveGameobject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Undying;
using Undying.Service;
using Undying.World;
using SF;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using System.Threading.Tasks;
using System.Text;

/// <summary>
/// Component on the dialog object; it needs a BaseUI on the same GameObject, because Awake
/// registers OnReciveData with it, and the dialog is filled only when that data arrives.
/// </summary>
public class Dialog_TrickBook : MonoBehaviour
{
    public GameObject _trickBookSlotItem;
    public GameObject _trickEquipmentSlotItem;
    public GameObject _trickChoosePanelItem;
    public Sprite _unEquipedIcon;
    public Sprite _equipedIcon;
    [SerializeField] private Sprite lockIcon;
    public Text _unKnowIcon;

    public Transform _trickBookSlotRoot;
    public Transform _activeTrickSlotRoot;
    public Transform _passiveTrickSlotRoot;
    public Transform _unknownDescriptsMask;
    public Transform _trickChoosePanel;
    public GameObject _CloseTrickChoosePanel;
    public Scrollbar _scrollbar;

    public CanvasGroup _trickBookCanvasGroup;
    public CanvasGroup _swapButtonCanvasGroup;

    public UI_TagOption _leftButton;
    public UI_TagOption _rightButton;
    public Button _confirm;
    public Button _cancel;

    public Image _bigIcon;
    public GameObject _bigIconBackGround;
    public Text _trickName;
    public Text _rare;
    public Text _learningCondition;
    public Text _launchCondition;
    public Text _effect;

    public TrickRunTimeDatabase tricksDatabase;
    /// <summary>
    /// Book cells collected once in Awake from the children of _trickBookSlotRoot;
    /// IntilizedTrickBookItems and OnDisable work only on this cached array.
    /// </summary>
    public TrickSelected[] trickItems;

    /// <summary>
    /// Which half of the scrolled view is showing: Equipment at scrollbar value 0, TrickBook at
    /// value 1 (see OnLeft and OnRight).
    /// </summary>
    public enum _trickBookCurrentPage
    {
        Equipment,
        TrickBook
    }

    /// <summary>
    /// Mode of the confirm button: OpenTrickSelectPanel for an empty slot, EquipTrick while the
    /// chooser is open, UnEquipTrick for a filled slot.
    /// </summary>
    public enum ConfirmState
    {
        OpenTrickSelectPanel,
        EquipTrick,
        UnEquipTrick
    }

    private _trickBookCurrentPage currentPage = _trickBookCurrentPage.Equipment;

    private ConfirmState panelCurrentState;
    /// <summary>
    /// Assigning this property also rewrites the confirm button label to the translated text for
    /// the new state, so set the property, not the backing field, whenever the mode changes.
    /// </summary>
    public ConfirmState PanelCurrentState
    {
        get
        {
            return panelCurrentState;
        }
        set
        {
            panelCurrentState = value;
            switch (panelCurrentState)
            {
                case ConfirmState.OpenTrickSelectPanel:
                    _confirm.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/Trick/Select");
                    break;

                case ConfirmState.EquipTrick:
                    _confirm.GetComponent<ButtonController>().text = Language.GetTheTranslation("UI/Inventory/Equip");
                    break;

                case ConfirmState.UnEquipTrick:
                    _confirm.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/Guide/Trick/Unequip");
                    break;
            }
        }
    }

    /// <summary>
    /// Trick id that EquipTrick or UnEquipTrick acts on; set by a chooser entry or a filled slot
    /// when selected, and set to null again by CloseTrickSelectPanel and ClearItems.
    /// </summary>
    private string _currentSelectedItem;

    /// <summary>
    /// Equip slot most recently selected; ClickEquipItem calls OnEquipTrick on it to open the
    /// chooser.
    /// </summary>
    private TrickSelected _currentSelectedButton;

    /// <summary>
    /// Slot to refocus after the chooser closes or a trick is unequipped; recorded only by the
    /// input-action overload of OnSubmit.
    /// </summary>
    private TrickSelected _lastSelect;

    private void Awake()
    {
        GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);
        // Without includeInactive, only book cells active at Awake time are collected.
        trickItems = _trickBookSlotRoot.GetComponentsInChildren<TrickSelected>();
    }

    private void Start()
    {
        _leftButton.SetClickAction(OnLeft);
        _rightButton.SetClickAction(OnRight);
        _confirm.onClick.AddListener(OnSubmit);
        _cancel.onClick.AddListener(OnCancel);
    }

    private void Update()
    {

    }

    private async void OnEnable()
    {
    }

    private void OnDisable()
    {
        // Destroys any open chooser entries and unblocks raycasts, so a reopened dialog does not
        // start with a stale chooser.
        ClearItems();
        // These removals match the subscriptions added in OnReciveData; without them a disabled
        // dialog would still react to tab, cancel and submit.
        InputService.PlayerInput.UI.PageRight2.performed -= OnTab;
        InputService.PlayerInput.UI.Cancel.performed -= OnCancel;
        InputService.PlayerInput.UI.Submit.performed -= OnSubmit;
        if (_currentSelectedButton != null) _currentSelectedButton.OnDeselect();
        for (int i = 0; i < trickItems.Length; i++)
        {
            trickItems[i].OnDeselect();
        }
    }

    public System.Action actionClose;

    private async void OnReciveData(object[] args)
    {
        // args[0] is the close callback; if it is not an Action, actionClose becomes null and
        // cancel does nothing.
        actionClose = args[0] as System.Action;

        if (GameWorldBase.Instance != null)
        {
            // With no game world, tricksDatabase keeps whatever value it already had, and
            // IntilizedEquipTrickSlotItems returns without drawing the slots.
            tricksDatabase = GameWorldBase.Instance.anling.trickRunTimeDatabase;
        }

        // Both pages must be filled before input is subscribed, because the slot callbacks set
        // here are what Submit and Cancel act on.
        IntilizedTrickBookItems();
        IntilizedEquipTrickSlotItems();

        InputService.PlayerInput.UI.PageRight2.performed += OnTab;
        InputService.PlayerInput.UI.Cancel.performed += OnCancel;
        InputService.PlayerInput.UI.Submit.performed += OnSubmit;

        PanelCurrentState = ConfirmState.OpenTrickSelectPanel;
        // Clears focus first so no stale selection from the last opening stays highlighted.
        EventSystem.current.SetSelectedGameObject(null);

        // Waits one frame before choosing focus and page, so it happens after this call has
        // returned.
        await Task.Yield();
        // Snaps the scrollbar to the equipment page with no animation and sets currentPage to
        // Equipment before the switch below reads it.
        OnLeftFast();
        switch (currentPage)
        {
            case _trickBookCurrentPage.Equipment:
                _leftButton.SetSelect(true);
                _rightButton.SetSelect(false);
                if (_activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>().Length > 0)
                {
                    EventSystem.current.SetSelectedGameObject(_activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>()[0].gameObject);
                }
                break;

            case _trickBookCurrentPage.TrickBook:
                _leftButton.SetSelect(false); ;
                _rightButton.SetSelect(true);
                if (_trickBookSlotRoot.GetComponentsInChildren<TrickSelected>().Length > 0)
                {
                    EventSystem.current.SetSelectedGameObject(_trickBookSlotRoot.GetComponentsInChildren<TrickSelected>()[0].gameObject);
                }
                break;
        }
    }

    /// <summary>
    /// Draws every active and passive equip slot the character currently has: a slot with an index
    /// below the equipped count shows that trick, and the rest show as empty.
    /// </summary>
    public void IntilizedEquipTrickSlotItems()
    {
        if (GameWorldBase.Instance == null)
        {
            return;
        }

        // includeInactive is true because unused slots can be hidden; IntilizedSingleSlot
        // activates each slot it fills. The loops below need at least as many child slots as the
        // equip counters.
        TrickSelected[] activeTrickItems = _activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>(true);
        TrickSelected[] passiveTrickItems = _passiveTrickSlotRoot.GetComponentsInChildren<TrickSelected>(true);

        for (int i = 0; i < GameWorldBase.Instance.anling.ActiveTrickEquipCounter; i++)
        {
            IntilizedSingleSlot(activeTrickItems[i], i, true);
        }

        for (int i = 0; i < GameWorldBase.Instance.anling.PassiveTrickEquipCounter; i++)
        {
            IntilizedSingleSlot(passiveTrickItems[i], i, false);
        }
    }

    /// <summary>
    /// Enables and shows one slot, then picks its look by position. For example, with three active
    /// slots and equipedActiveTrick holding one id, index 0 becomes an equipped slot and indexes 1
    /// and 2 become empty slots.
    /// </summary>
    private void IntilizedSingleSlot(TrickSelected slot, int index, bool isActive)
    {
        slot.GetComponent<Button>().interactable = true;
        slot.gameObject.SetActive(true);

        List<string> equipedTrickList;
        if (isActive)
        {
            equipedTrickList = tricksDatabase.equipedActiveTrick;
        }
        else
        {
            equipedTrickList = tricksDatabase.equipedPassiveTrick;
        }
        if (index < equipedTrickList.Count)
        {
            SetEquipedSlot(slot, equipedTrickList[index]);
        }
        else
        {
            SetUnEquipedSlot(slot, isActive);
        }
    }

    /// <summary>
    /// Redraws the equip slots from the database after equipping or unequipping. It looks slots up
    /// without includeInactive, so it relies on IntilizedEquipTrickSlotItems having already
    /// activated them.
    /// </summary>
    public void ResfreshActiveTrickSlot()
    {
        for (int i = 0; i < GameWorldBase.Instance.anling.ActiveTrickEquipCounter; i++)
        {
            TrickSelected slot = _activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>()[i];
            string trickId;
            if (i < tricksDatabase.equipedActiveTrick.Count)
            {
                trickId = tricksDatabase.equipedActiveTrick[i];
                SetEquipedSlot(slot, trickId);
            }
            else
            {
                SetUnEquipedSlot(slot, true);
            }
        }

        for (int i = 0; i < GameWorldBase.Instance.anling.PassiveTrickEquipCounter; i++)
        {
            TrickSelected slot = _passiveTrickSlotRoot.GetComponentsInChildren<TrickSelected>()[i];
            string trickId;
            if (i < tricksDatabase.equipedPassiveTrick.Count)
            {
                trickId = tricksDatabase.equipedPassiveTrick[i];
                SetEquipedSlot(slot, trickId);
            }
            else
            {
                SetUnEquipedSlot(slot, false);
            }
        }
    }

    /// <summary>
    /// Marks a slot as holding trickId: equipped frame, the trick's small icon, and a select
    /// callback that sets the mode to UnEquipTrick.
    /// </summary>
    private void SetEquipedSlot(TrickSelected slot, string trickId)
    {
        slot.GetComponent<Image>().sprite = _equipedIcon;
        slot._icon.sprite = FDFUSkillHandlerCenter.GetHandler(trickId).SmallIcon;
        slot._icon.gameObject.SetActive(true);
        slot._trickId = trickId;

        // A null onEquipTrickSelect is how SetFirstActiveGameobject tells a filled slot from an
        // empty one.
        slot.onEquipTrickSelect = null;

        slot.onTrickIconSelect = ShowTrickDescripts;

        // The lambda captures this slot and id, so selecting it later targets exactly this trick.
        slot.onSelect = () =>
        {
            _currentSelectedButton = slot;
            _currentSelectedItem = trickId;
            PanelCurrentState = ConfirmState.UnEquipTrick;
        };
    }

    /// <summary>
    /// Marks a slot as empty. Activating it opens the chooser that matches the slot's kind (active
    /// or passive), and selecting it sets the mode to OpenTrickSelectPanel and hides the
    /// description.
    /// </summary>
    private void SetUnEquipedSlot(TrickSelected slot, bool isActive)
    {
        slot.GetComponent<Image>().sprite = _unEquipedIcon;
        slot._icon.gameObject.SetActive(false);
        slot._trickId = string.Empty;

        slot.onTrickIconSelect = null;

        if (isActive)
        {
            slot.onEquipTrickSelect = OpenActiveTrickSelectPanel;
        }
        else
        {
            slot.onEquipTrickSelect = OpenPassiveTrickSelectPanel;
        }

        slot.onSelect = () =>
        {
            _currentSelectedButton = slot;
            PanelCurrentState = ConfirmState.OpenTrickSelectPanel;
            HideDescripts();
        };
    }

    /// <summary>
    /// Does nothing while the chooser is already open or when there are no unequipped active
    /// tricks; pos is where the chooser panel is placed.
    /// </summary>
    public void OpenActiveTrickSelectPanel(Vector3 pos)
    {
        if (_trickChoosePanel.gameObject.activeSelf)
        {
            return;
        }

        if (tricksDatabase.unEquipedActiveTrick.Count > 0)
        {
            OpenTrickSelectPanel(pos, tricksDatabase.unEquipedActiveTrick);
        }
    }

    /// <summary>
    /// Same guards as OpenActiveTrickSelectPanel, but uses the unequipped passive list.
    /// </summary>
    public void OpenPassiveTrickSelectPanel(Vector3 pos)
    {
        if (_trickChoosePanel.gameObject.activeSelf)
        {
            return;
        }

        if (tricksDatabase.unEquipedPassiveTrick.Count > 0)
        {
            OpenTrickSelectPanel(pos, tricksDatabase.unEquipedPassiveTrick);
        }
    }

    /// <summary>
    /// Opens the chooser at pos, blocks raycasts to the book and tab buttons, and unsubscribes tab
    /// so the page cannot change while choosing. Then it builds one entry per trick and wires grid
    /// navigation by hand.
    /// </summary>
    private async void OpenTrickSelectPanel(Vector3 pos, List<string> trickList)
    {
        _trickChoosePanel.gameObject.SetActive(true);
        _trickBookCanvasGroup.blocksRaycasts = false;
        _swapButtonCanvasGroup.blocksRaycasts = false;
        _trickChoosePanel.transform.position = pos;
        InputService.PlayerInput.UI.PageRight2.performed -= OnTab;
        PanelCurrentState = ConfirmState.EquipTrick;

        bool firstItemSelected = false;
        for (int i = 0; i < trickList.Count; i++)
        {
            string trickId = trickList[i];
            // Skips ids with no handler and ids already in equipedActiveTrick.
            if (FDFUSkillHandlerCenter.GetHandler(trickId) != null && !tricksDatabase.equipedActiveTrick.Contains(trickId))
            {
                GameObject choosingItem = Instantiate(_trickChoosePanelItem, _trickChoosePanel);
                TrickSelected choosingItemIcon = choosingItem.GetComponent<TrickSelected>();
                choosingItemIcon._icon.sprite = FDFUSkillHandlerCenter.GetHandler(trickId).SmallIcon;
                choosingItemIcon._trickId = trickList[i];
                // Selecting an entry records its id for EquipTrick and shows its description.
                choosingItemIcon.onTrickIconSelect = (id) =>
                {
                    _currentSelectedItem = id;
                    ShowTrickDescripts(id);
                };
                // Only the first entry that passes the filter above is selected.
                if (!firstItemSelected)
                {
                    firstItemSelected = true;
                    EventSystem.current.SetSelectedGameObject(choosingItem);
                }
            }
        }

        Button[] btns = _trickChoosePanel.GetComponentsInChildren<Button>();
        // The button list is taken before the delay. The grid's width and the navigation are
        // computed only after the delay.
        await Task.Delay(10);
        GridLayoutGroup grid = _trickChoosePanel.GetComponent<GridLayoutGroup>();
        // Columns that fit: (width - left and right padding + spacing) / (spacing + cell width),
        // truncated. For example, width 400, padding 20, spacing 10 and cell 80 give 390 / 90 =
        // 4.33, so 4 columns.
        int cols = (int)((grid.GetComponent<RectTransform>().rect.width - (grid.padding.right + grid.padding.left) + grid.spacing.x) / (grid.spacing.x + grid.cellSize.x));
        for (int i = 0; i < btns.Length; i++)
        {
            // Explicit navigation links each entry to its row and column neighbours, with no
            // wrapping at the edges. For example, with 6 entries in 4 columns, entry 4 starts row
            // two: left is null, up is entry 0, right is entry 5, and down is null.
            var Current_Navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit
            };

            // (i + 1) % cols == 1 marks the first column, which has no left neighbour.
            if ((i + 1) % cols == 1)
            {
                Current_Navigation.selectOnLeft = null;
            }
            else if (i >= 1)
            {
                Current_Navigation.selectOnLeft = btns[i - 1];
            }
            else
            {
                Current_Navigation.selectOnLeft = null;
            }

            // Entries in the first row have no up neighbour.
            if (i + 1 <= cols)
            {
                Current_Navigation.selectOnUp = null;
            }
            else if ((i - cols) >= 0)
            {
                Current_Navigation.selectOnUp = btns[i - cols];
            }
            else
            {
                Current_Navigation.selectOnUp = null;
            }

            // The last column and the last entry have no right neighbour.
            if ((i + 1) % cols == 0 || i + 1 == btns.Length)
            {
                Current_Navigation.selectOnRight = null;
            }
            else if (i + 1 < btns.Length)
            {
                Current_Navigation.selectOnRight = btns[i + 1];
            }
            else
            {
                Current_Navigation.selectOnRight = null;
            }

            // Down exists only when a full column step stays inside the list: with 6 entries in 4
            // columns, entry 1 goes down to 5, while entry 2 (2 + 1 + 4 = 7 > 6) has none.
            if (i + 1 + cols > btns.Length)
            {
                Current_Navigation.selectOnDown = null;
            }
            else if (i + cols < btns.Length)
            {
                Current_Navigation.selectOnDown = btns[i + cols];
            }
            else
            {
                Current_Navigation.selectOnDown = null;
            }

            Selectable selectable = btns[i];
            selectable.navigation = Current_Navigation;
        }
    }

    /// <summary>
    /// Reverses OpenTrickSelectPanel: resubscribes tab, restores raycasts, destroys the entries,
    /// clears the chosen id and mode, then puts focus back on a slot.
    /// </summary>
    public void CloseTrickSelectPanel()
    {
        InputService.PlayerInput.UI.PageRight2.performed += OnTab;
        _trickChoosePanel.gameObject.SetActive(false);
        _trickBookCanvasGroup.blocksRaycasts = true;
        _swapButtonCanvasGroup.blocksRaycasts = true;
        foreach (TrickSelected item in _trickChoosePanel.GetComponentsInChildren<TrickSelected>())
        {
            Destroy(item.gameObject);
        }
        _currentSelectedItem = null;
        PanelCurrentState = ConfirmState.OpenTrickSelectPanel;

        SetFirstActiveGameobject();
    }

    /// <summary>
    /// Handler for the Submit input action. In OpenTrickSelectPanel and UnEquipTrick modes it first
    /// stores the current slot in _lastSelect so focus can come back to it later. It returns early
    /// when the confirm button is hidden, which is the case on the book page.
    /// </summary>
    public void OnSubmit(InputAction.CallbackContext context)
    {
        if (!_confirm.gameObject.activeSelf) return;
        switch (PanelCurrentState)
        {
            case ConfirmState.OpenTrickSelectPanel:
                _lastSelect = _currentSelectedButton;
                ClickEquipItem();
                break;

            case ConfirmState.EquipTrick:
                EquipTrick();
                break;

            case ConfirmState.UnEquipTrick:
                _lastSelect = _currentSelectedButton;
                UnEquipTrick();
                break;
        }
    }
    /// <summary>
    /// Handler for the on-screen confirm button. It does the same as the input overload, except
    /// that it leaves _lastSelect unchanged.
    /// </summary>
    public void OnSubmit()
    {
        if (!_confirm.gameObject.activeSelf) return;
        switch (PanelCurrentState)
        {
            case ConfirmState.OpenTrickSelectPanel:
                ClickEquipItem();
                break;

            case ConfirmState.EquipTrick:
                EquipTrick();
                break;

            case ConfirmState.UnEquipTrick:
                UnEquipTrick();
                break;
        }
    }
    /// <summary>
    /// Cancel closes the whole dialog through actionClose, except while the chooser is open, when
    /// it only closes the chooser.
    /// </summary>
    public void OnCancel(InputAction.CallbackContext context)
    {
        switch (PanelCurrentState)
        {
            case ConfirmState.OpenTrickSelectPanel:
                actionClose?.Invoke();
                break;

            case ConfirmState.EquipTrick:
                CloseTrickSelectPanel();
                break;

            case ConfirmState.UnEquipTrick:
                actionClose?.Invoke();
                break;
        }
    }
    /// <summary>
    /// Button version of cancel, with the same behaviour as the input overload.
    /// </summary>
    public void OnCancel()
    {
        switch (PanelCurrentState)
        {
            case ConfirmState.OpenTrickSelectPanel:
                actionClose?.Invoke();
                break;

            case ConfirmState.EquipTrick:
                CloseTrickSelectPanel();
                break;

            case ConfirmState.UnEquipTrick:
                actionClose?.Invoke();
                break;
        }
    }
    /// <summary>
    /// Focuses _lastSelect if one was recorded, otherwise the first active slot. It then sets the
    /// mode from that slot: no slot, or an empty slot (one with onEquipTrickSelect set), gives
    /// OpenTrickSelectPanel; a filled slot gives UnEquipTrick.
    /// </summary>
    private void SetFirstActiveGameobject()
    {
        EventSystem.current.SetSelectedGameObject(null);

        if (_lastSelect != null)
        {
            EventSystem.current.SetSelectedGameObject(_lastSelect.gameObject);
        }
        else if (_activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>().Length > 0)
        {
            EventSystem.current.SetSelectedGameObject(_activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>()[0].gameObject);
        }

        if (_lastSelect == null || _lastSelect.onEquipTrickSelect != null)
        {
            PanelCurrentState = ConfirmState.OpenTrickSelectPanel;
        }
        else
        {
            PanelCurrentState = ConfirmState.UnEquipTrick;
        }
    }
    /// <summary>
    /// Equips _currentSelectedItem, which the chosen entry must have set. The handler's launch
    /// conditions decide whether it goes into the active or the passive list. After that the slots
    /// are redrawn, and the panel closes one frame later.
    /// </summary>
    public async void EquipTrick()
    {
        if(FDFUSkillHandlerCenter.GetHandler(_currentSelectedItem)._launchConditions.isActive)
        {
            GameWorldBase.Instance.anling.EquipActiveTrick(_currentSelectedItem);
        }
        else
        {
            GameWorldBase.Instance.anling.EquipPassiveTrick(_currentSelectedItem);
        }

        ResfreshActiveTrickSlot();

        await Task.Yield();


        CloseTrickSelectPanel();
    }
    /// <summary>
    /// Unequips the trick held by the selected filled slot, using the same active or passive choice
    /// as EquipTrick. It then redraws the slots and, after one frame, restores focus and mode.
    /// </summary>
    private async void UnEquipTrick()
    {
        if(FDFUSkillHandlerCenter.GetHandler(_currentSelectedItem)._launchConditions.isActive)
        {
            GameWorldBase.Instance.anling.UnEquipActiveTrick(_currentSelectedItem);
        }
        else
        {
            GameWorldBase.Instance.anling.UnEquipPassiveTrick(_currentSelectedItem);
        }

        ResfreshActiveTrickSlot();

        await Task.Yield();

        SetFirstActiveGameobject();
    }

    /// <summary>
    /// Sets each book cell from its trick id, using the active handler when one exists and the
    /// passive handler otherwise. A locked trick gets its icon plus the lock overlay. An unlocked
    /// trick gets its icon with no overlay. Any other id gets lockIcon, no overlay, and the unknown
    /// description on select.
    /// </summary>
    public void IntilizedTrickBookItems()
    {
        for (int i = 0; i < trickItems.Length; i++)
        {
            if (FDFUSkillHandlerCenter.GetActiveHandler(trickItems[i]._trickId) != null)
            {
                if (tricksDatabase.TryGetLockedTrick(trickItems[i]._trickId))
                {
                    trickItems[i]._icon.sprite = FDFUSkillHandlerCenter.GetActiveHandler(trickItems[i]._trickId).SmallIcon;
                    trickItems[i]._lock.gameObject.SetActive(true);
                    trickItems[i].onTrickIconSelect = ShowTrickDescripts;
                }
                else if (tricksDatabase.TryGetUnLockedTrick(trickItems[i]._trickId))
                {
                    trickItems[i]._icon.sprite = FDFUSkillHandlerCenter.GetActiveHandler(trickItems[i]._trickId).SmallIcon;
                    trickItems[i]._lock.gameObject.SetActive(false);
                    trickItems[i].onTrickIconSelect = ShowTrickDescripts;
                }
                else
                {
                    // Unknown cells get onSelect rather than onTrickIconSelect, so selecting them
                    // shows the placeholder text instead of real trick details.
                    trickItems[i].onSelect = ShowUnknownDescripts;
                    trickItems[i]._icon.sprite = lockIcon;
                    trickItems[i]._lock.gameObject.SetActive(false);
                }
            }
            else
            {
                if (tricksDatabase.TryGetLockedTrick(trickItems[i]._trickId))
                {
                    trickItems[i]._icon.sprite = FDFUSkillHandlerCenter.GetPassiveHandler(trickItems[i]._trickId).SmallIcon;
                    trickItems[i]._lock.gameObject.SetActive(true);
                    trickItems[i].onTrickIconSelect = ShowTrickDescripts;
                }
                else if (tricksDatabase.TryGetUnLockedTrick(trickItems[i]._trickId))
                {
                    trickItems[i]._icon.sprite = FDFUSkillHandlerCenter.GetPassiveHandler(trickItems[i]._trickId).SmallIcon;
                    trickItems[i]._lock.gameObject.SetActive(false);
                    trickItems[i].onTrickIconSelect = ShowTrickDescripts;
                }
                else
                {
                    trickItems[i].onSelect = ShowUnknownDescripts;
                    trickItems[i]._icon.sprite = lockIcon;
                    trickItems[i]._lock.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Fills the detail pane for trickId: big icon, translated name, rarity label, launch
    /// conditions and effect. The learning condition is shown only for locked tricks. A rarity
    /// outside N, R, SR and SSR leaves the rarity text empty.
    /// </summary>
    public void ShowTrickDescripts(string trickId)
    {
        _unKnowIcon.gameObject.SetActive(false);
        _unknownDescriptsMask.gameObject.SetActive(false);
        _bigIcon.gameObject.SetActive(true);
        _bigIconBackGround.SetActive(true);
        descriptsTitle.gameObject.SetActive(true);

        FDFUSkillHandler fDFUSkillHandler = FDFUSkillHandlerCenter.GetHandler(trickId);
        _bigIcon.sprite = fDFUSkillHandler.BigIcon;
        _trickName.text = Language.GetTheTranslation(fDFUSkillHandler.SkillName);
        string trickRareString = string.Empty;
        switch (fDFUSkillHandler.Rare)
        {
            case FDFUSkillHandler.TrickRare.N:
                trickRareString = Language.GetTheTranslation("FDFU/UI/Bet/Normal");
                break;
            case FDFUSkillHandler.TrickRare.R:
                trickRareString = Language.GetTheTranslation("FDFU/UI/Bet/Rare");
                break;
            case FDFUSkillHandler.TrickRare.SR:
                trickRareString = Language.GetTheTranslation("FDFU/UI/Bet/SuperRare");
                break;
            case FDFUSkillHandler.TrickRare.SSR:
                trickRareString = Language.GetTheTranslation("FDFU/UI/Bet/UltraRare");
                break;
        }
        _rare.text = trickRareString;

        StringBuilder sb = new StringBuilder();
        // The round requirement is always the first line. At most one played-hand line follows,
        // checked in the order paper, rock, scissors. For example, PaperPlayed 0 and RockPlayed 2
        // give a Desc2 line with 2 and the rock label. If all three are 0, only the round line is
        // shown.
        sb.AppendLine(string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/Use/Condition/Desc1"), fDFUSkillHandler._launchConditions.RoundMoreThan));
        if (fDFUSkillHandler._launchConditions.PaperPlayed != 0)
        {
            sb.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/Use/Condition/Desc2"),
            fDFUSkillHandler._launchConditions.PaperPlayed,
            Language.GetTheTranslation("FDFU/UI/Paper")));
        }
        else if(fDFUSkillHandler._launchConditions.RockPlayed != 0)
        {
            sb.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/Use/Condition/Desc2"),
            fDFUSkillHandler._launchConditions.RockPlayed,
            Language.GetTheTranslation("FDFU/UI/Rock")));
        }
        else if(fDFUSkillHandler._launchConditions.ScissorsPlayed != 0)
        {
            sb.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/Use/Condition/Desc2"),
            fDFUSkillHandler._launchConditions.ScissorsPlayed,
            Language.GetTheTranslation("FDFU/UI/Scissors")));
        }

        _launchCondition.text = sb.ToString();

        _effect.text = Language.GetTheTranslation(fDFUSkillHandler.TrickExplain);
        if (tricksDatabase.TryGetLockedTrick(trickId))
        {
            _learningCondition.transform.parent.gameObject.SetActive(true);
            // Formats the lock text with the trick's counter from lockedTrick and the rarity's
            // enum value as an integer.
            _learningCondition.text = string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/Learned/Method1/Desc"), tricksDatabase.lockedTrick[trickId].trickCounter, ((int)fDFUSkillHandler.Rare));
        }
        else
        {
            _learningCondition.transform.parent.gameObject.SetActive(false);
        }

    }

    public Transform descriptsTitle;
    public Text unShownDescriptsText;
    /// <summary>
    /// Placeholder view for a cell whose trick is neither locked nor unlocked: it hides the big
    /// icon and shows the unknown mark, unknown name and unknown text.
    /// </summary>
    private void ShowUnknownDescripts()
    {
        _bigIconBackGround.SetActive(true);
        _unknownDescriptsMask.gameObject.SetActive(true);
        _bigIcon.gameObject.SetActive(false);
        _unKnowIcon.gameObject.SetActive(true);
        descriptsTitle.gameObject.SetActive(true);
        _trickName.text = Language.GetTheTranslation("FDFU/UI/Guide/Trick/Unknown");

        unShownDescriptsText.text = Language.GetTheTranslation("FDFU/UI/Guide/Trick/Unknown/Desc");
    }

    /// <summary>
    /// Used when an empty equip slot is selected: it covers the details with the mask, shows the
    /// no-trick text and hides the title.
    /// </summary>
    private void HideDescripts()
    {
        _unknownDescriptsMask.gameObject.SetActive(true);
        unShownDescriptsText.text = Language.GetTheTranslation("FDFU/UI/Guide/Trick/Unknown/None");
        descriptsTitle.gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches to the other page; the input-action overload below does the same.
    /// </summary>
    public void OnTab()
    {
        if(currentPage == _trickBookCurrentPage.Equipment)
        {
            OnRight();
        }
        else
        {
            OnLeft();
        }
    }
    public void OnTab(InputAction.CallbackContext context)
    {
        if(currentPage == _trickBookCurrentPage.Equipment)
        {
            OnRight();
        }
        else
        {
            OnLeft();
        }
    }

    /// <summary>
    /// Moves to the equipment page: tweens the scrollbar to 0 over half a second, focuses the first
    /// active slot if one exists, and shows the confirm button. SetUpdate(true) lets the DOTween
    /// tween run independently of Time.timeScale.
    /// </summary>
    public void OnLeft()
    {
        currentPage = _trickBookCurrentPage.Equipment;
        DOTween.To(() => { return _scrollbar.value; }, x => _scrollbar.value = x, 0, 0.5f).SetUpdate(true);
        if (_activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>().Length > 0)
        {
            EventSystem.current.SetSelectedGameObject(_activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>()[0].gameObject);
        }
        _confirm.gameObject.SetActive(true);
        _leftButton.SetSelect(true);
        _rightButton.SetSelect(false);
    }
    /// <summary>
    /// Same as OnLeft but with a zero-length tween, so the view jumps at once; used when the dialog
    /// opens.
    /// </summary>
    public void OnLeftFast()
    {
        currentPage = _trickBookCurrentPage.Equipment;
        DOTween.To(() => { return _scrollbar.value; }, x => _scrollbar.value = x, 0, 0.0f).SetUpdate(true);
        if (_activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>().Length > 0)
        {
            EventSystem.current.SetSelectedGameObject(_activeTrickSlotRoot.GetComponentsInChildren<TrickSelected>()[0].gameObject);
        }
        _confirm.gameObject.SetActive(true);
        _leftButton.SetSelect(true);
        _rightButton.SetSelect(false);
    }
    /// <summary>
    /// Moves to the book page and hides the confirm button, which makes both OnSubmit overloads
    /// return early there. It indexes the first book cell without a length check, so at least one
    /// active cell must exist.
    /// </summary>
    public void OnRight()
    {
        currentPage = _trickBookCurrentPage.TrickBook;
        DOTween.To(() => { return _scrollbar.value; }, x => _scrollbar.value = x, 1, 0.5f).SetUpdate(true);
        EventSystem.current.SetSelectedGameObject(_trickBookSlotRoot.GetComponentsInChildren<TrickSelected>()[0].gameObject);
        _confirm.gameObject.SetActive(false);
        _rightButton.SetSelect(true);
        _leftButton.SetSelect(false);
    }

    /// <summary>
    /// Tears down the chooser like CloseTrickSelectPanel, but leaves tab input, the mode and focus
    /// as they are.
    /// </summary>
    public void ClearItems()
    {
        _trickChoosePanel.gameObject.SetActive(false);
        _trickBookCanvasGroup.blocksRaycasts = true;
        _swapButtonCanvasGroup.blocksRaycasts = true;
        foreach (TrickSelected item in _trickChoosePanel.GetComponentsInChildren<TrickSelected>())
        {
            Destroy(item.gameObject);
        }
        _currentSelectedItem = null;
    }

    /// <summary>
    /// Asks the selected slot to open its chooser; nothing happens if no slot has been selected
    /// yet.
    /// </summary>
    public void ClickEquipItem()
    {
        if (_currentSelectedButton != null)
        {
            _currentSelectedButton.OnEquipTrick();
        }
    }
}
