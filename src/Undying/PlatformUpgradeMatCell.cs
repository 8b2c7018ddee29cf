/*
 * Displays one consumed material in an upgrade list: its name, icon and held or needed count. When
 * the item is itself craftable, it also shows its own recipe materials with amounts and a source
 * description. SetupData fills the cell and activates it, calling EnsureInit first so the
 * sub-material slots are collected from subMatRoot's children on first use. OnSelect and
 * OnDiselect expand and collapse the detail parts and arrows, and SimpleShowMode shows the details
 * without arrows.
 */
using Undying;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class PlatformUpgradeMatCell : MonoBehaviour
    {
        public UnityEngine.UI.Selectable selectble;

        [SerializeField]
        private GameObject bigBg;

        [SerializeField]
        private Text titleText;

        [SerializeField]
        private Text desText;

        [SerializeField]
        private Text countText;

        /// <summary>
        /// When false, the count shows only the needed amount, with no held amount or color change.
        /// </summary>
        [SerializeField]
        private bool showCurrentCount = true;

        [SerializeField]
        private Image iconImg;

        [SerializeField]
        private GameObject itemBgHighlight;

        [SerializeField]
        private GameObject subMatRoot;

        [SerializeField]
        private GameObject leftArrow;

        [SerializeField]
        private GameObject rightArrow;

        [SerializeField]
        private Color countTextColor;

        private Image[] subMatImgs;

        private Text[] subMatCountTexts;

        /// <summary>
        /// Each child of subMatRoot is one slot: the child's Image is the icon and its first
        /// child's Text is the amount. The arrays are built once, so children added later are not
        /// picked up.
        /// </summary>
        private void EnsureInit()
        {
            if (subMatImgs == null || subMatCountTexts == null)
            {
                int childCount = subMatRoot.transform.childCount;
                subMatImgs = new Image[childCount];
                subMatCountTexts = new Text[childCount];
                for (int i = 0; i < childCount; i++)
                {
                    subMatImgs[i] = subMatRoot.transform.GetChild(i).GetComponent<Image>();
                    subMatCountTexts[i] = subMatRoot.transform.GetChild(i).GetChild(0).GetComponent<Text>();
                }
            }
        }

        public void SetupData(ConsumeItemData data)
        {
            EnsureInit();
            titleText.text = ItemService.GetItemName(data.itemId);
            iconImg.sprite = ItemService.GetItemIcon(data.itemId);
            if (showCurrentCount)
            {
                // Held at or above needed uses countTextColor, and anything below shows red.
                // Example: "3/5" is red and "5/5" is normal.
                if (data.totalCount >= data.consumeCount)
                {
                    countText.color = countTextColor;
                    countText.text = $"{data.totalCount}/{data.consumeCount}";
                }
                else
                {
                    countText.color = Color.red;
                    countText.text = $"{data.totalCount}/{data.consumeCount}";
                }
            }
            else
            {
                countText.text = data.consumeCount.ToString();
            }
            // Crafting data is looked up in the main database first, then in the additional one.
            ICraftData craftData = SingletonData.CraftDatabase.GetCraftDataByItemId(data.itemId);
            if (craftData == null)
            {
                craftData = SingletonData.AdditionalCraftDatabase.GetAdditionalCraftData(data.itemId);
            }
            if (craftData != null)
            {
                // slotIndex packs the non-empty materials into the leading slots, so Mat1 and Mat3
                // fill slots 0 and 1. The slot count must cover the number of non-empty materials.
                int slotIndex = 0;
                if (!string.IsNullOrEmpty(craftData.Mat1))
                {
                    subMatImgs[slotIndex].sprite = ItemService.GetItemIcon(craftData.Mat1);
                    subMatCountTexts[slotIndex].text = craftData.Mat1Num.ToString();
                    subMatImgs[slotIndex].gameObject.SetActive(true);
                    slotIndex++;
                }
                if (!string.IsNullOrEmpty(craftData.Mat2))
                {
                    subMatImgs[slotIndex].sprite = ItemService.GetItemIcon(craftData.Mat2);
                    subMatCountTexts[slotIndex].text = craftData.Mat2Num.ToString();
                    subMatImgs[slotIndex].gameObject.SetActive(true);
                    slotIndex++;
                }
                if (!string.IsNullOrEmpty(craftData.Mat3))
                {
                    subMatImgs[slotIndex].sprite = ItemService.GetItemIcon(craftData.Mat3);
                    subMatCountTexts[slotIndex].text = craftData.Mat3Num.ToString();
                    subMatImgs[slotIndex].gameObject.SetActive(true);
                    slotIndex++;
                }
                if (!string.IsNullOrEmpty(craftData.Mat4))
                {
                    subMatImgs[slotIndex].sprite = ItemService.GetItemIcon(craftData.Mat4);
                    subMatCountTexts[slotIndex].text = craftData.Mat4Num.ToString();
                    subMatImgs[slotIndex].gameObject.SetActive(true);
                    slotIndex++;
                }
                // Slots past the last filled one are hidden, so entries from an earlier item do
                // not linger.
                for (; slotIndex < subMatImgs.Length; slotIndex++)
                {
                    subMatImgs[slotIndex].gameObject.SetActive(false);
                }
                // The last platform entry decides the description: containing "tool" uses the tool
                // text, otherwise "med" uses the medicine text, either with the translated
                // platform name. If neither matches, desText keeps its previous content. Platforms
                // must be non-empty.
                string platform = craftData.Platforms[craftData.Platforms.Length - 1];
                if (platform.Contains("tool"))
                {
                    desText.text = string.Format(LanguageService.GetTranslation("Source_Craft_Tool"), LanguageService.GetTranslation(platform));
                }
                else if (platform.Contains("med"))
                {
                    desText.text = string.Format(LanguageService.GetTranslation("Source_Craft_Medicine"), LanguageService.GetTranslation(platform));
                }
            }
            else
            {
                // Without crafting data, every slot is hidden and the description is cleared.
                foreach (Image image in subMatImgs)
                {
                    image.gameObject.SetActive(false);
                }
                desText.text = string.Empty;
            }
            base.gameObject.SetActive(true);
        }

        /// <summary>
        /// Selection shows the background, details, highlight and both arrows, and OnDiselect hides
        /// the same set.
        /// </summary>
        public void OnSelect()
        {
            bigBg.SetActive(true);
            subMatRoot.SetActive(true);
            desText.gameObject.SetActive(true);
            itemBgHighlight.SetActive(true);
            leftArrow.SetActive(true);
            rightArrow.SetActive(true);
        }

        public void OnDiselect()
        {
            bigBg.SetActive(false);
            subMatRoot.SetActive(false);
            desText.gameObject.SetActive(false);
            itemBgHighlight.SetActive(false);
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);
        }

        /// <summary>
        /// Arrows are optional in this mode and are hidden only when assigned.
        /// </summary>
        public void SimpleShowMode()
        {
            bigBg.SetActive(true);
            subMatRoot.SetActive(true);
            desText.gameObject.SetActive(true);
            itemBgHighlight.SetActive(true);
            if (leftArrow != null)
            {
                leftArrow.SetActive(false);
            }
            if (rightArrow != null)
            {
                rightArrow.SetActive(false);
            }
        }
    }
}
