/*
 * Drives the endless-mode submenu inside the main menu. It wires its buttons by name, keeps them
 * in a button group for navigation, and sends each choice to another page. Every OnShow rebuilds
 * the buttons, checks for a record beyond the kept limit and selects the first button, in that
 * order.
 */
using MiniUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Undying
{
    public class EndlessModeSubPage : UISubPage
    {
        [SerializeField]
        private MouseKeyButtonGroup _buttonGroup;


        public void InitPage()
        {
            
            _buttonGroup.Clear();
            // Inactive children are searched too, so a hidden continue button is found again and
            // shown once endless saves exist.
            HorverButton[] btns= gameObject.GetComponentsInChildren<HorverButton>(true);
            foreach (var btn in btns)
            {
                // Listeners are reset first so repeated shows don't stack handlers. Buttons with
                // other names get no listener and stay out of the group.
                btn.ResetOnClickListener();
                switch (btn.GetName())
                {
                    case "continue":
                        // Without endless saves, the continue button is hidden and left out of
                        // navigation.
                        if(UISavePackageCache.GetEndlessSavePackages().Length == 0)
                        {
                            btn.gameObject.SetActive(false);
                            break;
                        }
                        btn.gameObject.SetActive(true);
                        btn.Button.onClick.AddListener(OnContinueEndlessMode);
                        _buttonGroup.AddButton(btn);
                        break;
                    case "newGame":
                        btn.Button.onClick.AddListener(OnNewEndlessMode);
                        _buttonGroup.AddButton(btn);
                        break;
                    case "records":
                        btn.Button.onClick.AddListener(OnRecords);
                        _buttonGroup.AddButton(btn);
                        break;
                    case "backBtn":
                        btn.Button.onClick.AddListener(OnBack);
                        _buttonGroup.AddButton(btn);
                        break;
                }
            }
        }

        /// <summary>
        /// If there are more records than the record page keeps, the first record past the limit
        /// (at index MaxRecordsCount) is handed to the unsaved-record dialog.
        /// </summary>
        private void CheckUnSavedRecord()
        {
            var endlessRecords = Save.PublicSaveService.GetAllEndlessModeRecord();

            int maxEndlessRecordCount = EndlessRecordPage.MaxRecordsCount;
            if (endlessRecords.Length > maxEndlessRecordCount)
            {
                UIManager.Instance.OpenDialogPage("EndlessRecordUnSaved", endlessRecords[maxEndlessRecordCount]);
            }
            

        }

        public override void OnShow()
        {
            InitPage();
            CheckUnSavedRecord();
            _buttonGroup.SelectFirst();
        }

        public override void OnUnCorvered()
        {
            _buttonGroup.ReselectCurrent();
        }

        public override void OnCancelButton()
        {
            OnBack();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            // Only vertical input is used, since the buttons form a column.
            if (diry != 0)
            {
                _buttonGroup.OnNavigateButton(0, diry);
            }
        }

        public override void OnSubmitButton()
        {
            _buttonGroup.CurrentSelectedButton.OnClick();
        }

        public void OnContinueEndlessMode()
        {
            UIManager.Instance.OpenDialogPage("LoadSave", LoadSaveMenuPage.Mode.EndlessModeLoadSave);
        }

        public void OnNewEndlessMode()
        {
            // Marks the difficulty selection as endless mode on GameBoot, then opens the endless
            // difficulty page in Choose mode.
            GameBoot.DifficultySelectGameModeType = GameModeType.EndlessMode;
            UIManager.Instance.OpenDialogPage("DifficulityChooseEndless", DifficulityChooseEndlessPage.Mode.Choose);
        }

        public void OnRecords()
        {
            UIManager.Instance.OpenDialogPage("EndlessRecord");
        }

        public void OnBack()
        {
            (ParentPage as MainMenuPage).ChangeMenuState(MainMenuPage.MainMenuState.MainMenu);
        }
    }
}
