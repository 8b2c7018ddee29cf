/*
 * Shows what crafting an item requires: one cell per material with a have/need count coloured by
 * sufficiency, an overall enough or not-enough badge, a craft time text and a power section.
 * Rich-text colour tags use the hex string constants, while images and badge labels use the Color
 * fields. SetPowerCost handles ordinary power needs, SetPowerCostSpecial a one-off special craft
 * that is either unlimited or unpowered, and ShowPower or ShowPowerCost toggle the power section.
 */
using SF;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    //附加到UI_ItemInfoPanel上的制作放任所需信息栏
    //显示所需材料，制作时间，电力消耗 
    public class UI_CraftRequirePanel : MonoBehaviour
    {
        /// <summary>
        /// Vector4 values convert implicitly to Color, with each component in the 0 to 1 range.
        /// </summary>
        Color color_green = new Vector4(0.58f, 0.78f, 0.576f, 1f);
        Color color_red = new Vector4(0.835f, 0.26f, 0.26f, 1f);
        const string colorString_white = "#FFFFFF";
        const string colorString_green = "#94C793";
        const string colorString_red = "#D54343";
        [SerializeField] private Image img_type;
        [SerializeField] MaterialCell[] _matCells;
        [SerializeField] private Image img_matEnough;
        [SerializeField] private Text text_matEnough;
        [SerializeField] private Text text_timeCost;
        //电力消耗
        [SerializeField] private GameObject root_pwrCost;
        [SerializeField] private Text text_pwrCost;
        [SerializeField] private Image img_pwrEnough;
        [SerializeField] private Text text_pwrEnough;
        [SerializeField] private Image img_pwrEnoughBG;

        [SerializeField] Sprite sp_success;
        [SerializeField] Sprite sp_fail;

        /// <summary>
        /// Cells past mats.Length are hidden, and materials past the cell count are neither shown
        /// nor checked. Example: needCount 2 with count 3 gives 6; haveCount 4 then renders a red
        /// "4/6", and since any one short material clears isEnoughCount, the badge shows failure.
        /// </summary>
        public void SetMatRequire(MaterialInfo[] mats, int count = 1)
        {
            bool isEnoughCount = true;
            for (int i = 0; i < _matCells.Length; i++)
            {
                _matCells[i].gameObject.SetActive(i < mats.Length);
                if (i >= mats.Length)
                    continue;

                var _mat = mats[i];
                int needCount = _mat.needCount * count;
                int haveCount = _mat.haveCount;
                var isEnough = haveCount >= needCount;
                string countColor = isEnough ? colorString_green : colorString_red;
                string countString = string.Format("<color={0}>{1}</color>/{2}", countColor, haveCount, needCount);
                Sprite sp = ItemService.GetItemIcon(_mat.itemId);
                _matCells[i].UpdateContent(new MaterialCellData()
                {
                    name = ItemService.GetItemName(_mat.itemId),
                    count = countString,
                    icon = sp
                }, false, true);
                if (!isEnough)
                    isEnoughCount = false;
            }

            img_matEnough.color = text_matEnough.color =
                isEnoughCount ? color_green : color_red;
            text_matEnough.text = isEnoughCount ? Language.GetTheTranslation("UI/Craft/MatchMaterial")
                                                : Language.GetTheTranslation("UI/Craft/NotEnoughMaterial");
            img_matEnough.sprite = isEnoughCount ? sp_success : sp_fail;
        }
        public void SetTimeCost(string timeCost)
        {
            text_timeCost.text = timeCost;
        }
        /// <summary>
        /// 设置电力消耗
        /// </summary>
        /// <param name="need"></param>
        /// <param name="have"></param>
        public void SetPowerCost(float need, float have, bool pwrOn, bool forceNeedPower)
        {
            // Sufficiency uses the raw have value, before it is cut for display.
            bool pwrEnough = have >= need;
            float pwr_maxAlpha = pwrOn ? 1 : 0.3f;

            string pwrColor = pwrEnough ? colorString_green : colorString_red;
            // Truncates to one decimal for display: 3.47 becomes 34.7, then int 34, then 3.4.
            float have_actual = (int)(have * 10) / 10.0f;
            text_pwrCost.text = string.Format("<color={0}>{1}</color>/{2}", pwrColor, have_actual, need);

            img_pwrEnough.sprite = pwrEnough ? sp_success : sp_fail;
            // Enough power is green; otherwise red only when power is mandatory, else white. Alpha
            // drops to 0.3 when pwrOn is false.
            Color pcolor = pwrEnough ? color_green : forceNeedPower ? color_red : Color.white;
            pcolor.a = pwr_maxAlpha;
            img_pwrEnough.color = text_pwrEnough.color = pcolor;
            text_pwrEnough.text = pwrEnough ? Language.GetTheTranslation("UI_Craft_EnergyEnough") : Language.GetTheTranslation("Electric/CraftNoPower");
            text_pwrEnough.text += forceNeedPower ? "\n" + Language.GetTheTranslation("UI_Craft_EnergyForced") : "";
        }

        /// <summary>
        /// 设置一次性特殊制作的电力显示信息
        /// </summary>
        /// <param name="isInfinity"></param>
        public void SetPowerCostSpecial(bool isInfinity, bool forceNeedPower = true)
        {
            // Unlike SetPowerCost, no count and no alpha change: the cost text is one translated
            // phrase, green for unlimited and red otherwise.
            string colorString = isInfinity ? colorString_green : colorString_red;
            text_pwrCost.text = isInfinity ? "<color=" + colorString + ">" + Language.GetTheTranslation("Electric/Unlimited") + "</color>" : "<color=" + colorString + ">" + Language.GetTheTranslation("Electric/ManualNoPower") + "</color>";
            img_pwrEnough.sprite = isInfinity ? sp_success : sp_fail;
            img_pwrEnough.color = text_pwrEnough.color =
                isInfinity ? color_green : color_red;
            text_pwrEnough.text = isInfinity ? Language.GetTheTranslation("UI_Craft_EnergyEnough") : Language.GetTheTranslation("Electric/CraftNoPower");
            text_pwrEnough.text += forceNeedPower ? "\n" + Language.GetTheTranslation("UI_Craft_EnergyForced") : "";
        }

        /// <summary>
        /// This and ShowPowerCost toggle the same root object.
        /// </summary>
        public void ShowPower(bool show)
        {
            root_pwrCost.SetActive(show);
        }
        public void ShowPowerCost(bool show)
        {
            root_pwrCost.SetActive(show);
        }
    }
}
