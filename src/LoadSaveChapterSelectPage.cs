using MiniUI;
using System;
using System.Linq;
using Undying;
using Undying.Inventory;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Object = System.Object;

/// <summary>
/// Page for choosing between two story saves: the auto save and a chapter-select save built from a
/// StoryModeGameWorld. On open, apu is read as an object array holding the auto-save LoadSaveItem
/// and the world. Both buttons are filled, and each selection change updates whether the button and
/// the confirm control are usable. Loading closes the page and hands off in one of two ways. From
/// the main menu it goes through MainMenuPage. In game it backs out of PausePage and calls GameBoot
/// directly.
/// </summary>
public class LoadSaveChapterSelectPage : UIPage
{
    [SerializeField]
    private MouseKeyButtonGroup _buttonGroup;

    [SerializeField]
    private GameObject _StoryModeOnlyNodes;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private ButtonController _btnConfirm;

    [SerializeField]
    private HorverButton _autoSaveBtn; //自动存档按钮

    [SerializeField]
    private HorverButton _slotsBtn; //选择角色Sotory档按钮

    [SerializeField]
    private GameObject _saveTip; //往其他章节存档时的提示文本

    /// <summary>
    /// LoadSaveItem components on the two buttons, fetched once in OnInit.
    /// </summary>
    private LoadSaveItem _saveItemAuto;
    private LoadSaveItem _characterSelectedSaveItems;

    /// <summary>
    /// Both come from apu in OnOpen and are set to null when apu is not an object array.
    /// </summary>
    private LoadSaveItem autoSaveItem;
    private StoryModeGameWorld characterSelectGameWorld;

    public override void OnInit()
    {
        _autoSaveBtn.Button.onClick.AddListener(OnLoadSaveBtnAuto);
        _saveItemAuto = _autoSaveBtn.GetComponent<LoadSaveItem>();

        _slotsBtn.Button.onClick.AddListener(OnLoadSaveBtnChapterSelect);
        _characterSelectedSaveItems = _slotsBtn.GetComponent<LoadSaveItem>();
    }

    private void OnDestroy()
    {
        if (InputService.PlayerInput == null)
        {
            return;
        }

        var ui = InputService.PlayerInput.UI;
    }

    public override void OnOpen()
    {
        // Controls the open animation only when an animator is assigned.
        _animator?.Play("open");

        // Element 0 must be a LoadSaveItem and element 1 a StoryModeGameWorld. With the wrong
        // types the as-casts give null.
        if (apu is Object[] p)
        {
            this.autoSaveItem = p[0] as LoadSaveItem;
            this.characterSelectGameWorld = p[1] as StoryModeGameWorld;
        }
        else
        {
            this.autoSaveItem = null;
            this.characterSelectGameWorld = null;
        }
        InitLoadSaveMenu();

        // OnSelectButton must be hooked before SelectFirst so that the first selection already
        // sets interactability and the tip.
        _buttonGroup.OnSelectButtonDelegate = OnSelectButton;
        _buttonGroup.SelectFirst();
        
    }

    /// <summary>
    /// When another page covers this one, the page is hidden. On return it is shown again and the
    /// previous selection is re-applied.
    /// </summary>
    public override void OnCorvered()
    {
        gameObject.SetActive(false);
    }

    public override void OnUnCorvered()
    {
        gameObject.SetActive(true);
        _buttonGroup.ReselectCurrent();
    }

    public void OnOpenAnimationFinish()
    {
        IsOpened = true;
    }

    /// <summary>
    /// The auto-save button is added first, so SelectFirst picks it.
    /// </summary>
    private void InitLoadSaveMenu()
    {
        _buttonGroup.Clear();
        _StoryModeOnlyNodes.SetActive(true);

        var saveBtn = _characterSelectedSaveItems.gameObject.GetComponent<HorverButton>();

        //直接用存档初始化
        var item = GetCharacterSelectedWorldSaveItem(characterSelectGameWorld);

        _buttonGroup.AddButton(_autoSaveBtn);
        _buttonGroup.AddButton(saveBtn);

        // The second argument marks the auto-save item as true and the chapter item as false.
        _characterSelectedSaveItems.SetSelectChapterSaveItem(item, false);
        _saveItemAuto.SetSelectChapterSaveItem(autoSaveItem.GetSaveItem(), true);

        // Clearing these removes any per-button select and unselect hooks from earlier use.
        saveBtn.OnSelectedAction = null;
        saveBtn.OnUnSelectedAction = null;
       
    }
    
