/*
 * Shows a requirement panel that lists up to four items needed for an action, with buttons to
 * perform it as one of two characters or to hand the items over. Data arrives through the BaseUI
 * receive handler: args[0] picks the ItemRequirementType, and the remaining arguments depend on
 * that type. OnReciveData chooses the visible buttons and texts and builds _consumeList. OnShow
 * fills the slots and enables the buttons only when every requirement is met, then RegistryInput
 * subscribes the submit, second-submit and cancel events after a short delay. Each button hides
 * the dialog and then acts: a craft platform upgrade by a character, a stored callback for
 * Upgradable, or consuming the items and reporting success for a mission or NPC point.
 */
using SF;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.UI;


namespace Undying
{
    public class Dialog_ItemRequirement : MonoBehaviour, IInputDeviceChangeListener
    {
        /// <summary>
        /// Set from args[0] on every show; the submit handlers, OnGiveItem and both character
        /// buttons switch on it.
        /// </summary>
        ItemRequirementType _type;
        [SerializeField] Text nameText;
        [SerializeField] Text desText;
        /// <summary>
        /// Display slots; ShowItems indexes 0 to 3, so the list needs at least four entries.
        /// </summary>
        [SerializeField] List<ConsumeItem> items;

        [Header("Button")]
        [SerializeField] Button anlingDoBtn;
        [SerializeField] Button codyDoBtn;
        [SerializeField] Text codyBtnText;
        [SerializeField] Button confirmBtn;
        [SerializeField] Button closeBtn;
        [SerializeField] Button trackBtn;
        [SerializeField] Text trackBtnText;

        [SerializeField] CraftPlatformDatabase craftPlatformDatabase;
        /// <summary>
        /// Requirements on display; totalCount is the amount held and consumeCount the amount
        /// needed, as compared in OnShow and ShowItems.
        /// </summary>
        [Header("General")] ConsumeItemData[] _consumeList = Array.Empty<ConsumeItemData> ();

        [Header("InteratableMission")]
        InteractableMissionData interactMissionData;

        [Header("Craft")]
        ICraftPlatform craftPlatform = null;

        [Header("Upgradable")]
        IUpgradable upgradable = null;

        [Header("NPCInteractPoint")]
        NpcInteractionPoint npcInteractPoint;

        [Header("Fix")]
        Lock fixItem = null;

        /// <summary>
        /// Used only for Upgradable; cleared after a press runs one of them.
        /// </summary>
        private Action anlingCallback;
        private Action codyCallback;
        /// <summary>
        /// Written by UpdateTrackButton to reflect whether the shown target is the current upgrade
        /// track.
        /// </summary>
        private bool isTracking = false;

        private void Awake ()
        {
            GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);

            anlingDoBtn.onClick.AddListener (OnAnlingDoButton);
            codyDoBtn.onClick.AddListener (OnCodyDoButton);
            confirmBtn.onClick.AddListener (OnGiveItem);
            // Close only hides the dialog; OnCancel and OnTrackButton reuse this listener by
            // invoking the button.
            closeBtn.onClick.AddListener (() => {
                GameUI.Instance.Dialog.Hide ("Dialog_ItemRequirement");
            });
            // All action buttons start hidden; OnReciveData turns on the ones the request type
            // uses.
            anlingDoBtn.gameObject.SetActive (false);
            codyDoBtn.gameObject.SetActive (false);
            confirmBtn.gameObject.SetActive (false);
            trackBtn.gameObject.SetActive(false);
        }

        private void Start ()
        {
            OnInitInputDeviceListen();
        }
    
