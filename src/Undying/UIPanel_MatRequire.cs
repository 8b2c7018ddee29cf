/*
 * Displays the material requirements of a build spot: ingredient icons with name and count text,
 * an optional result icon, a power cost readout and a success or failure mark. Callers fill it
 * through SetDatas, SetPowerCost and SetResult, and SetMasks greys the panel out.
 */
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UIPanel_MatRequire : MonoBehaviour
    {
        [SerializeField] Image image_highlight;

        [SerializeField] MaterialCell icon_resultItem;
        [SerializeField] MaterialCell[] icon_RresultItems;
        [SerializeField] Text[] text_resultItems;
        [SerializeField] Image image_cover;
        [SerializeField] Text text_hint;
        [SerializeField] Text text_title;

        [SerializeField] GameObject root_pwrCost;
        [SerializeField] public Text text_pwrCostTitle;
        [SerializeField] public Text text_pwrCost;
        [SerializeField] public string pwrCost;
        [SerializeField] public Image image_pwrCost;
        [SerializeField] public Sprite CityPower;
        [SerializeField] public Sprite HomePower;
        [SerializeField] public Sprite NoPower;
        [SerializeField] private Image img_result;
        [SerializeField] private Sprite sp_success;
        [SerializeField] private Sprite sp_fail;
        public bool MatEnough;
        public bool PwrEnough;

        /// <summary>
        /// <para> 为建筑位置传入用于建造的消耗材料&产出等信息 </para>
        /// <para> Last Modified : 2025/11/6 </para>
        /// </summary>
        /// <param name="datas">建造消耗（材料）信息</param>
        /// <param name="mainItem">修复后的样式</param>
        /// <param name="Disassemble">拆除预览样式</param>
        public void SetDatas(UIPanel_MatRequireData[] datas, MaterialCellData mainItem, bool Disassemble = false)
        {
            // Fills one cell per data entry, up to the number of icon cells. Extra cells are
            // cleared and greyed, and extra data is dropped. For example, 4 cells and 2 entries
            // fill cells 0 and 1 and grey out cells 2 and 3.
            for (int i = 0; i < icon_RresultItems.Length; i++)
            {
                if (i < datas.Length)
                {
                    UIPanel_MatRequireData data = datas[i];
                    icon_RresultItems[i].UpdateContent(data._data, Disassemble);
                    icon_RresultItems[i].SetGray(false);
                    text_resultItems[i].text =
                        $"{Language.GetTheTranslation("Item/" + data._itemId)} x {data._count.ToString()}";;
                }
                else
                {
                    icon_RresultItems[i].UpdateContent(null);
                    icon_RresultItems[i].SetGray(true);
                    text_resultItems[i].text = null;
                }
            }

            if (mainItem == null)
            {
                icon_resultItem.gameObject.SetActive(false);
                return;
            }

            icon_resultItem.gameObject.SetActive(true);
            icon_resultItem.UpdateContent(mainItem);
        }

        public void SetMasks(bool mask)
        {
            image_cover.gameObject.SetActive(mask);
            text_title.color = mask ? Color.grey : Color.white;
            // A masked panel hides its power cost and its result mark.
            root_pwrCost.SetActive(!mask);
            img_result.enabled = !mask;
        }

        public void SetHightlight(bool highlight)
        {
            image_highlight.enabled = highlight;
        }

        public void SetHint(bool enable)
        {
            text_hint.enabled = enable;
        }

        /// <summary>
        /// Checks in priority order: unlimited power first, then power off, then remaining power
        /// against cost. Only the icon and the pwrCost rich-text string are set here, and the icon
        /// shows only for a positive cost.
        /// </summary>
        public void SetPowerCost(float costPwr, bool infinityPwr, bool powerOff, float remainPower)
        {
            image_pwrCost.enabled = costPwr > 0;
            if (infinityPwr)
            {
                string colorHome = "#94C793";
                pwrCost = $"<color={colorHome}>{Language.GetTheTranslation("Electric/Unlimited")}</color>";
                image_pwrCost.sprite = CityPower;
            }
            else if (powerOff)
            {
                string colorHome = "#D54343";
                pwrCost = $"<color={colorHome}>{Language.GetTheTranslation("Electric/ManualNoPower")}</color>";
                image_pwrCost.sprite = NoPower;
            }
            else
            {
                // Truncates to one decimal toward zero; for example, 3.78 becomes 37 tenths and
                // shows as 3.7.
                float remainShown = (int)(remainPower * 10) / 10.0f;
                // Power is enough when the remaining amount is at least the cost; for example, 5
                // of 5 shows green.
                image_pwrCost.sprite = remainPower >= costPwr ? HomePower : NoPower;
                string colorHome = remainPower >= costPwr ? "#94C793" : "#D54343";
                pwrCost = $"<color={colorHome}>{remainShown}</color>/{costPwr}";
            }
        }

        /// <summary>
        /// True when the last SetPowerCost call had a positive cost.
        /// </summary>
        public bool PwrOn => image_pwrCost.enabled;

        public void SetResult(bool matEnough, bool pwrEnough)
        {
            MatEnough = matEnough;
            PwrEnough = pwrEnough;
            // The mark shows success only when both materials and power suffice.
            bool success = matEnough && pwrEnough;
            img_result.sprite = success ? sp_success : sp_fail;
            img_result.color = success ? UIService.color_green : UIService.color_red;
        }
    }

    public class UIPanel_MatRequireData
    {
        public MaterialCellData _data;
        public string _itemId;
        public int _count;
    }
}
