/*
 * Confirms an enhancement chosen in UpgradeSelectPanel before it is applied. ShowConfirmEnhance
 * sets up the shared public buttons, shows the right confirm button for the main player's member
 * type and partner, activates the panel, and fills the option display. It also passes the item to
 * the disassemble dialog and refreshes the track label. While the panel is active, OnEnable's
 * subscriptions route global Submit, Submit2, Cancel and Track input to it. Submit runs the
 * dialog's Anling or Cody confirm, or settles a pending clear-weapon-effect step first. Cancel
 * closes the panel and gives input back to UpgradeSelectPanel, and Track toggles material tracking
 * for the option's next level.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying;
using Undying.Service;
using Undying.UI;
using UnityEngine.Events;

public class ConfirmEnhancePanel : MonoBehaviour
{
    [SerializeField] Text _title;
    [SerializeField] UIOptionUpgradeItem _upgradeItems;
    [SerializeField] Dialog_DisassembleV2 dialog_DisassembleV2;
    [SerializeField] UpgradeSelectPanel upgradeSelectPanel;
    /// <summary>
    /// Option key passed to the dialog's confirm calls; ShowConfirmEnhance sets it to the same
    /// option SetSeletion stores.
    /// </summary>
    ItemEnhanceOption tempOption;
    /// <summary>
    /// True when the current tracked progress is an EnhanceTracking; UpdateTrackButton recomputes
    /// it before each use.
    /// </summary>
    bool isTracking = false;

    ItemEnhanceOption option;
    UIItemSlot item;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }


    /// <summary>
    /// Subscriptions exist only while the panel is active, so the global input events reach this
    /// panel only while it is showing.
    /// </summary>
    private void OnEnable()
    {
        UISystem.SubmitEvent += OnSubmit;
        UISystem.Submit2Event += OnSubmit2;
        UISystem.CancelEvent += OnCancel;

        UISystem.TrackEvent += OnTrackButton;
    }

    private void OnDisable()
    {
        UISystem.SubmitEvent -= OnSubmit;
        UISystem.Submit2Event -= OnSubmit2;
        UISystem.CancelEvent -= OnCancel;
        UISystem.TrackEvent -= OnTrackButton;

        // Clears the shared public buttons set up in ShowConfirmEnhance when the panel closes.
        PublicButtonController.Instance().ClearPublicButtons();
    }

    /// <summary>
    /// Checks run in order. A pending clear-weapon-effect confirmation wins first. After that, the
    /// visible main confirm button decides whether the Anling or the Cody confirm runs with the
    /// chosen option key. When neither applies, nothing happens.
    /// </summary>
    void OnSubmit()
    {
        if (dialog_DisassembleV2.GetDisassembleState() == Dialog_DisassembleV2.DisassembleState.ClearWeaponEffectConfirm)
        {
            dialog_DisassembleV2.OnClearWeaponEffectOkBtn();
        }
        else if(PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.anlingMainConfirm))
        {
            dialog_DisassembleV2.Submit_ConfirmAnling(tempOption.Key);
        }
        else if(PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.codyMainConfirm))
        {
            dialog_DisassembleV2.Submit2_ConfirmCody(tempOption.Key);
        }
    }
    /// <summary>
    /// Secondary submit acts only on the clear-weapon-effect step, or runs the Cody confirm when
    /// the codyConfirm button is visible. That button is visible only when the main player is
    /// Anling and a partner exists.
    /// </summary>
    void OnSubmit2()
    {
        if (dialog_DisassembleV2.GetDisassembleState() == Dialog_DisassembleV2.DisassembleState.ClearWeaponEffectConfirm)
        {
            dialog_DisassembleV2.OnClearWeaponEffectOkBtn();
        }
        else if(PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.codyConfirm))
        {
            dialog_DisassembleV2.Submit2_ConfirmCody(tempOption.Key);
        }
    }

    /// <summary>
    /// During the clear-weapon-effect confirmation, Cancel backs out of that step only; otherwise
    /// it closes this panel.
    /// </summary>
    void OnCancel()
    {
        if(dialog_DisassembleV2.GetDisassembleState() == Dialog_DisassembleV2.DisassembleState.ClearWeaponEffectConfirm)
        {
            dialog_DisassembleV2.OnClearWeaponEffectCancelBtn();
        }
        else
        { 
            // The panel is deactivated first because OnDisable clears the public buttons. Running
            // it after RegistryInput would wipe the Submit and Cancel listeners that RegistryInput
            // adds for the upgrade panel.
            gameObject.SetActive(false);
            // BlockSelect(true) re-enables the icons disabled on submit, and SetCurrentSelect
            // reselects the icon that was chosen.
            upgradeSelectPanel.BlockSelect(true);
            upgradeSelectPanel.SetCurrentSelect();
            upgradeSelectPanel.RegistryInput();
        }
    }

    void OnTrackBtn()
    {

    }

    /// <summary>
    /// Stores option and item for OnTrackButton and UpdateTrackButton, which read them later.
    /// </summary>
    void SetSeletion(ItemEnhanceOption option, UIItemSlot item)
    {
        _upgradeItems.SetOption(option, item, dialog_DisassembleV2);
        this.option = option;
        this.item = item;
    }

    public void ShowConfirmEnhance(ItemEnhanceOption option, UIItemSlot item)
    {

        // Listeners are registered before the panel is activated; the show and hide calls below
        // decide which confirm button is visible.
        PublicButtonController.Instance().AddAnlingMainConfirmListener(OnSubmit, false);
        PublicButtonController.Instance().AddCodyConfirmListener(OnSubmit2, false);
        PublicButtonController.Instance().AddCodyMainConfirmListener(OnSubmit, false);
        PublicButtonController.Instance().AddTrackListener(OnTrackButton, true);
        PublicButtonController.Instance().AddCancelListener(OnCancel, true);

        _title.text = string.Format(Language.GetTheTranslation("Disassemble/Enhanced/Title"), Language.GetTheTranslation("Item/" + item.SlotReference.ItemId));
        // An Anling main player gets the Anling main confirm, plus a Cody confirm only when a
        // partner exists. Any other member type gets only the Cody main confirm. Exactly one main
        // confirm ends up visible, which OnSubmit relies on.
        if (CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling)
        {
            PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.anlingMainConfirm);
            PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.codyMainConfirm);
            if (CharacterService.GetPartnerPlayer() != null)
            {
                PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.codyConfirm);
            }
            else
            {
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.codyConfirm);
            }
        }
        else
        {
            PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.anlingMainConfirm);
            PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.codyConfirm);
            PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.codyMainConfirm);
        }

        // Activation runs OnEnable, which subscribes the input events.
        gameObject.SetActive(true);
        SetSeletion(option, item);
        dialog_DisassembleV2.SetCurrentOperateItemUI(item);

        tempOption = option;
        UpdateTrackButton();
    }


    /// <summary>
    /// Any current EnhanceTracking counts as tracking, whichever item started it; the label then
    /// offers Untrack, otherwise Track It.
    /// </summary>
    void UpdateTrackButton()
    {
        var track = TrackProgressSystem.CurrentTrack;
        var itemId = item.SlotReference.ItemId;

        if(track!=null && track is EnhanceTracking)
        {
            isTracking = true;
            PublicButtonController.Instance().GetTrackButtonController().text = LanguageService.GetTranslation("UI_Button_Untrack");
        }
        else
        {
            isTracking = false;
            PublicButtonController.Instance().GetTrackButtonController().text = LanguageService.GetTranslation("UI_Button_TrackIt");
        }
    }

    public void OnTrackButton()
    {
        // Ignores the press while the track button is not interactable.
        if (!PublicButtonController.Instance().GetTrackButtonController().IsInteractable) return;
        // Refreshing first makes the toggle decision reflect the tracker's present state, which
        // may have changed since the panel opened.
        UpdateTrackButton();
        if (!isTracking)
        {
            // Tracks materials for the next level: a stored enhance level of 2 requests the
            // materials for level 3.
            int currentLevel = ItemService.GetItemEnhanceLevel(item.SlotReference.GetItemReference().GetItemInfo(), option.Key) + 1;
            ItemMaterial[] materials = (option.GetEnhanceMaterialsRequired(currentLevel));
            TrackProgressSystem.Instance.TrackEnhanceOptions(materials, TrackItemType.Enhance.ToString(), item.SlotReference.ItemId);
        }
        else
        {
            TrackProgressSystem.Instance.UnTrack(false);
        }
        // Refreshes the label to match the new tracking state.
        UpdateTrackButton();
    }
}
