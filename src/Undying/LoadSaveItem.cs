/*
 * Fills one save-slot row from a SaveItem and keeps that SaveItem and its slot index for the menu
 * to read back. SetSaveItem is the regular path: it resets the endless placeholder and retry
 * count, shows or hides the detail texts depending on whether the item is empty, then formats play
 * time, item count, difficulty, scene count and save time. The difficulty label is moved to one of
 * two fixed positions depending on whether the save is an endless-mode save.
 * SetSelectChapterSaveItem fills the same fields for the chapter-select list. There the row is
 * labelled as an auto save or a chapter save, and no difficulty is shown.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
public class LoadSaveItem : MonoBehaviour {
    /// <summary>
    /// Slot number passed to the endless-mode start and continue calls; only a non-negative index
    /// from SetSaveItem changes it.
    /// </summary>
    public int SlotIndex;

    [SerializeField] private Text _txtIdx;
    [SerializeField] private Text _txtDay;
    [SerializeField] private Text _txtItems;
    [SerializeField] private Text _txtDifficulty;
    [SerializeField] private Text _txtMaps;
    [SerializeField] private Text _txtSaveDate;

    [SerializeField] private Text _txtRemainRetryCount;
    [SerializeField] private Text _txtChapter;
    [SerializeField] private GameObject _endlessEmptyPlaceHolder;
    [SerializeField] private LocationDatabase locationDatabase;
    private SaveItem saveItem;
    [HideInInspector]
    public bool isChapterSelect;

    public void ShowEndlessEmptyPlaceHolder(bool show) {
        if (_endlessEmptyPlaceHolder != null) {
            _endlessEmptyPlaceHolder.SetActive(show);
        }
    }

    public void SetSaveItem(int idx, SaveItem saveItem, bool skipIdx = false) {
        // Always reset 
        if (_endlessEmptyPlaceHolder != null) {
            _endlessEmptyPlaceHolder.SetActive(false);
        }

        if (_txtRemainRetryCount != null) {
            _txtRemainRetryCount.gameObject.SetActive(false);
        }

        // Passing -1 keeps the previous SlotIndex, which lets the menu fill rows from cached saves
        // without changing their slot.
        if (idx >= 0)
            SlotIndex = idx;

        this.saveItem = saveItem;

        bool active = !saveItem.isEmpty();
        _txtDay.gameObject.SetActive(active);
        _txtItems.gameObject.SetActive(active);
        _txtDifficulty.gameObject.SetActive(active);
        // The scene-count text is always hidden, though its string is still filled below.
        _txtMaps.gameObject.SetActive(false);
        _txtSaveDate.gameObject.SetActive(active);

        if (!skipIdx) {
            // The index label shows only for a real slot that is not the auto save; its text is
            // 1-based, so slot 0 reads "1".
            _txtIdx.gameObject.SetActive(idx >= 0 && !saveItem.isAutoSave);
            _txtIdx.text = string.Format("{0}", 1 + idx);
        }

        // Empty items stop here, with the detail texts hidden and their earlier strings left in
        // place.
        if (saveItem.isEmpty())
            return;

        // Hour and minute are zero-padded to two digits: day 3 at 7:05 passes "3", "07" and "05"
        // to the translated format.
        _txtDay.text = string.Format(Language.GetTheTranslation("UI/Save/GameTime"), 
            saveItem.day.ToString(),
            saveItem.hour.ToString().PadLeft(2, '0'), 
            saveItem.minute.ToString().PadLeft(2, '0')
            );
        _txtItems.text = string.Format(Language.GetTheTranslation("UI/Save/ItemCount"), saveItem.itemCount.ToString());

        if (saveItem.isEndlessModeSave) {
            // rescale difficulty and endless retry count box to the right place
            var rect = _txtDifficulty.GetComponent<RectTransform>();
            // Endless saves move the label here and show the remaining retry count; other saves
            // use the position set in the else branch.
            rect.anchoredPosition = new Vector2(-204, -20);

            if (_txtRemainRetryCount != null) {
                _txtRemainRetryCount.gameObject.SetActive(true);
                var retryCountTxtCache = Language.GetTheTranslation("UI/EndlessMode/BacktrackingRemain");
                _txtRemainRetryCount.text = string.Format(retryCountTxtCache, saveItem.remainRetryCount);
            }
        }
        else {
            var rect = _txtDifficulty.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(-16, 30);
        }

        // The stored level is cast straight to DifficultyType, so it has to hold one of that
        // enum's values.
        var dType = (DifficultyType)saveItem.difficultyLevel;
        _txtDifficulty.text = Language.GetTheTranslation(DifficulityChooseEndlessPage.GetDifficultyPresetName(dType));

        _txtMaps.text = string.Format(Language.GetTheTranslation("UI/Save/SceneCount"), saveItem.sceneCount.ToString(), locationDatabase.Locations.Count.ToString());
        // Uses the general date/time pattern of the current culture.
        _txtSaveDate.text = saveItem.saveTime.ToString("G", CultureInfo.CurrentCulture);
    }

    public void SetSelectChapterSaveItem(SaveItem saveItem, bool isAuto) {
        // Always reset 
        if (_endlessEmptyPlaceHolder != null) {
            _endlessEmptyPlaceHolder.SetActive(false);
        }

        if (_txtRemainRetryCount != null) {
            _txtRemainRetryCount.gameObject.SetActive(false);
        }

        this.saveItem = saveItem;

        bool active = !saveItem.isEmpty();
        _txtDay.gameObject.SetActive(active);
        _txtItems.gameObject.SetActive(active);
        _txtMaps.gameObject.SetActive(false);
        _txtSaveDate.gameObject.SetActive(active);
        // The chapter label is shown even for an empty item, but its text is only set for
        // non-empty ones.
        _txtChapter.gameObject.SetActive(true);


        if (saveItem.isEmpty())
            return;

        _txtDay.text = string.Format(Language.GetTheTranslation("UI/Save/GameTime"),
            saveItem.day.ToString(),
            saveItem.hour.ToString().PadLeft(2, '0'),
            saveItem.minute.ToString().PadLeft(2, '0')
            );
        _txtItems.text = string.Format(Language.GetTheTranslation("UI/Save/ItemCount"), saveItem.itemCount.ToString());
        if(isAuto) {
            _txtChapter.text = LanguageService.GetTranslation("UI/Op/LoadSave/AutoSave");
        }
        else {
            _txtChapter.text = LanguageService.GetTranslation("UI/Save/DecisionChapter");
            isChapterSelect = true;
        }
        _txtSaveDate.text = saveItem.saveTime.ToString("G", CultureInfo.CurrentCulture);

    }

    public SaveItem GetSaveItem() {
        return saveItem;
    }
}
}