    /// <summary>
    /// Builds a display summary from the world. For a timeTick of two days plus 5400 seconds, day
    /// is 3, hour is 1 and minute is 30. itemCount adds up the common inventory and the
    /// HomeStorageBox slots in the two named levels. Difficulty is 5 for a Loader-sourced world
    /// setting and presetIndex otherwise.
    /// </summary>
    private SaveItem GetCharacterSelectedWorldSaveItem(StoryModeGameWorld world)
    {
        var day = world.timeTick / TimeService.SecondsPerDay + 1;
        var hour = (int)((world.timeTick % TimeService.SecondsPerDay) / 3600f);
        var min = (int)((world.timeTick % TimeService.SecondsPerDay % 3600) / 60f);
        var itemCount = 0;
        itemCount += world.commonInventory.GetAllItem().Sum(x => x.count);
        if (world.levels.TryGetValue("AnLing_House_L1", out var level))
        {
            var actors = level.Actors;
            foreach (var actor in actors.Values)
            {
                if (actor is HomeStorageBox box)
                {
                    // A failure while adding one box's slots is logged, and counting continues
                    // with the remaining actors.
                    try
                    {
                        itemCount += box.slots.Where(x => x != null)
                            .Sum(slot => slot.GetCount());
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        if (world.levels.TryGetValue("Beach_Motel_Room_03", out var level2))
        {
            foreach (var actor in level2.Actors.Values)
            {
                if (actor is HomeStorageBox box)
                {
                    itemCount += box.slots.Where(x => x != null)
                        .Sum(slot => slot.GetCount());
                }
            }
        }


        // The scene count comes from the Standard mode locations for the world's current map
        // index.
        var sceneCount = GameLocationService.GetLocationCountByModeTypeAndTemplateIndex(GameModeType.Standard,
            world.MapData.currMapIndex);
        var saveTime = DateTime.FromBinary(world.SaveTimeLong);

        var settingData = world.WorldSetting;
        var isLoder = settingData.settingType == WorldSettingSourceType.Loader;
        var difficultLevel = isLoder ? 5 : settingData.presetIndex;

        return new SaveItem()
        {
            isBroken = false,
            id = 0,
            day = (int)day,
            hour = hour,
            minute = min,
            itemCount = itemCount,
            sceneCount = sceneCount,
            difficultyLevel = difficultLevel,
            saveTime = saveTime,
            isAutoSave = false,
            isEndlessModeSave = false,
            remainRetryCount = 0,
        };
    }

    /// <summary>
    /// Runs on every selection change. An empty save disables both its button and the confirm
    /// control, so OnSubmitButton will not click it.
    /// </summary>
    private void OnSelectButton()
    {
        var button = _buttonGroup.CurrentSelectedButton;
        var saveItem = button.GetComponent<LoadSaveItem>();
        if (saveItem)
        {
            //检查按钮可用性
            var item = saveItem.GetSaveItem();
            var canLoad = !item.isEmpty();
            button.Button.interactable = canLoad;
            _btnConfirm.interactable = canLoad;

            //Chapter选择的时候给提示文本
            if (saveItem.isChapterSelect)
            {
                _saveTip.SetActive(true);
            }
            else
            {
                _saveTip.SetActive(false);
            }

        }
    }

    public void OnLoadSaveBtnAuto()
    {
        OnStoryLoadSaveBtn();       
    }

    public void OnLoadSaveBtnChapterSelect()
    {
        OnChapterSelectBtn();
    }

    //点击加载游戏存档按钮
    public void OnStoryLoadSaveBtn()
    {
        // From the main menu the save loads directly. Anywhere else the player must first accept a
        // confirm box warning about loading.
        if (UIManager.Instance.CurrentMasterPage.PageId.Equals("MainMenu"))
        {
            LoadSave(true);
        }
        else
        {
            var text = Language.GetTheTranslation("UI/Pause/LoadSaveWarning");

            UIManager.Instance.ShowConfirmBox(text, () => { LoadSave(false); });
        }
    }

    //点击加载游戏存档按钮
    public void OnChapterSelectBtn()
    {
        LoadSaveChapterSelect();
    }

    //游戏外加载存档，继续
    public void LoadSave(bool fromMainMenu)
    {
        var button = _buttonGroup.CurrentSelectedButton;
        var item = button.GetComponent<LoadSaveItem>();
        if (item)
        {
            var saveItem = item.GetSaveItem();
            //空的存档，不管
            if (saveItem.isEmpty())
            {
                return;
            }

            //加载自动存档
            string saveFile;
            // The save file name is "auto" for an auto save and "Slot" plus the id otherwise, so
            // id 2 gives "Slot2".
            if (saveItem.isAutoSave)
            {
                saveFile = "auto";
            }
            else
            {
                saveFile = $"Slot{item.GetSaveItem().id}";
            }
            // The page is closed before the hand-off, so the master page it is cast to is the one
            // underneath.
            Close();
            if (fromMainMenu)
            {
                (UIManager.Instance.CurrentMasterPage as MainMenuPage).ContinueGameStoryMode(saveFile);
            }
            else
            {
                // In game the current master page is the pause page.
                (UIManager.Instance.CurrentMasterPage as PausePage).OnBack();
                GameBoot.GameContinueBoot(GameModeType.StoryMode, saveFile);
            }
        }
    }

    public void LoadSaveChapterSelect()
    {
        var button = _buttonGroup.CurrentSelectedButton;
        var item = button.GetComponent<LoadSaveItem>();
        if (item)
        {
            var saveItem = item.GetSaveItem();
            //空的存档，不管
            if (saveItem.isEmpty())
            {
                return;
            }

            //加载自动存档
            string saveFile;
            if (saveItem.isAutoSave)
            {
                saveFile = "auto";
            }
            else
            {
                saveFile = $"Slot{item.GetSaveItem().id}";
            }
            Close();
            // Here the route depends on the current master page's id instead of a parameter, and
            // no confirm box is shown.
            if (UIManager.Instance.CurrentMasterPage.PageId.Equals("MainMenu"))
            {
                (UIManager.Instance.CurrentMasterPage as MainMenuPage).ContinueChapterSelectGameWorld(saveFile,
                    characterSelectGameWorld);
            }
            else
            {
                // In game the current master page is the pause page.
                (UIManager.Instance.CurrentMasterPage as PausePage).OnBack();
                GameBoot.ChapterSelectGameContinueBoot(saveFile, characterSelectGameWorld);
            }
        }
    }

    /// <summary>
    /// dirx is ignored, so only up and down move between the two buttons.
    /// </summary>
    public override void OnNavigateButton(int dirx, int diry)
    {
        if (diry != 0)
        {
            _buttonGroup.OnNavigateButton(0, diry);
        }
    }

    public override void OnNavigatePressingPerformed(int dirx, int diry)
    {
        _buttonGroup.OnNavigatePressingPerformed(dirx, diry);
    }

    public override void OnNavigatePressingCancelled()
    {
        _buttonGroup.OnNavigatePressingCancelled();
    }

    public override void OnCancelButton()
    {
        Close();
    }

    /// <summary>
    /// Runs the selected button's click only when it is interactable, which OnSelectButton sets
    /// from whether the save is empty.
    /// </summary>
    public override void OnSubmitButton()
    {
        var item = _buttonGroup.CurrentSelectedButton;
        if (item.Button.interactable)
        {
            item.OnClick();
        }
    }
}
