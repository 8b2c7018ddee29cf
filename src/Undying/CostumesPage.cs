/*
 * Costume selection page with three chained button groups: character, costume type (head, body,
 * suit) and a scrolling grid of costume items, each choice previewed on a character model. Picking
 * a character opens the preview and picks a costume type. Picking a type rebuilds the grid and
 * selects the costume already attached. Picking an item attaches it to the preview and updates the
 * info texts. Submitting saves only if every attached costume's DLC is installed, otherwise it
 * offers the store, and leaving or switching character with unsaved preview changes asks for
 * confirmation first.
 */
using DG.Tweening;
using MiniUI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    public class CostumesPage : UIPage, IInputDeviceChangeListener
    {
        /// <summary>
        /// Instantiated once per listed costume under _scrollContent; FillItems reads both a
        /// HorverButton and a CostumeItem component from each copy.
        /// </summary>
        public GameObject CostumeItemPrefab;

        public override void OnInit()
        {
            // Labels are set for the current device right away; the listener registered next only
            // covers later device changes.
            this.OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);

            _buttonGroupCharType.AutoAddButtons();
            // This veto hook lets OnCheckChangeCharacter hold back a character switch until the
            // user confirms discarding preview changes.
            _buttonGroupCharType.CanChangeButtonDelegate = this.OnCheckChangeCharacter;
            _buttonGroupCharType.OnSelectButtonDelegate = this.OnSelectCharacter;

            _buttonGroupCostumeType.AutoAddButtons();
            _buttonGroupCostumeType.OnSelectButtonDelegate = this.OnSelectCostumeType;

            _buttonGroupItem.OnSelectButtonDelegate = this.OnSelectItem;
            // Keeps the scrollbar following the selection when the item grid is navigated.
            _buttonGroupItem.OnNavigateDelegate = this.AutoScrollToCurrent;

            InputService.PlayerInput.UI.ScrollWheel.performed += OnScrowWheel;
        }

        /// <summary>
        /// The device listener is removed unconditionally; the null check only guards the scroll
        /// wheel unsubscribe added in OnInit.
        /// </summary>
        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
            if (InputService.PlayerInput == null)
                return;
            InputService.PlayerInput.UI.ScrollWheel.performed -= OnScrowWheel;
        }

        public override void OnOpen()
        {
            _animator?.Play("open");
            _dlcNote?.SetActive(false);

            // OnSelectCharacter, registered as this group's select delegate in OnInit, is what
            // picks a costume type and fills the item grid.
            _buttonGroupCharType.SelectFirst();
        }

        /// <summary>
        /// Only this method sets IsOpened; OnOpen just plays the "open" animation.
        /// </summary>
        public void OnOpenAnimationFinish()
        {
            this.IsOpened = true;
        }

        public override void OnClose()
        {
            base.OnClose();
            // Item objects and costume assets are dropped on every close, so the grid is rebuilt
            // on the next open.
            this.ReleaseAddressableAssets();
        }

        /// <summary>
        /// The button group is cleared before the item objects are destroyed, and the list is
        /// emptied so the next fill starts from index 0.
        /// </summary>
        private void ClearItems()
        {
            _buttonGroupItem.Clear();
            for (int i = 0; i < _currentItems.Count; i++)
                GameObject.Destroy(_currentItems[i].gameObject);
            _currentItems.Clear();
        }

        private void ReleaseAddressableAssets()
        {
            // Item instances are destroyed before the shared CostumeItem assets and the preview's
            // assets are released.
            this.ClearItems();

            CostumeItem.ReleaseAddressableAssets();
            _costumePreview.ReleaseAddressableAssets();
        }

        private void RefreshCostumeItems()
        {
            // The grid is rebuilt from _currentChar and _currentCostumeType; a costume type
            // outside the three cases leaves it empty.
            this.ClearItems();

            Costumes.CostumesConfig config = Costumes.CostumeManager.Instance.GetCostumesConfig(_currentChar);
            switch (_currentCostumeType)
            {
                case Costumes.CostumeType.Head:
                    // CheckShouldShowCostume filters by unlock and DLC state first; FillItems then
                    // applies the redemption code rule.
                    FillItems(config.HeadInfos.Where(CheckShouldShowCostume).ToArray());
                    break;
                case Costumes.CostumeType.Body:
                    FillItems(config.BodyInfos.Where(CheckShouldShowCostume).ToArray());
                    break;
                case Costumes.CostumeType.Suit:
                    FillItems(config.SuitInfos.Where(CheckShouldShowCostume).ToArray());
                    break;
            }
        }

        private void FillItems(IReadOnlyList<Costumes.CostumeInfo> infos)
        {
            for (int i = 0; i < infos.Count; i++)
            {
                string code = infos[i].RedemptionCode;
                // A costume is listed only when it has no redemption code or that code exists as a
                // PlayerPrefs key.
                if (string.IsNullOrEmpty(code) || PlayerPrefs.HasKey(code))
                {
                    var info = infos[i];

                    var go = GameObject.Instantiate(CostumeItemPrefab, _scrollContent, false);
                    var btn = go.GetComponent<HorverButton>();
                    // The costume Id stored as UserData is what FindItemIndexByCostumeId matches
                    // to find the attached costume.
                    btn.UserData = info.Id;
                    _buttonGroupItem.AddButton(btn);

                    var itemComponents = go.GetComponent<CostumeItem>();
                    var nonInstall = false;
                    // The not-installed flag is true only for a non-hidden costume whose DLC id is
                    // above zero and not installed; for example, Hide false and DLC 3 missing
                    // gives true, while hidden costumes always get false.
                    if (info.Hide)
                    {
                        nonInstall = false;
                    }
                    else if (info.GetDLCId() > 0)
                    {
                        nonInstall = !DLCService.CheckDlcInstalled(info.GetDLCId());
                    }
                    else
                    {
                        nonInstall = false;
                    }
                    itemComponents.Init(info, nonInstall);
                    _currentItems.Add(itemComponents);
                }
            }
        }

        private void OnSelectCharacter()
        {
            int idx = _buttonGroupCharType.CurrentBtnIndex;
            // The button index is cast straight to the character enum, so button order must follow
            // the enum order.
            _currentChar = (Costumes.CostumeCharacterType)idx;

            _costumePreview.OnOpen(_currentChar);

            int costumeTypeIdx;
            // Starting type is chosen from what is attached: a non-default suit gives index 2,
            // else a non-default body gives 1, else 0; for example, default suit with a custom
            // body gives 1. OnSelectCostumeType casts this index back to CostumeType.
            var attachedData = _costumePreview.CurrentAgent;
            if (!attachedData.IsDefaultItem(attachedData.AttachedSuitId))
                costumeTypeIdx = 2;
            else if (!attachedData.IsDefaultItem(attachedData.AttachedBodyId))
                costumeTypeIdx = 1;
            else
                costumeTypeIdx = 0;

            _buttonGroupCostumeType.SelectByIndex(costumeTypeIdx);
        }

        private void OnSelectCostumeType()
        {
            int idx = _buttonGroupCostumeType.CurrentBtnIndex;
            // As with characters, the button index is cast directly to the costume type enum.
            _currentCostumeType = (Costumes.CostumeType)idx;

            this.RefreshCostumeItems();

            // After the rebuild, the costume of this type that the preview agent wears is looked
            // up so the grid opens on it.
            var attachedData = _costumePreview.CurrentAgent;
            int itemIdx = 0;
            switch (_currentCostumeType)
            {
                case Costumes.CostumeType.Head:
                    itemIdx = FindItemIndexByCostumeId(attachedData.AttachedHeadId);
                    break;
                case Costumes.CostumeType.Body:
                    itemIdx = FindItemIndexByCostumeId(attachedData.AttachedBodyId);
                    break;
                case Costumes.CostumeType.Suit:
                    itemIdx = FindItemIndexByCostumeId(attachedData.AttachedSuitId);
                    break;
            }
            _buttonGroupItem.SelectByIndex(itemIdx);

            this.AutoScrollToCurrent();
        }

        /// <summary>
        /// Returns the index of the button whose UserData equals costumeId; an id not in the grid,
        /// or an empty grid, yields 0.
        /// </summary>
        private int FindItemIndexByCostumeId(string costumeId)
        {
            int idx = _buttonGroupItem.FindIndexEqualsUserData(costumeId);
            if (idx < 0)
                idx = 0;
            return idx;
        }

        /// <summary>
        /// Each listed item recomputes its equip marker; used after a save, and null buttons are
        /// skipped.
        /// </summary>
        private void RefreshItemsEquipStates()
        {
            for (int i = 0; i < _buttonGroupItem.BtnCount; i++)
            {
                var btn = _buttonGroupItem.GetButton(i);
                if (btn != null)
                    btn.GetComponent<CostumeItem>().SetEquipStates();
            }
        }

        private void OnSelectItem()
        {
            var info = _buttonGroupItem.CurrentSelectedButton.GetComponent<CostumeItem>().Info;
            // The costume is attached to the preview agent only; it is persisted when
            // CheckDLCAndSave calls Save.
            _costumePreview.CurrentAgent.AttachCostume(info.Type, info.Id, true);

            // A costume without a name key shows the X_Outlook_Default text.
            if (string.IsNullOrEmpty(info.NameTextKey))
                _txtInfo.text = Language.GetTheTranslation("X_Outlook_Default");
            else
                _txtInfo.text = Language.GetTheTranslation(info.NameTextKey);

            // DLC id 0 clears the how-to-get line; otherwise it reads acquired when installed, or
            // the NeedDLC format filled with the name from key DLC_Name_{id}, for example
            // DLC_Name_5 for id 5.
            if (info.GetDLCId() == 0)
            {
                _txtHowToGet.text = "";
                return;
            }

            var dlcId = info.GetDLCId();
            if (DLCService.CheckDlcInstalled(dlcId))
            {
                _txtHowToGet.text = Language.GetTheTranslation("UI/Costume_Acquired");
            }
            else
            {
                var dlcName = Language.GetTheTranslation($"DLC_Name_{dlcId}");
                var format = Language.GetTheTranslation("UI/Costume_NeedDLC_Id");
                _txtHowToGet.text = string.Format(format, dlcName);
            }
        }

        /// <summary>
        /// Maps the selected button's row to a scrollbar value, 1 for the first row, treating
        /// SecondAxisButtonCount as buttons per row. rowCount uses integer division, and scrollRows
        /// is at least 1 so the division never hits zero. Example: 12 buttons, 4 per row gives 3
        /// rows and scrollRows 2; button 5 is row 1, so value 1 - 1/2 = 0.5, and overshooting rows
        /// clamp to 0.
        /// </summary>
        private void AutoScrollToCurrent()
        {
            int btnIdx = _buttonGroupItem.CurrentBtnIndex;
            int rowCount = _buttonGroupItem.BtnCount / _buttonGroupItem.SecondAxisButtonCount;
            int rowIdx = btnIdx / _buttonGroupItem.SecondAxisButtonCount;

            int scrollRows = rowCount - 1;
            scrollRows = scrollRows <= 0 ? 1 : scrollRows;
            float value = 1 - (float)rowIdx / scrollRows;
            value = Mathf.Clamp(value, 0, 1);

            // The 0.5 s tween uses SetUpdate(true), so it runs on unscaled time and still moves
            // when time scale is zero.
            DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, value, 0.5f).SetUpdate(true).Play();
        }

        /// <summary>
        /// Fraction of the scrollbar range moved per wheel event.
        /// </summary>
        [SerializeField] private float _scrollSpeed = 0.5f;
        private void OnScrowWheel(InputAction.CallbackContext context)
        {
            var delta = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
            // Casting to int ignores wheel deltas below 1 in size; only the sign sets the
            // direction. Example: value 0.8 scrolled up becomes 1.3, clamped to 1.
            if ((int)delta.y != 0)
            {
                int dirY = delta.y > 0 ? 1 : -1;
                float value = _scrollBar.value + dirY * _scrollSpeed;
                value = Mathf.Clamp(value, 0, 1);

                DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, value, 0.5f).SetUpdate(true).Play();
            }
        }

        /// <summary>
        /// Directional input is forwarded only to the item grid; the character and costume type
        /// groups change through page buttons.
        /// </summary>
        public override void OnNavigatePressingPerformed(int dirx, int diry)
        {
            _buttonGroupItem.OnNavigatePressingPerformed(dirx, diry);
        }

        public override void OnNavigatePressingCancelled()
        {
            _buttonGroupItem.OnNavigatePressingCancelled();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            _buttonGroupItem.OnNavigateButton(dirx, diry);
        }

        public bool OnCheckChangeCharacter(int newIdx)
        {
            // Returns false to block the switch when the preview has unsaved changes; the confirm
            // callback then forces the change with DoChangeButton, and declining leaves the
            // current character. With no agent or no changes the switch proceeds.
            if (_costumePreview.CurrentAgent != null && _costumePreview.HasPreviewChanged())
            {
                var confirmText = Language.GetTheTranslation("UI/Costume_Confirm");
                UIManager.Instance.ShowConfirmBox(confirmText, () => { _buttonGroupCharType.DoChangeButton(newIdx); }, null);
                return false;
            }
            return true;
        }

        public override void OnPageNavigateButton(int dirx, int pageButtonsType)
        {
            // Type 1 steps the character group and type 2 the costume type group; other values are
            // ignored, and only dirx is used.
            if (pageButtonsType == 1)
            {
                _buttonGroupCharType.OnNavigateButton(dirx, 0);
            }
            else if (pageButtonsType == 2)
            {
                _buttonGroupCostumeType.OnNavigateButton(dirx, 0);
            }
        }

        public override void OnRButton()
        {
            // Opens the costume DLC store page and plays the confirm sound.
            this.OnStorePage();
            SoundService.PlaySFX2D("event:/SFX Sam/UI/Confirm");
        }

        /// <summary>
        /// Pointer equivalents of page navigation: these step the character group, the "2" variants
        /// step the costume type group.
        /// </summary>
        public void OnPageLeft()
        {
            _buttonGroupCharType.OnNavigateButton(-1, 0);
        }

        public void OnPageRight()
        {
            _buttonGroupCharType.OnNavigateButton(1, 0);
        }

        public void OnPageLeft2()
        {
            _buttonGroupCostumeType.OnNavigateButton(-1, 0);
        }
        public void OnPageRight2()
        {
            _buttonGroupCostumeType.OnNavigateButton(1, 0);
        }

        public override void OnSubmitButton()
        {
            // Submit always goes through the DLC check instead of saving directly.
            this.CheckDLCAndSave();
        }

        public override void OnCancelButton()
        {
            // Cancel uses ClosePage so unsaved preview changes are confirmed before closing.
            ClosePage();
        }

        public void OnClickCDKButton()
        {
            // The button stays disabled while the exchange dialog is open and either callback
            // enables it again. The first callback also rebuilds the grid, re-reading redemption
            // keys from PlayerPrefs, and both restore the default UI selection.
            _cdkButton.interactable = false;

            var tips = Language.GetTheTranslation("UI/CosutmeRedeem/TipInputCode");
            UIManager.Instance.ShowCostumeExchange(tips, () =>
            {
                this.RefreshCostumeItems();
                _cdkButton.interactable = true;
                UIManager.Instance.SetDefaultSelectedUI();
            }, () =>
            {
                _cdkButton.interactable = true;
                UIManager.Instance.SetDefaultSelectedUI();
            });
        }

        public void ClosePage()
        {
            // Same confirm pattern as OnCheckChangeCharacter; with no agent or no changes the page
            // closes at once.
            if (_costumePreview.CurrentAgent != null && _costumePreview.HasPreviewChanged())
            {
                var confirmText = Language.GetTheTranslation("UI/Costume_Confirm");
                UIManager.Instance.ShowConfirmBox(confirmText, () => { this.Close(); }, null);
            }
            else
            {
                this.Close();
            }
        }

        private void CheckDLCAndSave()
        {
            // Without a preview agent, submit does nothing.
            if (_costumePreview.CurrentAgent != null)
            {
                var headInfoId = _costumePreview.CurrentAgent.AttachedHeadId;
                var bodyInfoId = _costumePreview.CurrentAgent.AttachedBodyId;
                var suitInfoId = _costumePreview.CurrentAgent.AttachedSuitId;

                // Collects the distinct non-zero DLC ids of the attached head, body and suit; for
                // example, head on DLC 4, body on 0 and suit on DLC 4 give the list [4].
                var dlcs = new List<uint>();
                var config = Costumes.CostumeManager.Instance.GetCostumesConfig(_costumePreview.CurrentAgent.CharacterType);

                uint dlc;
                dlc = config.GetInfo(headInfoId).GetDLCId();
                if (dlc > 0)
                {
                    if (!dlcs.Contains(dlc))
                        dlcs.Add(dlc);
                }
                dlc = config.GetInfo(bodyInfoId).GetDLCId();
                if (dlc > 0)
                {
                    if (!dlcs.Contains(dlc))
                        dlcs.Add(dlc);
                }
                dlc = config.GetInfo(suitInfoId).GetDLCId();
                if (dlc > 0)
                {
                    if (!dlcs.Contains(dlc))
                        dlcs.Add(dlc);
                }

                // Iterates backwards so RemoveAt does not skip the entry that slides into the
                // removed slot.
                for (int i = dlcs.Count - 1; i >= 0; i--)
                {
                    if (DLCService.CheckDlcInstalled(dlcs[i]))
                        dlcs.RemoveAt(i);
                }

                string dlcStr = "";
                // Any DLC left over blocks the save; its names are joined with ", " into the
                // NeedDLC message followed by the store prompt.
                if (dlcs.Count > 0)
                {
                    for (int i = 0; i < dlcs.Count; i++)
                    {
                        if (i > 0)
                            dlcStr += ", ";

                        dlcStr += Language.GetTheTranslation($"DLC_Name_{dlcs[i]}");
                    }

                    string tips = string.Format(Language.GetTheTranslation("UI/Costume_NeedDLC_Id"), dlcStr);
                    tips += "\n";
                    tips += Language.GetTheTranslation("UI/Costume_JumpToStore");
                    UIManager.Instance.ShowConfirmBox(tips, () =>
                    {
                        // Confirming opens the store for the first missing DLC only and closes the
                        // page without saving the preview.
                        PlatformService.StorePage(dlcs[0].ToString());
                        Close();
                    }, null);
                }
                else
                {
                    // All DLC present: the preview is saved, equip markers refresh from it, and a
                    // toast confirms.
                    _costumePreview.Save();

                    RefreshItemsEquipStates();

                    string tips = Language.GetTheTranslation("UI/Costume_Saved");
                    UIManager.Instance.ShowToast(tips);
                }
            }
        }

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            // Page hints show the platform's labels for left stick left/right (character) and
            // up/down (costume type).
            _txtPageLeft.text = PlatformInputService.GetButtonText(ButtonDefine.AxisLPLeft);
            _txtPageRight.text = PlatformInputService.GetButtonText(ButtonDefine.AxisLPRight);

            _txtPageLeft2.text = PlatformInputService.GetButtonText(ButtonDefine.AxisLPUp);
            _txtPageRight2.text = PlatformInputService.GetButtonText(ButtonDefine.AxisLPDown);

            // For keyboard and mouse, the parent of the second left label is hidden.
            if (InputService.CurrentInputDevice == InputDeviceModel.KeyboardAndMouse)
            {
                _txtPageLeft2.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                _txtPageLeft2.transform.parent.gameObject.SetActive(true);
            }
        }

        public void OnStorePage()
        {
            // Opens the platform store page for the fixed costume DLC id string.
            PlatformService.StorePage("<COSTUME_DLC_APP_ID>");
        }

        #region private veribales

        [SerializeField] private Animator _animator = null;

        [SerializeField] private Costumes.CostumePreviewManager _costumePreview = null;

        /// <summary>
        /// Item components in creation order; the page owns their objects and destroys them in
        /// ClearItems.
        /// </summary>
        private List<CostumeItem> _currentItems = new List<CostumeItem>();

        [SerializeField] private Text _txtPageLeft = null;
        [SerializeField] private Text _txtPageRight = null;
        [SerializeField] private Text _txtPageLeft2 = null;
        [SerializeField] private Text _txtPageRight2 = null;

        [SerializeField] private Transform _scrollContent = null;

        [SerializeField] private MouseKeyButtonGroup _buttonGroupCharType;
        [SerializeField] private MouseKeyButtonGroup _buttonGroupCostumeType;
        [SerializeField] private MouseKeyButtonGroup _buttonGroupItem;

        [SerializeField] private Text _txtInfo;
        [SerializeField] private Text _txtHowToGet;

        [SerializeField] private Scrollbar _scrollBar = null;

        [SerializeField] private GameObject _dlcNote = null;

        /// <summary>
        /// Set from button indices in OnSelectCharacter and OnSelectCostumeType; both are read when
        /// the grid is rebuilt.
        /// </summary>
        private Costumes.CostumeCharacterType _currentChar;
        private Costumes.CostumeType _currentCostumeType;

        [SerializeField] private GameObject _reviewButton = null;

        [SerializeField] private Button _cdkButton = null;

        /// <summary>
        /// Costumes in the additional unlocked list are always shown; hidden costumes are shown
        /// only when their DLC is installed; all others are shown.
        /// </summary>
        private bool CheckShouldShowCostume(Costumes.CostumeInfo costume)
        {
            if (Costumes.CostumeManager.AdditionalUnlockedCostumes.Contains(costume.Id))
                return true;

            if (costume.Hide)
            {
                if (!DLCService.CheckDlcInstalled(costume.GetDLCId())) return false;
            }

            return true;
        }
        
        #endregion
    }
}
