/*
 * Shows one save slot. An empty slot shows a placeholder. Otherwise it shows game time, item
 * count, scenes visited against the number of locations in the database, and the real save
 * timestamp. The SaveItem is kept so GetSaveItem can hand it back to whoever handles the slot.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
        public class UISaveItem : MonoBehaviour
        {
                [SerializeField]
                private GameObject emptyTextRoot;

                [SerializeField]
                private GameObject nonEmptyTextRoot;

                [SerializeField]
                private Text gameTimeText;

                [SerializeField]
                private Text itemCountText;

                [SerializeField]
                private Text sceneCountText;

                [SerializeField]
                private Text saveTimeText;

                [SerializeField]
                private LocationDatabase locationDatabase;

                private global::SaveItem saveItem;

                public void SetSaveItem(global::SaveItem saveItem)
                {
                        // Stored before the empty check, so GetSaveItem returns empty slots too.
                        // The argument must not be null.
                        this.saveItem = saveItem;
                        if (saveItem.isEmpty())
                        {
                                nonEmptyTextRoot.SetActive(false);
                                emptyTextRoot.SetActive(true);
                        }
                        else
                        {
                                nonEmptyTextRoot.SetActive(true);
                                emptyTextRoot.SetActive(false);
                                // Hour and minute are left-padded to two digits, so 7 becomes
                                // "07", but the day is not padded. The translated format string
                                // supplies placeholders {0} to {2}.
                                gameTimeText.text = string.Format(Language.GetTheTranslation("UI/Save/GameTime"),
                                        saveItem.day.ToString(), saveItem.hour.ToString().PadLeft(2, '0'),
                                        saveItem.minute.ToString().PadLeft(2, '0'));
                                itemCountText.text = string.Format(Language.GetTheTranslation("UI/Save/ItemCount"),
                                        saveItem.itemCount.ToString());
                                // The denominator is the number of locations in the database, not
                                // a value from the save.
                                sceneCountText.text = string.Format(Language.GetTheTranslation("UI/Save/SceneCount"),
                                        saveItem.sceneCount.ToString(),
                                        locationDatabase.Locations.Count.ToString());
                                // "G" gives the general date and time pattern in the player's
                                // current culture, so the layout follows their locale.
                                saveTimeText.text =
                                        saveItem.saveTime.ToString("G", CultureInfo.CurrentCulture);

                        }
                }

                public global::SaveItem GetSaveItem()
                {
                        return saveItem;
                }
        }
}
