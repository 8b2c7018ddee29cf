/*
 * Drives one selectable upgrade option row. It writes the title, subtitle, time and material
 * cells, and works out whether every listed material is owned in the needed amount. The row can be
 * filled from an UpgradeInfoPack or from explicit values, from an item enhancement option, or from
 * a track material list. Each fill marks the row available, while DisableOption(true, ...) masks
 * it and clears both flags. A panel reads those flags, and clicks on the row are passed to the
 * Dialog_UpgradePanel given by SetPanel.
 */
using System.Text;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UIOptionUpgradeItem : MonoBehaviour
    {
        [SerializeField]
        private Text text_optionTitle;
        [SerializeField]
        private Image img_optionTitle;
        [SerializeField]
        private Text text_optionSubTitle;
        [SerializeField]
        private Image img_highLight;
        [SerializeField]
        private Image img_mask;
        [SerializeField]
        private PlatformUpgradeMatCell[] _matCells;
        [SerializeField]
        private GameObject root_matCell;
        [SerializeField]
        private Text text_mat;
        [SerializeField]
        private Image img_mat;
        [SerializeField]
        private Sprite[] sp_mat;
        [SerializeField]
        private Text text_useTime;
        [SerializeField]
        private Text text_noUpgradeHint;
        [SerializeField] Color color_disable;

        /// <summary>
        /// Set by SetPanel; while it is null, EventTrigger_TrySelectThis does nothing.
        /// </summary>
        private Dialog_UpgradePanel _panel;
        /// <summary>
        /// Starts false, becomes true after any fill method, and becomes false again only through
        /// DisableOption(true, ...).
        /// </summary>
        private bool optionAvailable;
        public bool GetOptionAvailable { get { return optionAvailable; } }
        private bool matEnough;
        public bool GetMatEnough { get { return matEnough; } }
        private UpgradeInfoPack _infoPack;
        public UpgradeInfoPack GetInfoPack { get { return _infoPack; } }

        public void SetOption(UpgradeInfoPack infoPack)
        {
            // The pack is stored before delegating, so GetInfoPack returns it. The other fill
            // methods leave _infoPack unchanged, so it can still hold an earlier pack.
            _infoPack = infoPack;
            SetOption(infoPack._title, infoPack._subTitle, infoPack._list, infoPack._costTime, infoPack._costPwr);
        }

        public void SetOption(string title, string subtitle, ConsumeItemData[] consumes, float costTime, float costPwr)
        {
            var matchMat = true;
            // Undoes an earlier disabled state by showing the material root and hiding the hint
            // and mask, and it also sets the title.
            DisableOption(false, title);
            text_optionSubTitle.text = subtitle;
            text_useTime.text = costTime.ToString();
            // Cells past the end of consumes are hidden, and consumes past the last cell are
            // neither shown nor checked. With three cells and two consumes, cells 0 and 1 show and
            // cell 2 hides.
            for (int j = 0; j < _matCells.Length; j++)
            {
                if (j >= consumes.Length)
                {
                    _matCells[j].gameObject.SetActive(false);
                }
                else
                {
                    _matCells[j].gameObject.SetActive(true);
                    var consumeData = consumes[j];
                    _matCells[j].SetupData(consumeData);
                    // A material is short only when the required count exceeds the owned count.
                    // Needing 5 with 5 owned is enough; needing 6 with 5 owned is not.
                    if (matchMat && consumeData.consumeCount > consumeData.totalCount)
                    {
                        matchMat = false;
                    }
                    InventoryService.TryDiscoverNewItem(consumeData.itemId);
                }
            }
            this.matEnough = matchMat;
            text_mat.text = matEnough ? Language.GetTheTranslation("UI/Upgrade/MatchMaterial") : Language.GetTheTranslation("UI/Upgrade/NotEnoughMaterial");
            // Index 0 is the sprite for enough and 1 for not enough, so sp_mat needs at least two
            // entries.
            img_mat.sprite = sp_mat[matEnough ? 0 : 1];
            img_mat.color = text_mat.color = matEnough ? Color.green : Color.red;
            optionAvailable = true;
        }

        public void SetOption(ItemEnhanceOption option, UIItemSlot item, Dialog_DisassembleV2 rootUi)
        {
            var matchMat = true;
            // The stored enhance level plus one is used for the description and materials, and the
            // title adds one more. A stored level of 2 gives level 3 and the title "Lv.4".
            var level = ItemService.GetItemEnhanceLevel(item.SlotReference.GetItemReference().GetItemInfo(), option.Key) + 1;
            StringBuilder sb = new StringBuilder();
            sb.Append(Language.GetTheTranslation(option.nameTerm));
            sb.Append(string.Format("   Lv.{0}",level + 1));
            text_optionTitle.text = sb.ToString();
            text_optionSubTitle.text = option.GetDescription(level);
            var mats = option.GetEnhanceMaterialsRequired(level);
            var consumes = new System.Collections.Generic.List<ConsumeItemData>();
            for (var i = 0; i < mats.Length; i++)
            {
                // Each material becomes ConsumeItemData with its id, the inventory count returned
                // for that id with the extra string array, and the amount required at this level.
                consumes.Add(new ConsumeItemData(mats[i].itemId, InventoryService.GetInventoryItemCount(mats[i].itemId, new string[] { "AnLing_House_L1" }), mats[i].count));
            }
            for (int j = 0; j < _matCells.Length; j++)
            {
                if (j >= mats.Length)
                {
                    _matCells[j].gameObject.SetActive(false);
                }
                else
                {
                    _matCells[j].gameObject.SetActive(true);
                    var consumeData = consumes[j];
                    _matCells[j].SetupData(consumeData);
                    if (matchMat && consumeData.consumeCount > consumeData.totalCount)
                    {
                        matchMat = false;
                    }
                    InventoryService.TryDiscoverNewItem(consumeData.itemId);
                }
            }
            this.matEnough = matchMat;
            text_mat.text = matEnough ? Language.GetTheTranslation("UI/Upgrade/MatchMaterial") : Language.GetTheTranslation("UI/Upgrade/NotEnoughMaterial");
            img_mat.sprite = sp_mat[matEnough ? 0 : 1];
            img_mat.color = text_mat.color = matEnough ? Color.green : Color.red;
            // Writes the result to the disassemble dialog's platform as well, so that dialog sees
            // the same sufficiency state.
            rootUi.platform.matEnough = matEnough;
            optionAvailable = true;
        }


        public void SetPanel(Dialog_UpgradePanel panel)
        {
            _panel = panel;
        }

        public void DisableOption(bool disable, string title)
        {
            if (disable)
            {
                // Besides masking the row, this clears both flags, which makes the panel's Refresh
                // hide its action buttons for this row.
                root_matCell.gameObject.SetActive(false);
                text_noUpgradeHint.enabled = true;
                img_mask.enabled = true;
                text_optionSubTitle.text = null;
                optionAvailable = false;
                matEnough = false;
            }
            else
            {
                root_matCell.gameObject.SetActive(true);
                text_noUpgradeHint.enabled = false;
                img_mask.enabled = false;
            }
            text_optionTitle.text = title;
        }

        public void HighlightOption(bool highlight)
        {
            // Only toggles the highlight image; the panel decides which single row is highlighted.
            img_highLight.enabled = highlight;
        }

        public void EventTrigger_TrySelectThis()
        {
            if (_panel)
            {
                // Passes the click to the panel, which finds this row's index and selects it.
                _panel.SelectOption(this);
            }
        }

        /// <summary>
        /// Works like the explicit-value SetOption but takes a List, clears the time text, uses
        /// different translation keys and does not call TryDiscoverNewItem.
        /// </summary>
        public void SetTrackOption(string title, string subtitle, System.Collections.Generic.List<ConsumeItemData> consumes)
        {
            var matchMat = true;
            DisableOption(false, title);
            text_optionTitle.text = title;
            text_optionSubTitle.text = subtitle;
            text_useTime.text = null;
            for (int j = 0; j < _matCells.Length; j++)
            {
                if (j >= consumes.Count)
                {
                    _matCells[j].gameObject.SetActive(false);
                }
                else
                {
                    _matCells[j].gameObject.SetActive(true);
                    var consumeData = consumes[j];
                    _matCells[j].SetupData(consumeData);
                    if (matchMat && consumeData.consumeCount > consumeData.totalCount)
                    {
                        matchMat = false;
                    }
                }
            }
            this.matEnough = matchMat;
            text_mat.text = matEnough ? Language.GetTheTranslation("Enough") : Language.GetTheTranslation("NotEnough");
            img_mat.sprite = sp_mat[matEnough ? 0 : 1];
            img_mat.color = text_mat.color = matEnough ? Color.green : Color.red;
            optionAvailable = true;
        }
    }
}
