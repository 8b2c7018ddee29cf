/*
 * Lets the player pick one enhancement option for an item. SendData collects the item's options
 * below their max level and fills one icon per option. Each icon gets a callback that writes the
 * option's name, next level, max level and description and makes it the current option. Submit
 * hands the current option and item to ConfirmEnhancePanel and releases this panel's input. That
 * panel's Cancel later re-enables the icons, reselects the chosen one and registers input again.
 * Cancel here has the disassemble dialog close the selection and show its option menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Undying;
using Undying.Service;
using System;
using Undying.UI;
using UnityEngine.Events;

public class UpgradeSelectPanel : MonoBehaviour
{
    [SerializeField] Text _title;
    [SerializeField] Text _titleSub;

    [SerializeField] Text _selectTitle;
    /// <summary>
    /// Icon i displays optionList[i]; OnDisable walks the first five.
    /// </summary>
    [SerializeField] UIEnhancementSelectIcon[] _selectIcons = new UIEnhancementSelectIcon[5];


    [SerializeField] Text _enhancementName;
    [SerializeField] Text _enhancementMaxLevel;
    [SerializeField] Text _enhancementDescription;
    [SerializeField] public CanvasGroup _canvasGroup;

    [SerializeField] Dialog_DisassembleV2 dialog_DisassembleV2;
    [SerializeField] ConfirmEnhancePanel _confirmEnhancePanel;

    /// <summary>
    /// Buffer reused by GetEnhanceOptionsNonAlloc; null entries are skipped when building
    /// optionList.
    /// </summary>
    ItemEnhanceOption[] tempEnhanceOptionArray = new ItemEnhanceOption[5];
    List<ItemEnhanceOption> optionList = new List<ItemEnhanceOption>();
    ItemEnhanceOption _currentOption;
    UIItemSlot _currentItem;
    UIEnhancementSelectIcon _currentSelection;

    /// <summary>
    /// Number of options still below their max level; 0 makes OnSubmit do nothing.
    /// </summary>
    public int currentCount = 0;

    // Start is called before the first frame update
    void Start()
    {

    }
    /// <summary>
    /// Re-enables interaction each time the panel opens.
    /// </summary>
    private void OnEnable()
    {
        RegistryInput();
        _canvasGroup.interactable = true;
    }

    /// <summary>
    /// Hides and unhighlights all five icons, so only icons activated by the next SendData are
    /// shown.
    /// </summary>
    private void OnDisable()
    {
        for (int i = 0; i < 5; i++)
        {
            _selectIcons[i].SetHighLight(false, AvailableSelectDirection.None);
            _selectIcons[i].gameObject.SetActive(false);
        }
        UnRegistryInput();
    }


    /// <summary>
    /// Paired with RegistryInput; OnSubmit calls it so that only the confirm panel handles Submit
    /// and Cancel.
    /// </summary>
    public void UnRegistryInput()
    {
        UISystem.SubmitEvent -= OnSubmit;
        UISystem.CancelEvent -= OnCancel;
        PublicButtonController.Instance().ClearPublicButtons();
    }

    public void RegistryInput()
    {

        UISystem.SubmitEvent += OnSubmit;
        UISystem.CancelEvent += OnCancel;
        PublicButtonController.Instance().AddSubmit1Listener(OnSubmit, true);
        PublicButtonController.Instance().AddCancelListener(OnCancel, true);
    }

    public void SendData(UIItemSlot item)
    {
        optionList.Clear();

        _currentItem = item;
        // Keeps options whose next level is within MaxLevel. Stored level 2 with MaxLevel 3 is
        // kept; stored level 3 with MaxLevel 3 is dropped.
        SingletonData.ItemUpgradeDatabase.GetEnhanceOptionsNonAlloc(_currentItem.SlotReference.ItemId, tempEnhanceOptionArray);
        for (int i = 0; i < tempEnhanceOptionArray.Length; i++)
        {
            if(tempEnhanceOptionArray[i] is not null)
            {
                if(ItemService.GetItemEnhanceLevel(_currentItem.SlotReference.GetItemReference().GetItemInfo(), tempEnhanceOptionArray[i].Key) + 1 <= tempEnhanceOptionArray[i].MaxLevel)
                {
                    optionList.Add(tempEnhanceOptionArray[i]);
                }
            }
        }

        currentCount = optionList.Count;
        _title.text = string.Format(Language.GetTheTranslation("Disassemble/Enhanced/Title"), Language.GetTheTranslation("Item/"+ _currentItem.SlotReference.ItemId));
        for (int i = 0; i < optionList.Count; i++)
        {
            var option = optionList[i];
            int nextLevel = ItemService.GetItemEnhanceLevel(_currentItem.SlotReference.GetItemReference().GetItemInfo(), option.Key) + 1;
                if(option.MaxLevel >= nextLevel)
                {
                    // Only the first optionList.Count icons are activated; each one's callback
                    // fills the detail texts and makes its option current.
                    _selectIcons[i].SetSelectionInfo(option.nameTerm, nextLevel, option.Key);
                    _selectIcons[i].gameObject.SetActive(true);
                    // The lambda captures option and nextLevel for each icon, because both are
                    // declared inside the loop.
                    _selectIcons[i].RegistryOnSelectData(() =>
                    {
                        // Displayed levels are offset by one. Stored level 0 gives nextLevel 1 and
                        // shows "Lv.2", and MaxLevel 3 shows "Max: Lv.4".
                        _enhancementName.text = Language.GetTheTranslation(option.nameTerm)+string.Format("   Lv.{0}",nextLevel+1);
                        _enhancementMaxLevel.text = string.Format("(Max: Lv.{0})", option.MaxLevel + 1);
                        _enhancementDescription.text = option.GetDescription(nextLevel);
                        _currentOption = option;

                    },GetDir(i,optionList.Count));
                }
        }
        // Runs the first icon's callback directly, so the details and _currentOption are set
        // without waiting for a select event.
        SetFirstSelect();
        BlockSelect(true);


    }


    public void SetFirstSelect()
    {
        if(_selectIcons.Length > 0)
        {
            _selectIcons[0]._selectable.Select();
            _selectIcons[0].SetHighLight(true, GetDir(0,currentCount));
            _selectIcons[0].selectEvent?.Invoke();
        }
    }

    /// <summary>
    /// Reselects the icon stored by OnSubmit; _currentSelection is unset until the first submit.
    /// </summary>
    public void SetCurrentSelect()
    {
        _currentSelection._selectable.Select();
        _currentSelection.SetHighLight(true, GetDir(0, currentCount));
        _currentSelection.selectEvent?.Invoke();
    }

    /// <summary>
    /// Tells an icon which neighbours exist. With three options, index 0 gets Right, 1 gets Both
    /// and 2 gets Left; a single option gets None.
    /// </summary>
    public AvailableSelectDirection GetDir(int index , int count)
    {
        var direction = AvailableSelectDirection.Both;
        if(index == 0 && index == count-1)
        {
            direction = AvailableSelectDirection.None;
        }
        else if(index == count-1)
        {
            direction = AvailableSelectDirection.Left;
        }
        else if(index == 0)
        {
            direction = AvailableSelectDirection.Right;
        }
        return direction;
    }

    /// <summary>
    /// Compares by reference and falls back to 0 when the option is not listed.
    /// </summary>
    public int GetCurrentSelectionIndex(ItemEnhanceOption item)
    {
        for (int i = 0; i < optionList.Count; i++)
        {
            if (item == optionList[i])
            {
                return i;
            }
        }
        return 0;
    }

    public void OnSubmit()
    {
        // Needs at least one option and a current option set by an icon callback.
        if (currentCount == 0 || _currentOption == null)
        {
            return;
        }
        // Input is released first because its ClearPublicButtons would otherwise remove the
        // buttons ShowConfirmEnhance adds next.
        UnRegistryInput();
        _confirmEnhancePanel.ShowConfirmEnhance(_currentOption, _currentItem);

        // Remembers the chosen icon so SetCurrentSelect can reselect it when the confirm panel is
        // cancelled.
        var index = GetCurrentSelectionIndex(_currentOption);
        _currentSelection = _selectIcons[index];
        BlockSelect(false);
    }

    /// <summary>
    /// Passing true enables every icon's Selectable and false disables them, keeping focus from
    /// moving among icons while the confirm panel is open.
    /// </summary>
    public void BlockSelect(bool block)
    {
        for (int i = 0; i < _selectIcons.Length; i++)
        {
            _selectIcons[i].GetComponent<Selectable>().enabled = block;
        }
    }

    /// <summary>
    /// Leaves enhancement selection and returns the dialog to its option menu buttons.
    /// </summary>
    public void OnCancel()
    {
        dialog_DisassembleV2.ShowEnhanceSelectPanel(false);
        dialog_DisassembleV2.ShowOptionMenuStateButtons();
    }

    /// <summary>
    /// Deactivating runs the confirm panel's OnDisable, which unsubscribes its events and clears
    /// the public buttons.
    /// </summary>
    public void CloseConfirmPanel()
    {
        if (_confirmEnhancePanel.gameObject.activeSelf)
        {
            _confirmEnhancePanel.gameObject.SetActive(false);
        }
    }
}
