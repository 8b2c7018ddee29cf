/*
 * Drives one enhancement requirement panel. SetDatas fills item icons from the enhancement options
 * of a slot's item, showing each option's current and next level and an atlas sprite. The other
 * setters toggle a cover mask, highlight, hint and power cost icon, and SetMasks and SetHint clear
 * the icons when they turn on. SetResult only records whether materials and power suffice, for
 * other code to read.
 */
using SF;
using Undying;
using UnityEngine;
using UnityEngine.UI;

public class UIPanel_EnhanceMatRequire : MonoBehaviour
{
    [SerializeField] private Image image_highlight;
    [SerializeField] private Image image_cover;
    [SerializeField] private GameObject root_pwrCost;
    [SerializeField] public Image image_pwrCost;
    [SerializeField] public Sprite CityPower;
    [SerializeField] public Sprite HomePower;
    [SerializeField] public Sprite NoPower;
    [SerializeField] private Text text_hint;
    [SerializeField] private Text text_title;
    [SerializeField] private EnhanceItemIcon[] enhanceImtes;

    public bool MatEnough;
    public bool PwrEnough;

    /// <summary>
    /// A reused five-slot buffer; enhanceImtes is indexed in parallel, so it needs an entry at
    /// every index that receives an option.
    /// </summary>
    private ItemEnhanceOption[] tempEnhanceOptionArray = new ItemEnhanceOption[5];



    public void SetDatas(UIItemSlot mainItem, bool Disassemble = false)
    {
        #region    拆解
        Undying.SingletonData.ItemUpgradeDatabase.GetEnhanceOptionsNonAlloc(mainItem.SlotReference.ItemId, tempEnhanceOptionArray);
        #endregion

        // Null slots are skipped and their icons are left as they are.
        for (int i = 0; i < tempEnhanceOptionArray.Length; i++)
        {
            Sprite spIcon = null;
            if (tempEnhanceOptionArray[i] != null)
            {
                #region    拆解
                // The stored level plus one, so a stored level of 2 shows as "Lv.3 > 4".
                var level = Undying.Service.ItemService.GetItemEnhanceLevel(mainItem.SlotReference.GetItemReference().GetItemInfo(), tempEnhanceOptionArray[i].Key) + 1;
                #endregion

                string content = tempEnhanceOptionArray[i].nameTerm;
              
                string level_TEXT = string.Empty;

                #region    拆解

                // level - 1 is the stored level, so with MaxLevel 5 and a stored level of 5 the
                // text reads "Lv.Max".
                if (level - 1 == tempEnhanceOptionArray[i].MaxLevel)
                {
                    level_TEXT = "Lv.Max";
                }
                else
                {
                    level_TEXT = string.Format("Lv.{0} > {1}", level, level + 1);
                }

                #endregion

              string key = tempEnhanceOptionArray[i].Key;


               string type; 

                type = "Sp_";

                string spriteName = $"{type}{key}";
                  // The sprite name is "Sp_" plus the option key, and the load is awaited before
                  // the icon is set.
                  spIcon = PureSingleton<SAssetsManager>.Instance.LoadAsset<Sprite>($"Dialog_Disassemble/Dialog_Disassemble.spriteatlas[{spriteName}]").WaitForCompletion();


                enhanceImtes[i].SetInfo(spIcon, content, level_TEXT);
                enhanceImtes[i].gameObject.SetActive(true);
            }
        }
    }
    public void ClearInfo()
    {
        for (int i = 0; i < enhanceImtes.Length; i++)
        {
            enhanceImtes[i].gameObject.SetActive(false);
        }
    }
    public void SetMasks(bool mask)
    {
        image_cover.gameObject.SetActive(mask);
        // A mask greys the title and hides the power cost root.
        text_title.color = mask ? Color.grey : Color.white;
        root_pwrCost.SetActive(!mask);

        if(mask)
        {
            ClearInfo();
        }
    }
    public void SetHightlight(bool highlight)
    {
        image_highlight.enabled = highlight;
    }
    public void SetHint(bool enable)
    {
        text_hint.enabled = enable;

        if (enable)
        {
            ClearInfo();
        }
    }
    /// <summary>
    /// infinityPwr shows CityPower whatever the other arguments are. Otherwise powerOff shows
    /// NoPower, and otherwise HomePower appears when remainPower covers costPwr (10 remaining for a
    /// cost of 10 gives HomePower) and NoPower when it does not.
    /// </summary>
    public void SetPowerCost(float costPwr, bool infinityPwr,bool powerOff,float remainPower)
    {
        if(infinityPwr)
        {
            image_pwrCost.sprite = CityPower;
        }
        else
        {
            if (powerOff)
            {
                image_pwrCost.sprite = NoPower;
                return;
            }
            else
            {
                if (remainPower >= costPwr)
                {
                    image_pwrCost.sprite = HomePower;
                }
                else
                    image_pwrCost.sprite = NoPower;
            }
        }
    }
    public void SetResult(bool matEnough, bool pwrEnough)
    {
        this.MatEnough = matEnough;
        this.PwrEnough = pwrEnough;
    }
}