        private void OnInitInputDeviceListen ()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener (this);
        }

        private void OnDestroy ()
        {
            InputService.UnregisterInputDeviceChangeListener (this);
        }

        /// <summary>
        /// Waits about 0.2 seconds of unscaled time, yielding once per frame, so the wait also runs
        /// while the time scale is zero; input in that window is not routed to the panel.
        /// </summary>
        private async void RegistryInput()
        {
            float timer = 0.2f;
            while (timer > 0)
            {
                timer -= Time.unscaledDeltaTime;
                await Task.Yield();
            }
            // The panel may have been hidden or destroyed during the wait.
            if (this == null || !isActiveAndEnabled)
            {
                return;
            }
            // Removing before adding keeps exactly one subscription per handler even though every
            // OnReciveData call runs this method; removing an absent handler from a C# event does
            // nothing.
            UI.UISystem.SubmitEvent -= OnSubmit;
            UI.UISystem.Submit2Event -= OnSubmit2;
            UI.UISystem.CancelEvent -= OnCancel;
            UI.UISystem.SubmitEvent += OnSubmit;
            UI.UISystem.Submit2Event += OnSubmit2;
            UI.UISystem.CancelEvent += OnCancel;
        }

        private void OnDisable ()
        {
            // Unsubscribes and hides the action buttons so the next show starts from the choices
            // OnReciveData makes.
            UI.UISystem.SubmitEvent -= OnSubmit;
            UI.UISystem.Submit2Event -= OnSubmit2;
            UI.UISystem.CancelEvent -= OnCancel;
            anlingDoBtn.gameObject.SetActive(false);
            codyDoBtn.gameObject.SetActive(false);
            confirmBtn.gameObject.SetActive(false);
        }

        private void OnSubmit()
        {
            // Submit targets the Anling button for CraftPlatform and Upgradable and the confirm
            // button for missions and NPC points. A hidden target returns without sound, while a
            // visible but non-interactable one still plays the sound without acting.
            switch (_type)
            {
                case ItemRequirementType.CraftPlatform:
                {
                    if (!anlingDoBtn.gameObject.activeSelf)
                    {
                        return;
                    }
                    if (anlingDoBtn.interactable)
                    {
                        anlingDoBtn.onClick.Invoke();
                    }
                    break;
                }
                case ItemRequirementType.InteractableMission:
                {
                    if (!confirmBtn.gameObject.activeSelf)
                    {
                        return;
                    }
                    if (confirmBtn.interactable)
                    {
                        confirmBtn.onClick.Invoke();
                    }
                    break;
                }
                case ItemRequirementType.NPCInteractPoint:
                {
                    if (!confirmBtn.gameObject.activeSelf)
                    {
                        return;
                    }
                    if (confirmBtn.interactable)
                    {
                        confirmBtn.onClick.Invoke();
                    }
                    break;
                }
                case ItemRequirementType.Upgradable:
                {
                    if (!anlingDoBtn.gameObject.activeSelf)
                    {
                        return;
                    }
                    if (anlingDoBtn.interactable)
                    {
                        anlingDoBtn.onClick.Invoke();
                    }
                    break;
                }
                default:
                    break;
            }
            SoundsManager.PlayMenuHighLightSound();
        }
        /// <summary>
        /// Second submit drives only the Cody button, and only for CraftPlatform and Upgradable;
        /// for other types it still plays the sound whenever that button is shown.
        /// </summary>
        private void OnSubmit2()
        {
            if (!codyDoBtn.gameObject.activeSelf)
            {
                return;
            }
            switch(_type)
            {
                case ItemRequirementType.CraftPlatform:
                {
                    if (codyDoBtn.interactable)
                    {
                        codyDoBtn.onClick.Invoke();
                    }
                    break;
                }
                case ItemRequirementType.Upgradable:
                {
                    if (codyDoBtn.interactable)
                    {
                        codyDoBtn.onClick.Invoke();
                    }
                    break;
                }
            }
            SoundsManager.PlayMenuHighLightSound();
        }
        /// <summary>
        /// Cancel reuses the close button's listener, so it hides the dialog the same way.
        /// </summary>
        private void OnCancel()
        {
            closeBtn.onClick.Invoke();
            SoundsManager.PlayMenuHighLightSound();
        }
    
        private void OnReciveData (object[] args)
        {
            // args layout: CraftPlatform [type, ICraftPlatform]; InteractableMission [type,
            // InteractableMissionData]; NPCInteractPoint [type, NpcInteractionPoint]; Upgradable
            // [type, bool, bool, ActionVoidContainer, ActionVoidContainer, List<ConsumeItemData>,
            // title, optional description, optional IUpgradable].
            _type = (ItemRequirementType)args [0];
            _consumeList = Array.Empty<ConsumeItemData> ();
            upgradable = null;
            MemberType curPlayer = CharacterService.GetMainPlayer ().GetMemberType ();
            bool hasCody = CharacterService.GetPartnerPlayer () != null;
            switch (_type)
            {
                case ItemRequirementType.CraftPlatform:
                {
                    // Example: main player Anling without a partner shows only the Anling button;
                    // with a partner it shows both; any other main player shows only the Cody
                    // button.
                    anlingDoBtn.gameObject.SetActive (curPlayer == MemberType.Anling);
                    codyDoBtn.gameObject.SetActive (curPlayer != MemberType.Anling || hasCody);
                    craftPlatform = args [1] as ICraftPlatform;
                    if (craftPlatform != null)
                    {
                        // The title comes from the database entry's Upgradeplatformid, while the
                        // description key is the platform id plus "_des".
                        string platformId = craftPlatformDatabase.GetData(craftPlatform.CraftPlatformId)._Upgradeplatformid;
                        nameText.text = Language.GetTheTranslation(platformId);
                    }
                    desText.text = Language.GetTheTranslation(craftPlatform.CraftPlatformId + "_des");            
                    // Level 0 labels the Cody button with the "Fix" format and higher levels with
                    // the upgrade format, each filled with the translated "Cody".
                    if (craftPlatform.Level == 0)
                    {
                        codyBtnText.text = string.Format(Language.GetTheTranslation("Fix"), Language.GetTheTranslation("Cody"));
                    }
                    else
                    {
                        codyBtnText.text = string.Format(Language.GetTheTranslation("UI/Op/Upgrade"), Language.GetTheTranslation("Cody"));
                    }
                    _consumeList = craftPlatform.GetUpgradeConsumeMats ();
                    OnShow (_consumeList);
                    break;
                }
                case ItemRequirementType.InteractableMission:
                {
                    confirmBtn.gameObject.SetActive (true);                    
                    interactMissionData = args[1] as InteractableMissionData;
                    
                    _consumeList = Array.Empty<ConsumeItemData>();
                    // One requirement: the amount currently held, read from the inventory now,
                    // against the mission's required count.
                    _consumeList = new[]
                    {
                        new ConsumeItemData(interactMissionData._requireItemId,
                            InventoryService.GetInventoryItemCount(interactMissionData._requireItemId),
                            interactMissionData._requireItemCount) };

                    nameText.text = Language.GetTheTranslation(interactMissionData._missionId + "_title");
                    desText.text = Language.GetTheTranslation(interactMissionData._missionId + "_des");
                    OnShow(_consumeList);
                    break;
                }
                case ItemRequirementType.NPCInteractPoint:
                {
                    confirmBtn.gameObject.SetActive(true);
                    npcInteractPoint = args[1] as NpcInteractionPoint;
                    // One requirement built from the interaction point's item: the amount held now
                    // against the item's count.
                    _consumeList = new[]
                    {
                        new ConsumeItemData(npcInteractPoint.GetItem.itemId,
                            InventoryService.GetInventoryItemCount(npcInteractPoint.GetItem.itemId),
                            npcInteractPoint.GetItem.count)
                    };
                    string _panelTitle = npcInteractPoint.GetPanelTitle;
                    string _panelDes = npcInteractPoint.GetPanelDes;
                    nameText.text = Language.GetTheTranslation(_panelTitle);
                    desText.text = Language.GetTheTranslation(_panelDes);
                    OnShow(_consumeList);
                    break;
                }
                case ItemRequirementType.Upgradable:
                {
                    // Unboxing casts, so args[1] and args[2] must be booleans.
                    bool isSuitable = (bool)args[1];
                    bool isCodySuitable = (bool)args[2];
                    anlingDoBtn.gameObject.SetActive(isSuitable);
                    codyDoBtn.gameObject.SetActive(isCodySuitable);
                    codyBtnText.text = Language.GetTheTranslation("Cody");

                    // anlingCallback is replaced only when args[3] is a container, while
                    // codyCallback becomes null when args[4] is not one.
                    var callbackAn = args [3] as ActionVoidContainer;
                    if (callbackAn != null)
                    {
                        anlingCallback = callbackAn.action;
                    }
                    var callbackCody = args[4] as ActionVoidContainer;
                    codyCallback = callbackCody != null ? callbackCody.action : null;

                    _consumeList = (args [5] as List<ConsumeItemData>).ToArray ();

                    string title = args [6] as string;
                    nameText.text = title;
                    desText.text = string.Empty;
                    // Description and IUpgradable are optional trailing arguments; without them
                    // the description is empty and upgradable stays null, so GetTrackReason
                    // returns null.
                    if (args.Length >= 8)
                    {
                        desText.text = args[7] as string; 
                    }
                    if (args.Length >= 9)
                    {
                        upgradable = args[8] as IUpgradable;
                    }

                    OnShow(_consumeList);
                    break;
                }
                default:
                    break;
            }
            // The input subscription is renewed after every data arrival, including when the
            // dialog is already open.
            RegistryInput();
            
        }

        /// <summary>
        /// A null list shows nothing and leaves the buttons as they were. Otherwise the buttons are
        /// enabled only if each consumeCount is at most its totalCount; for example, needing 3
        /// while holding 2 disables all three action buttons, and an empty list enables them.
        /// </summary>
        private void OnShow(ConsumeItemData[] consume)
        {
            if (consume == null)
            {
                return;
            }
            ShowItems (consume);
            bool enable = true;
            foreach (ConsumeItemData data in consume)
            {
                if (data.consumeCount > data.totalCount)
                {
                    enable = false;
                    break;
                }
            }
            anlingDoBtn.interactable = enable;
            codyDoBtn.interactable = enable;
            confirmBtn.interactable = enable;
            //假如是制作平台或者易损建筑，添加追踪按钮逻辑。
            UpdateTrackButton();
        }
    
        private void ShowItems (ConsumeItemData[] consumeMats)
        {
            // Always walks exactly four slots; entries past the fourth are not displayed but still
            // count in OnShow's check. Example: two requirements show slots 0 and 1 and hide 2 and
            // 3.
            for (int i = 0; i < 4; i++)
            {
                if (i < consumeMats.Length)
                {
                    items [i].gameObject.SetActive (true);
                    items [i].SetIcon (ItemService.GetItemIcon (consumeMats [i].itemId));
                    items [i].SetName (ItemService.GetItemName (consumeMats [i].itemId));
                    // A shortfall shows in red as held/needed, for example 2/3; enough shows in
                    // white, for example 5/3.
                    if (consumeMats [i].totalCount < consumeMats [i].consumeCount)
                    {
                        items [i].SetCountText (string.Format ("<color=red>{0}/{1}</color>", consumeMats [i].totalCount,
                            consumeMats [i].consumeCount));
                    }
                    else
                    {
                        items [i].SetCountText (string.Format ("<color=white>{0}/{1}</color>", consumeMats [i].totalCount,
                            consumeMats [i].consumeCount));
                    }
                }
                else
                {
                    items [i].gameObject.SetActive (false);
                }
            }
        }
    
        private void OnGiveItem ()
        {
            // Hides first, then takes each requirement's consumeCount from the inventory before
            // reporting success; types other than mission and NPC point only hide.
            GameUI.Instance.Dialog.Hide ("Dialog_ItemRequirement");
            switch (_type)
            {
                case ItemRequirementType.InteractableMission:
                {
                    for (int i = 0; i < _consumeList.Length; i++)
                    {
                        InventoryService.TryProvideInventoryItem (_consumeList[i].itemId, _consumeList [i].consumeCount, null, out var itemInfo);
                    }
                    InteractableMissionCore.instance.SubMissionSuccess (interactMissionData._missionId);
                    break;
                }
                case ItemRequirementType.NPCInteractPoint:
                {
                    for (int i = 0; i < _consumeList.Length; i++)
                    {
                        InventoryService.TryProvideInventoryItem(_consumeList[i].itemId, _consumeList[i].consumeCount, null, out var itemInfo);
                    }
                    npcInteractPoint.SuccessGive();
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// 处理角色升级制造平台
        /// </summary>
        private void HandlePlayerUpgradeCraftPlatform (IPlayer player)
        {
            // The main player performs the upgrade directly and the partner Cody is called to do
            // it; any other IPlayer does nothing.
            if (player is IMainPlayer mainPlayer)
            {
                mainPlayer.UpgradeCraftPlatform(craftPlatform.GameObject, true);
            }
            else if (player is IPartnerCody partner)
            {
                partner.BeCallToUpgradeCraftPlatform (craftPlatform.GameObject, true);
            }
        }
    
        private void OnAnlingDoButton ()
        {
            GameUI.Instance.Dialog.Hide ("Dialog_ItemRequirement");
            // Anling is fetched by identity, whichever character is currently the main player.
            IPlayer anling = CharacterService.GetAnling ();
            switch (_type)
            {
                case ItemRequirementType.CraftPlatform:
                {
                    HandlePlayerUpgradeCraftPlatform (anling);
                    break;
                }
                case ItemRequirementType.Upgradable:
                {
                    // Both callbacks are cleared after one use, so a later press cannot run a
                    // stale action.
                    anlingCallback?.Invoke ();
                    anlingCallback = null;
                    codyCallback = null;
                    break;
                }
                default:
                    break;
            }
        }
    
        private void OnCodyDoButton ()
        {
            // Returns before hiding the dialog when the Cody button is hidden, matching the guard
            // in OnSubmit2.
            if (!codyDoBtn.gameObject.activeSelf)
            {
                return;
            }
            GameUI.Instance.Dialog.Hide ("Dialog_ItemRequirement");
            IPlayer cody = CharacterService.GetCody ();
            switch (_type)
            {
                case ItemRequirementType.CraftPlatform:
                {
                    HandlePlayerUpgradeCraftPlatform (cody);
                    break;
                }
                case ItemRequirementType.Upgradable:
                {
                    // When Cody is sick, the bubble is shown and the method returns with both
                    // callbacks kept; the dialog has already been hidden.
                    if(CodyService.IsSickness)
                    {
                        DialogueService.ShowCodyCantHelpBubble();
                        return;
                    }
                    else
                    {
                        codyCallback?.Invoke();
                    }

                    anlingCallback = null;
                    codyCallback = null;
                    break;
                }
                default:
                    break;
            }
        }

        private void OnTrackButton ()
        {
            closeBtn.onClick.Invoke();
        }
        
        /// <summary>
        /// Only CraftPlatform and Upgradable take part. The method compares the current
        /// UpgradeTracking's PlatformId with GetTrackReason and sets isTracking and the label to
        /// "Untrack" or "TrackIt" to match; both branches leave trackBtn hidden.
        /// </summary>
        private void UpdateTrackButton ()
        {
            if (_type != ItemRequirementType.CraftPlatform && _type != ItemRequirementType.Upgradable)
            {
                trackBtn.gameObject.SetActive(false);
                return;
            }
            TrackingBase curTrack = TrackProgressSystem.CurrentTrack;
            string reason = GetTrackReason ();
            if (curTrack is UpgradeTracking upgradeTrack && upgradeTrack.PlatformId == reason)
            {
                trackBtn.gameObject.SetActive (false);
                isTracking = true;
                trackBtnText.text = LanguageService.GetTranslation ("UI_Button_Untrack");
            }
            else
            {
                trackBtn.gameObject.SetActive (false);
                isTracking = false;
                trackBtnText.text = LanguageService.GetTranslation ("UI_Button_TrackIt");
            }
        }

        /// <summary>
        /// Returns the id compared against tracking: the craft platform id, a disassemble platform
        /// id, or a storage box id only for Anling-type boxes; any other case returns null.
        /// </summary>
        private string GetTrackReason ()
        {
            if (_type == ItemRequirementType.CraftPlatform)
            {
                return craftPlatform.CraftPlatformId;
            }
            else if (_type == ItemRequirementType.Upgradable)
            {
                if (upgradable == null)
                {
                    return null;
                }
                if (upgradable is IDisassemblePlatform platform)
                {
                    return platform.DisassemblePlatformId;
                }
                else if (upgradable is StorageBoxBehaviour box)
                {
                    if (box.StorageType == StorageType.Anling)
                    {
                        return box.StorageBoxId;
                    }
                }
            }
            return null;
        }

        #region LISTENER
        public void OnSwitchInputDevice (InputDeviceModel deviceModel)
        {

        }
        #endregion
    }
}
