/*
 * Dialog that upgrades one target through either a single-option layout or a two-option layout,
 * and routes confirm, cancel, navigate and track input to upgrade, close or tracking logic.
 * OnReceiveData is the entry point: it reads the argument array, fills the option widgets,
 * registers the shared-button listeners, decides which button controllers belong to the main
 * player and which to the partner, then selects the first available option. Selecting an option
 * stores it in _currentOption and refreshes button interactability and the track label, which the
 * submit and track handlers read later. On a successful submit the dialog hides itself and then
 * invokes the caller's done callback.
 */
using System;
using SF;
using System.Collections.Generic;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Undying
{
    public class Dialog_UpgradePanel : MonoBehaviour
    {
        [SerializeField] Text text_optinalTitle;
        [SerializeField] GameObject root_optional;

        /// <summary>
        /// The code indexes only [0] and [1], so the array needs at least two entries. Navigating
        /// left selects [0] and navigating right selects [1].
        /// </summary>
        [SerializeField] UIOptionUpgradeItem[] _upgradeItems_Optionals;
        [SerializeField] Text text_single;
        [SerializeField] GameObject root_single;
        [SerializeField] UIOptionUpgradeItem _upgradeItems_Single;

        /// <summary>
        /// Both are assigned in OnReceiveData from the main player's member type. RefreshButton and
        /// the submit handlers read their interactable state, so data must be received before any
        /// of them runs.
        /// </summary>
        private ButtonController btnc_mainPlayer;
        private ButtonController btnc_partner;

        [SerializeField] private Button btn_cancel;
        [SerializeField] private Button btn_track;
        [SerializeField] private Text btnText_track;
        
        /// <summary>
        /// These are taken from args[3], args[4] and args[5]. An `as Action` cast leaves a field
        /// null for any other type, and every invocation is null-guarded.
        /// </summary>
        private Action _actionDo;
        private Action _actionCancel;
        private Action _actionTrack;

        // upgrade data
        private object _upgradeCache;

        /// <summary>
        /// True only for PlatformUpgradeType.Independent. It selects the single layout and turns
        /// off navigation, availability checks and highlighting.
        /// </summary>
        private bool isSingle;

        /// <summary>
        /// Reset to null on each data reception and set by SelectOption. RefreshButton and the
        /// upgrade handlers dereference it without a null check.
        /// </summary>
        private UIOptionUpgradeItem _currentOption;
        private string titleLocalizationKey;
        private PlatformUpgradeType _upgradeType;
        /// <summary>
        /// Mirrors whether the global current track is an UpgradeTracking, as set by
        /// UpdateTrackButtonPlatformUpgrade. OnTrackBtn uses it to choose between starting and
        /// stopping a track.
        /// </summary>
        private bool isTracking;

        #region UI------------------------------------------

        private void Awake()
        {
            // Needs a BaseUI on the same GameObject. The data passed when the dialog is opened
            // arrives through OnReceiveData.
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
        }

        void OnEnable()
        {
            UISystem.SubmitEvent += OnSubmit;
            UISystem.Submit2Event += OnSubmit2;
            UISystem.CancelEvent += OnCancel;
            UISystem.NavigateEvent += OnNavi;
            // These are subscribed only while the dialog is enabled, so a hidden dialog ignores
            // global UI input and re-enabling does not add a second subscription.
            UISystem.TrackEvent += OnTrackBtn;
        }

        void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.Submit2Event -= OnSubmit2;
            UISystem.CancelEvent -= OnCancel;
            UISystem.NavigateEvent -= OnNavi;
            UISystem.TrackEvent -= OnTrackBtn;
            
            PublicButtonController.Instance().ClearPublicButtons();
        }

        private void OnReceiveData(object[] args)
        {
            PublicButtonController.Instance().ClearPublicButtons();

            // data[0]: upgradeType, data[1]: upgrade target, data[2]: titleName-LanguageKey, data[3]: actionDo, data[4]: actionCancel, data[5]: actionTrack, data[6]/data[7]: option info

            _upgradeType = (PlatformUpgradeType) args[0];
            isSingle = _upgradeType == PlatformUpgradeType.Independent;
            isTracking = false;
            _upgradeCache = args[1];
            var t = args[2] as string;
            // Both layouts show the same translated title. The raw key is kept because efficiency
            // and player-car tracking pass the key, not the translation.
            text_optinalTitle.text = text_single.text = Language.GetTheTranslation(t);
            titleLocalizationKey = t;
            _actionDo = args[3] as Action;
            _actionCancel = args[4] as Action;
            _actionTrack = args[5] as Action;
            
            // The Anling-main and Cody-main confirms both route to OnSubmit, while the Cody
            // partner confirm routes to OnSubmit2. RefreshButton later shows only the buttons that
            // match the current main player.
            PublicButtonController.Instance().AddAnlingMainConfirmListener(OnSubmit);
            PublicButtonController.Instance().AddCodyConfirmListener(OnSubmit2);
            PublicButtonController.Instance().AddCodyMainConfirmListener(OnSubmit);
            PublicButtonController.Instance().AddCancelListener(OnCancel,true);
            PublicButtonController.Instance().AddTrackListener(OnTrackBtn, true);

            _currentOption = null;

            // args[6] is always read. In the two-option layout it fills the left option and
            // args[7] fills the right one. These are direct casts, so an argument of another type
            // throws.
            var data = (UpgradeInfoPack) args[6];

            if (isSingle)
            {
                SetOption(_upgradeItems_Single, data);
            }
            else
            {
                // A disabled pack gets only DisableOption with its title. SetOption, which also
                // links the widget back to this panel, is skipped for it.
                if (data._disable)
                {
                    DisableOption(_upgradeItems_Optionals[0], data._title);
                }
                else
                {
                    SetOption(_upgradeItems_Optionals[0], data);
                }

                var data1 = (UpgradeInfoPack) args[7];
                if (data1._disable)
                {
                    DisableOption(_upgradeItems_Optionals[1], data1._title);
                }
                else
                {
                    SetOption(_upgradeItems_Optionals[1], data1);
                }
            }

            if (isSingle)
            {
                root_optional.gameObject.SetActive(false);
                root_single.gameObject.SetActive(true);
            }
            else
            {
                root_optional.gameObject.SetActive(true);
                root_single.gameObject.SetActive(false);
            }

            // If Anling is the main player, the Anling controller is the main one and the Cody
            // controller is the partner. Otherwise the Cody-main controller is the main one and
            // the Anling controller is the partner.
            var mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer.GetMemberType() == MemberType.Anling)
            {
                btnc_mainPlayer = PublicButtonController.Instance().GetAnlingButtonController();
                btnc_partner = PublicButtonController.Instance().GetCodyButtonController();
            }
            else
            {
                btnc_mainPlayer = PublicButtonController.Instance().GetCodyMainButtonController();
                btnc_partner = PublicButtonController.Instance().GetAnlingButtonController();
            }
            
            // This must run after the controllers are assigned, because SelectOption calls
            // RefreshButton, which writes their interactable flags.
            SelectFirstOption();
        }

        #endregion

        #region option

        /// <summary>
        /// In the two-option layout the left option is preferred and the right is the fallback. For
        /// example, left unavailable and right available selects the right one. If neither is
        /// available, nothing is selected and _currentOption stays null.
        /// </summary>
        public void SelectFirstOption()
        {
            if (isSingle)
            {
                SelectOption(_upgradeItems_Single);
            }
            else
            {
                var item1Available = _upgradeItems_Optionals[0].GetOptionAvailable;
                var item2Available = _upgradeItems_Optionals[1].GetOptionAvailable;
                if (item1Available || item2Available)
                {
                    SelectOption(item1Available ? _upgradeItems_Optionals[0] : _upgradeItems_Optionals[1]);
                }
            }
        }

        public void SetOption(UIOptionUpgradeItem upgradeOption, UpgradeInfoPack info)
        {
            upgradeOption.SetOption(info);
            upgradeOption.SetPanel(this);
        }

        public void DisableOption(UIOptionUpgradeItem upgradeOption, string title)
        {
            upgradeOption.DisableOption(true, title);
        }

        /// <summary>
        /// In the single layout the item is selected without any check. In the two-option layout an
        /// unavailable item is ignored, only the chosen item stays highlighted, and the highlight
        /// sound plays only when the selection actually changes. Every accepted selection then
        /// refreshes the confirm buttons and the track label.
        /// </summary>
        public void SelectOption(UIOptionUpgradeItem item)
        {
            if (!isSingle)
            {
                if (!item.GetOptionAvailable)
                {
                    return;
                }

                for (var i = 0; i < _upgradeItems_Optionals.Length; i++)
                {
                    _upgradeItems_Optionals[i].HighlightOption(item == _upgradeItems_Optionals[i]);
                }

                if (_currentOption != item)
                {
                    SoundsManager.PlayMenuHighLightSound();
                }
            }

            _currentOption = item;

            RefreshButton();
            UpdateTrackButtonPlatformUpgrade();
        }
        #endregion

        /// <summary>
        /// Shows and enables the confirm button for the current main player. The partner confirm is
        /// shown only when Anling is main and a partner exists. Both controllers are then disabled
        /// if the selected option is unavailable or lacks materials.
        /// </summary>
        public void RefreshButton()
        {
            //1.get upgrade partner
            //1_1: partner == main
            //1_2: partner != main
            
            //2.get partner
            //2_1: partner == null
            //2_2: partner != null
            var mainPlayer = CharacterService.GetMainPlayer(); 
            var partner = CharacterService.GetPartnerPlayer();
            
            switch (mainPlayer.GetMemberType())
            {
                case MemberType.Anling:
                    btnc_mainPlayer.interactable = true;
                    PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.anlingMainConfirm);
                    if (partner != null)
                    {
                        PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.codyConfirm);
                        btnc_partner.interactable = true;
                    }
                    else
                    {
                        PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.codyConfirm);
                    }

                    break;
                case MemberType.Cody:
                    PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.codyMainConfirm);
                    btnc_mainPlayer.interactable =true;
                    break;
            }
            
            // These checks run after the switch so they override the interactable = true set
            // above. The early return and the material check leave the buttons in the same
            // disabled state.
            if (!_currentOption.GetOptionAvailable)
            {
                btnc_mainPlayer.interactable = false;
                btnc_partner.interactable = false;
                return;
            }

            if (!_currentOption.GetMatEnough)
            {
                btnc_mainPlayer.interactable = false;
                btnc_partner.interactable = false;
            }
        }

        #region Input

        void Close()
        {
            GameUI.Instance.Dialog.Hide("Dialog_UpgradePanel");
        }

        private void OnSubmit()
        {
            // This gate uses the state set by RefreshButton, so a disabled confirm also ignores
            // input that arrives through UISystem events.
            if (!btnc_mainPlayer.IsInteractable)
            {
                return;
            }
            
            var mainPlayer = CharacterService.GetMainPlayer();
            // The dialog closes and fires the done callback only when the handler returns true. On
            // false it stays open, and some failure paths show a HUD tip first.
            if (HandleMainPlayerUpgrade(mainPlayer))
            {
                Close();
                _actionDo?.Invoke();
            }
        }

        private void OnSubmit2()
        {
            if (!btnc_partner.IsInteractable)
            {
                return;
            }
            
            // The partner upgrade always targets the object from GetCody, not GetPartnerPlayer. If
            // that object is not an IPartner, the cast yields null and HandlePartnerUpgrade
            // returns false.
            var partner = CharacterService.GetCody();
            if (partner != null && HandlePartnerUpgrade(partner as IPartner))
            {
                Close();
                _actionDo?.Invoke();
            }
        }

        /// <summary>
        /// Cancel always closes the dialog and runs the cancel callback, with no interactability
        /// check.
        /// </summary>
        private void OnCancel()
        {
            Close();
            _actionCancel?.Invoke();
        }

        /// <summary>
        /// Only the horizontal axis counts: negative selects the left option, positive selects the
        /// right, and zero does nothing. SelectOption still ignores an unavailable target.
        /// </summary>
        private void OnNavi(Vector2 input)
        {
            if (isSingle)
            {
                return;
            }

            if (input.x < 0)
            {
                SelectOption(_upgradeItems_Optionals[0]);
            }
            else if (input.x > 0)
            {
                SelectOption(_upgradeItems_Optionals[1]);
            }
        }
        
        /// <summary>
        /// Toggles tracking of the selected option's materials, and does nothing while the shared
        /// track button is inactive. To start tracking it dispatches on the pack's upgrade type:
        /// platform base, storage tank and efficiency pass the raw item list, player car passes
        /// converted ItemInfo entries with the title key, and any other type tracks the items with
        /// the pack title. Afterwards it refreshes isTracking and the label, then calls the track
        /// callback.
        /// </summary>
        public void OnTrackBtn()
        {
            if(!PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.track))
                return;

            if (!isTracking)
            {
                // With no selection the method returns before the label refresh and the track
                // callback.
                if (_currentOption == null)
                {
                    return;
                }

                //track item

                var pack = _currentOption.GetInfoPack;
                var itemParam = pack._list;
                // The converted list is used only by the player-car and fallback branches. The
                // others receive pack._list directly.
                var t = new List<ItemInfo>();
                foreach (var i in itemParam)
                {
                    t.Add(ItemService.CreateItemInfo(i.itemId,i.consumeCount));
                }

                if (pack._upgradeType == CommonUpgradableType.PlatformBase)
                {  
                    TrackProgressSystem.Instance.TrackBenchUpgrade(pack.craftPlatformId, pack._list);
                }
                else if (pack._upgradeType == CommonUpgradableType.StorageTank)
                {
                    TrackProgressSystem.Instance.TrackStoreageUpgrade(pack.craftPlatformId, pack._list);
                }
                else if (pack._upgradeType == CommonUpgradableType.PlatformEfficiency)
                {
                    TrackProgressSystem.Instance.TrackEfficiencyUpgrade(titleLocalizationKey, pack._list);
                }
                else if (pack._upgradeType == CommonUpgradableType.PlayerCar)
                {
                    TrackProgressSystem.Instance.TrackPlayerCar(t, titleLocalizationKey);
                }
                else
                {
                    TrackProgressSystem.Instance.TrackItem(t.ToArray(), GetTrackReason(),_currentOption.GetInfoPack._title);
                }
            }
            else
            {
                //untrack
                TrackProgressSystem.Instance.UnTrack(false);
            }
            
            UpdateTrackButtonPlatformUpgrade();
            _actionTrack?.Invoke();
        }

        private string GetTrackReason()
        {
            return string.Empty;
        }
        
        #endregion
        
        /// <summary>
        /// Returns true when the dialog should close. With an ICraftPlatform target, the platform
        /// types call UpgradeCraftPlatform with true only for PlatformBase, and they fail with a
        /// skill tip on LackSkill. Any other result counts as success. Otherwise, and for the
        /// player types, the upgrade is refused with a tip when the target is a CommonInventory
        /// that is upgrading or the main player has a running command; if not refused,
        /// UpgradeUpgradable decides. Types not listed return false.
        /// </summary>
        private bool HandleMainPlayerUpgrade(IMainPlayer mainPlayer)
        {
            CommonUpgradableType t = _currentOption.GetInfoPack._upgradeType;
            switch (t)
            {
                case CommonUpgradableType.PlatformBase:
                case CommonUpgradableType.PlatformEfficiency:
                case CommonUpgradableType.StorageTank:
                    var craftPlatform = _upgradeCache as ICraftPlatform;

                    // special situation: upgrade craft platform
                    // call by ICraftPlatform instance
                    if (craftPlatform != null)
                    {
                        var re = mainPlayer.UpgradeCraftPlatform(craftPlatform.GameObject,
                            t == CommonUpgradableType.PlatformBase);

                        if (re == CraftResult.LackSkill)
                        {                            
                            UIService.ShowHudTip(string.Format(
                                    LanguageService.GetTranslation("UI/Inform/NoSkillTip"),
                                    LanguageService.GetTranslation(CodyService.IndependentlyRepairUpgradeSkillLimit)));
                            return false;
                        }
                    }

                    else
                    {
                        //trigger, storage
                        if ((_upgradeCache is CommonInventory
                             && InventoryService.CommonInventory.isUpgrading) ||
                            (mainPlayer.CurrentCommand != null
                             && mainPlayer.CurrentCommand.Running))
                        {
                            // Hack: it will show tip when craft is doing another craft(direct call tryCraft()).
                            // Direct call tryCraft() can cause issue that different gamePlay logic become weird.
                            // Like ExploreArea AttackArea use trigger cause cannot trigger other command since cannot control which area can use trigger.

                            UIService.ShowHudTip(Language.GetTheTranslation("UI/CantDoThat"));
                            return false;
                        }

                        return mainPlayer.UpgradeUpgradable(_upgradeCache);
                    }

                    // Reached only on the craft-platform path when the result was not LackSkill.
                    return true;
                case CommonUpgradableType.PlayerHealth:
                case CommonUpgradableType.PlayerEfficiency:
                case CommonUpgradableType.PlayerCar:

                    if ((_upgradeCache is CommonInventory
                         && InventoryService.CommonInventory.isUpgrading) ||
                        (mainPlayer.CurrentCommand != null && mainPlayer.CurrentCommand.Running))
                    {
                        UIService.ShowHudTip(Language.GetTheTranslation("UI/CantDoThat"));
                        return false;
                    }

                    return mainPlayer.UpgradeUpgradable(_upgradeCache);
            }

            return false;
        }

        /// <summary>
        /// Returns false unless the partner is an IPartnerCody. Craft-platform targets return
        /// BeCallToUpgradeCraftPlatform's result directly. IUpgradable targets are refused with a
        /// tip while a CommonInventory target is upgrading, fail with a skill tip on LackSkill, and
        /// return true only on UpgradeReachMaxLevel. Every other result breaks out of the switch
        /// and returns false. The player types check only the IUpgradable path.
        /// </summary>
        private bool  HandlePartnerUpgrade(IPartner partner)
        {
            if (partner is IPartnerCody cody)
            {
                CommonUpgradableType t = _currentOption.GetInfoPack._upgradeType;
                switch (t)
                {
                    case CommonUpgradableType.PlayerHealth:
                    case CommonUpgradableType.PlayerEfficiency:
                    case CommonUpgradableType.PlayerCar:

                        // for non craft platform type like Cody's health
                        var upgradable = _upgradeCache as IUpgradable;

                        if (upgradable != null)
                        {
                            if ((_upgradeCache is CommonInventory
                                 && InventoryService.CommonInventory.isUpgrading))
                            {
                                UIService.ShowHudTip(Language.GetTheTranslation("UI/CantDoThat"));
                                return false;
                            }

                            var result = cody.BeCallToUpgrade(upgradable);

                            if (result == CraftResult.LackSkill)
                            {
                                UIService.ShowHudTip(string.Format(
                                    LanguageService.GetTranslation("UI/Inform/NoSkillTip"),
                                    LanguageService.GetTranslation(CodyService.IndependentlyRepairUpgradeSkillLimit)));
                                return false;
                            }

                            if (result == CraftResult.UpgradeReachMaxLevel)
                            {
                                return true;
                            }
                        }
                        
                        break;
                    case CommonUpgradableType.PlatformBase:
                    case CommonUpgradableType.StorageTank:
                        var cp = _upgradeCache as ICraftPlatform;

                        if (cp != null)
                        {
                            // Here StorageTank passes true along with PlatformBase, whereas in
                            // HandleMainPlayerUpgrade only PlatformBase passes true.
                            return cody.BeCallToUpgradeCraftPlatform(cp.GameObject, true);
                        }

                        else
                        {
                            var upgradable1 = _upgradeCache as IUpgradable;

                            if (upgradable1 != null)
                            {
                                if ((_upgradeCache is CommonInventory
                                     && InventoryService.CommonInventory.isUpgrading))
                                {
                                    UIService.ShowHudTip(Language.GetTheTranslation("UI/CantDoThat"));
                                    return false;
                                }
                                var result = cody.BeCallToUpgrade(upgradable1);

                                if (result == CraftResult.LackSkill)
                                {
                                    UIService.ShowHudTip(string.Format(
                                        LanguageService.GetTranslation("UI/Inform/NoSkillTip"),
                                        LanguageService.GetTranslation(CodyService.IndependentlyRepairUpgradeSkillLimit)));
                                    return false;
                                }
                            
                                if (result == CraftResult.UpgradeReachMaxLevel)
                                {
                                    return true;
                                }
                            }
                        }

                        break;
                    case CommonUpgradableType.PlatformEfficiency:
                        var cp2 = _upgradeCache as ICraftPlatform;

                        if (cp2 != null)
                        {
                            return cody.BeCallToUpgradeCraftPlatform(cp2.GameObject, false);
                        }

                        else
                        {
                            var upgradable1 = _upgradeCache as IUpgradable;

                            if (upgradable1 != null)
                            {
                                if ((_upgradeCache is CommonInventory
                                     && InventoryService.CommonInventory.isUpgrading))
                                {
                                    UIService.ShowHudTip(Language.GetTheTranslation("UI/CantDoThat"));
                                    return false;
                                }
                                
                                var result = cody.BeCallToUpgrade(upgradable1);

                                if (result == CraftResult.LackSkill)
                                {
                                    UIService.ShowHudTip(string.Format(
                                        LanguageService.GetTranslation("UI/Inform/NoSkillTip"),
                                        LanguageService.GetTranslation(CodyService.IndependentlyRepairUpgradeSkillLimit)));
                                    return false;
                                }
                            
                                if (result == CraftResult.UpgradeReachMaxLevel)
                                {
                                    return true;
                                }
                            }
                        }

                        break;
                }
            }

            return false;
        }
        /// <summary>
        /// Takes the tracking state from the global current track, not from this dialog's option,
        /// and sets the label to the untrack or track-it translation to match.
        /// </summary>
        private void UpdateTrackButtonPlatformUpgrade()
        {
            if (TrackProgressSystem.CurrentTrack is UpgradeTracking)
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
    }
}
