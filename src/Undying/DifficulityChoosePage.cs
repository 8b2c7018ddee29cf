/*
 * Runs the story-mode difficulty page: a row of selectable icons, a highlighted current choice
 * with its description, and a submit that turns the choice into a DifficultyType.
 * InitialDifficulty must be called first. It sets the lowest level the player may choose and the
 * inherit flag, which changes the title, the description and the story start path. Left and right
 * move the selection within the allowed range. Submit then starts a story game, loads the opening
 * cutscene for an inherited save, or sends endless mode on to save-slot selection.
 */
using Sirenix.OdinInspector;
using MiniUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using Undying.GameData;
using UnityEngine.UI;
using Language = Undying.Language;

namespace Undying
{
    public class DifficulityChoosePage : UIPage
    {
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private OptionSwitch _optionDifficulityLevel;
        [SerializeField]
        private Text _txtDifficulityDesp;
        [SerializeField]
        private Text _codySkillPtDescription;
        [SerializeField] private Text _txtTitle;

        /// <summary>
        /// Navigation keeps the selection between minDifficulty and kDifficulityLevelCount-1, that
        /// is at most 2.
        /// </summary>
        public const int kDifficulityLevelCount = 3;

        /// <summary>
        /// Localisation keys for the level names, indexed by selection.
        /// </summary>
        [SerializeField]
        static string[] _difficulityLevelNames = new string[]
        {
            "UI/NewGame/DifficultyLevel/Easy",
            "UI/NewGame/DifficultyLevel/Normal",
            "UI/NewGame/DifficultyLevel/Hard",
            "UI/NewGame/DifficultyLevel/Professional",
        };

        /// <summary>
        /// Description keys that SetSelection reads with the selection as index.
        /// </summary>
        [SerializeField]
        static string[] _difficulityLevelDesps = new string[]
        {
            "UI/NewGame/DifficultyLevel/Easy_des",
            "UI/NewGame/DifficultyLevel/Normal_des",
            "UI/NewGame/DifficultyLevel/Hard_des",
            "UI/NewGame/DifficultyLevel/Professional_des"
        };

        [SerializeField]
        private Text CountDownBELNEZA;

        [SerializeField]
        private GameObject kolTip;
        [SerializeField]
        DifficultSelectIcon[] selectIcons;

        /// <summary>
        /// Shows the countdown text and the tip only when the matching game-setting flags are on.
        /// </summary>
        private void Start()
        {
            if (SingletonData.GameSetting.isBELNEZA)
            {
                CountDownBELNEZA.gameObject.SetActive(true);
            }
            else
            {
                CountDownBELNEZA.gameObject.SetActive(false);
            }

            kolTip.SetActive(SingletonData.GameSetting.isKOL);
        }

        /// <summary>
        /// Set from the open parameter in OnOpen and used to start a story game.
        /// </summary>
        protected MainMenuPage _mainMenu;
        private int currentOptionindex;
        /// <summary>
        /// Lowest selection the player may move to; icons below it are hidden.
        /// </summary>
        private int minDifficulty;
        private bool isInherit;

        /// <summary>
        /// index is both the starting selection and the floor. For example, index 1 hides icon 0
        /// and shows icons 1 and 2.
        /// </summary>
        public void InitialDifficulty(int index, bool inherit = false)
        {
            isInherit = inherit;
            currentOptionindex = index;
            minDifficulty = index;
            for (int i = 0; i < kDifficulityLevelCount; i++)
            {
                selectIcons[i].gameObject.SetActive(i < index ? false : true);
            }
            _txtTitle.text = isInherit ? LanguageService.GetTranslation("UI/Saveinherit/Difficultyselect/Title") : LanguageService.GetTranslation("UI/NewGame/DifficultyLevel");
            // The lowest visible icon gets explicit navigation that keeps only its right
            // neighbour. UI navigation then cannot leave it toward hidden icons or off the row.
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnLeft = null;
            nav.selectOnUp = null;
            nav.selectOnDown = null;
            nav.selectOnRight = selectIcons[index].GetComponent<Button>().navigation.selectOnRight;
            selectIcons[index].GetComponent<Button>().navigation = nav;
            SetSelection(index);
        }

        /// <summary>
        /// Updates the description and highlights only the icon at index. In inherit mode the text
        /// is a fixed inherit message in an orange tint instead of the level's description.
        /// </summary>
        public void SetSelection(int index)
        {
            currentOptionindex = index;

            if (isInherit)
            {
                _txtDifficulityDesp.text = Language.GetTheTranslation("UI/Saveinherit/Difficultyselect/Des");
                _txtDifficulityDesp.color = new Color(0.7294118f, 0.4f, 0.16078432f);
            }
            else
            {
                _txtDifficulityDesp.text = Language.GetTheTranslation(_difficulityLevelDesps[index]);
                _txtDifficulityDesp.color = Color.white;
            }

            for (int i = 0; i < selectIcons.Length; i++)
            {
                if (i != index)
                {
                    selectIcons[i].SetHighLight(false);
                }
                else
                {
                    selectIcons[i].SetHighLight(true);
                }
            }
        }

        /// <summary>
        /// The switch is stepped too, and the page's own index is clamped between minDifficulty and
        /// 2. For example, with minDifficulty 1 and selection 1, pressing left gives 0, which is
        /// clamped back to 1, so SetSelection is skipped.
        /// </summary>
        public override void OnNavigateButton(int dirx, int diry)
        {
            if (dirx != 0)
            {
                _optionDifficulityLevel.OnNavigateX(dirx);
            }

            int lastIndex = currentOptionindex;
            // A zero dirx (vertical input) leaves the selection where it is.
            if (dirx < 0)
            {
                currentOptionindex--;
                if (currentOptionindex < minDifficulty)
                {
                    currentOptionindex = minDifficulty;
                }
            }
            else if (dirx > 0)
            {
                currentOptionindex++;
                if (currentOptionindex > kDifficulityLevelCount - 1)
                {
                    currentOptionindex = kDifficulityLevelCount - 1;
                }
            }

            if (currentOptionindex != lastIndex)
            {
                SetSelection(currentOptionindex);
            }
            
        }

        public override void OnOpen()
        {
            _mainMenu = uiPageOpenParam as MainMenuPage;
            _animator?.Play("open");

            // Inserts the saved skill point count into the translated sub-description.
            _codySkillPtDescription.text = string.Format(Language.GetTheTranslation("UI/NewGame/DifficultyLevel/Sub_des"), PublicSave.Instance.skillPt);
        }
        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }
        public override void OnSubmitButton()
        {
            // Without inherit, any inherit save left on GameBoot is cleared before the mode is
            // chosen.
            if (!isInherit)
            {
                GameBoot.inheritSave = null;
            }
            // The 0-based selection is shifted by one onto the enum, so selection 0 becomes
            // DifficultyType value 1.
            MainMenuScreen.DifficultyType = (DifficultyType)(currentOptionindex + 1);
            switch (GameBoot.DifficultySelectGameModeType)
            {
                case GameModeType.StoryMode:
                    GameBoot.DifficultyWorldSetting = DifficultyService.GetPresetWorldSetting(MainMenuScreen.DifficultyType);
                    if (isInherit)
                    {
                        // For an inherited save, the existing scenes are unloaded and the opening
                        // cutscene is loaded additively, blocking until done, instead of the
                        // normal story start.
                        UnloadExistScenesTask.CollectAndUnloadScenes();
                        Addressables.LoadSceneAsync("Assets/_GameAssets/scenes/cutscene/opening.unity", LoadSceneMode.Additive, true, 100).WaitForCompletion();
                        Close();
                        return;
                    }
                    _mainMenu.StartNewGameStoryMode();
                    break;
                case GameModeType.EndlessMode:
                    // Endless mode only moves on to slot selection; no world setting is assigned
                    // here.
                    UIManager.Instance.CloseDialog(this);
                    UIManager.Instance.OpenDialogPage("LoadSave", LoadSaveMenuPage.Mode.EndlessModeNewSelectSlot);
                    break;
            }
        }

        public void StartStoryMode()
        {
            _mainMenu.StartNewGameStoryMode();
        }

        public override void OnCancelButton()
        {
            Close();
            // In inherit mode, cancelling also reopens the main menu.
            if (isInherit)
            {
                UIManager.Instance.OpenMasterPage("MainMenu", null);
            }
        }
    }
}
