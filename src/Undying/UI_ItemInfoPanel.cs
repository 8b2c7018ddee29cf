/*
 * Fills an item details panel: name, description, icon, a durability, freshness or power readout,
 * attributes, a food buff tip, how the item is obtained, a collection counter for one toy robot
 * item, and a row of crafting material cells. Refresh_BaseInfo reads the item through the slot's
 * SlotReference, while RefreshItemInfo reads slot.itemInfo; both run the same display steps and
 * end in Refresh_CraftInfo. Refresh_CraftInfo writes into craftMatCells, which Awake gathers once,
 * so Awake must run before any refresh. ClearInfo blanks and hides the parts for an empty slot.
 */
using System.Collections.Generic;
using Undying.GameCharacter.Buff;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UI_ItemInfoPanel : MonoBehaviour
    {
        [SerializeField] private Text text_itemName;
        [SerializeField] private Image img_itemTypeIcon;
        [SerializeField] private Text text_itemType;
        [SerializeField] private Text text_itemEndurence;
        [SerializeField] private Text text_itemEndurenceValue;
        [SerializeField] private Text text_brokenTip;
        [SerializeField] private Text text_rainDecay;
        [SerializeField] private Text text_collectionProgress;
        [SerializeField] private Text text_collectionProgressValue;
        [SerializeField] private Text text_des;
        [SerializeField] private ItemAttributeHandleCenter attributeHandleCenter;
        [SerializeField] private ItemAttributeList itemAttributeList;
        [SerializeField] private CharacterBuffDatabase buffDatabase;
        [SerializeField] private Text text_buffTip;
        [SerializeField] private Text text_source;
        [SerializeField] private Text text_needPower;
        [SerializeField] private GameObject craftListRoot;
        /// <summary>
        /// Filled once in Awake; Refresh_CraftInfo writes material cells into it by position.
        /// </summary>
        private List<MaterialCell> craftMatCells;

        private void Awake()
        {
            craftMatCells = new List<MaterialCell>();
            // GetComponentsInChildren without an argument skips inactive objects, so only cells
            // active at Awake are collected, and the list length caps how many materials can be
            // shown.
            craftMatCells.AddRange(craftListRoot.GetComponentsInChildren<MaterialCell>());
        }

        /// <summary>
        /// 刷新基本信息
        /// </summary>
        /// <param name="slot"></param>
        public void Refresh_BaseInfo(UIItemSlot slot)
        {
            // An empty slot still passes its ItemId on, so the material row can show while the
            // rest is blank; Refresh_CraftInfo hides the row when that id is null or empty.
            if (slot.IsEmpty)
            {
                ClearInfo();
                Refresh_CraftInfo(slot.SlotReference.ItemId);
                return;
            }

            string itemId = slot.SlotReference.ItemId;
            float endurance = slot.SlotReference.GetItemReference().Endurance;
            // Only an exact 0 counts as broken; 0.4 still shows the normal readout, which the int
            // cast turns into 0.
            bool isBroken = endurance == 0;

            // Name and description are set first; the toy robot step below may overwrite the
            // description.
            text_itemName.text = Language.GetTheTranslation("Item/" + itemId);
            text_des.text = ItemService.GetItemDescription(itemId);
            ItemData property = ItemService.GetItemPrototypeByItemId(itemId);
            // Items without endurance hide the readout label, broken tip and rain notice together
            // in the else branch.
            bool hasEndurance = ItemDataExtension.CheckWithEndurance(property);
            if (hasEndurance)
            {
                // The kind is picked in order: durability by default, freshness for eatable items,
                // then power for the two listed ids, which wins over freshness.
                EnduranceType enduranceType = EnduranceType.Endurance;
                if (ItemDataExtension.CheckExtType(property, ExtType.Eatable))
                {
                    enduranceType = EnduranceType.Freshness;
                }
                if(itemId == "item_flashlight" || itemId == "item_Intercom")
                {
                    enduranceType = EnduranceType.Power;
                }

                switch (enduranceType)
                {
                    case EnduranceType.Freshness:
                        text_itemEndurence.text = Language.GetTheTranslation("UI/Inventory/Fresh");
                        // The int cast truncates, so 57.9 shows as "57%"; only the durability case
                        // has no percent sign.
                        text_itemEndurenceValue.text = ((int)endurance).ToString() + "%";
                        break;
                    case EnduranceType.Endurance:
                        text_itemEndurence.text = Language.GetTheTranslation("UI/Inventory/Endurance");
                        text_itemEndurenceValue.text = ((int)endurance).ToString();
                        break;
                    case EnduranceType.Power:
                        text_itemEndurence.text = Language.GetTheTranslation("UI/Inventory/Power");
                        text_itemEndurenceValue.text = ((int)endurance).ToString() + "%";
                        break;
                }

                // Only the label is hidden when broken; text_itemEndurenceValue keeps its text and
                // active state.
                text_itemEndurence.gameObject.SetActive(!isBroken);
                text_brokenTip.gameObject.SetActive(isBroken);
                // At zero, the two power items get the no-power message and every other item the
                // zero-endurance message.
                if(itemId == "item_flashlight" || itemId == "item_Intercom")
                {
                    text_brokenTip.text = Language.GetTheTranslation("NoPowerTip");
                }
                else
                {
                    text_brokenTip.text = Language.GetTheTranslation("tip_endurance_0");
                }
                // The rain decay notice appears only for eatable items while the current level is
                // raining.
                if (ItemDataExtension.CheckExtType(property, ExtType.Eatable))
                {
                    text_rainDecay.gameObject.SetActive(WeatherService.CheckCurrentLevelIsRaining());
                }
                else
                {
                    text_rainDecay.gameObject.SetActive(false);
                }
            }
            else
            {
                text_itemEndurence.gameObject.SetActive(false);
                text_brokenTip.gameObject.SetActive(false);
                text_rainDecay.gameObject.SetActive(false);
            }

            // 显示属性
            List<ItemAttribute> attributes = attributeHandleCenter.GetAttributes(property.GetItemId());
            itemAttributeList.ShowAttributes(attributes);

            // Cleared first so a non-food item, or food without a matching buff, shows no text
            // left from the previous item.
            text_buffTip.text = "";
            // 显示Buff
            if (ItemDataExtension.CheckExtType(property, ExtType.Eatable))
            {
                // A missing food entry or an empty BufferId leaves the tip blank.
                FoodData food = SingletonData.FoodDatabase.GetFoodData(property.GetItemId());
                if (food != null && !string.IsNullOrEmpty(food.BufferId))
                {
                    CharacterBuffDefineBase buffDefine = buffDatabase.GetBuffDefine(food.BufferId);

                    // Only attribute-change buffs produce a tip; other buff kinds leave it empty.
                    if (buffDefine is AttributeChangeBuffDefine attrChangeBuff)
                    {
                        // Assigning to int makes this integer division, with updateInterval scaled
                        // by 60: duration 600 and updateInterval 5 give 600 / 300 = 2 updates, and
                        // value is the per-step amount times 5.
                        int updateTime = attrChangeBuff.duration / (attrChangeBuff.updateInterval * 60);
                        var value = attrChangeBuff.valueOfAttributeAtEachStep * attrChangeBuff.updateInterval;
                        text_buffTip.text = string.Format(Language.GetTheTranslation("Inventory_Medicine_Tip"),
                            updateTime, value);
                    }
                }
            }
            // Re-enabled here because ClearInfo hides the icon for empty slots.
            img_itemTypeIcon.gameObject.SetActive(true);
            img_itemTypeIcon.sprite = ItemService.GetItemIcon(itemId);

            // 获取方式
            if(!string.IsNullOrEmpty(property.Sourcekey))
            {
                this.text_source.text = LanguageService.GetTranslation(property.Sourcekey);
            }
            else
            {
                this.text_source.text = "";
            }
            // Only the main craft table is checked here, so items found only in the additional
            // table keep their Sourcekey or skill text, while Refresh_CraftInfo still shows their
            // materials.
            ICraftData cdata = SingletonData.CraftDatabase.GetCraftDataByItemId(itemId);
            if (cdata != null)
            {
                // 平台数组的最后一条记录最终用于制作文本
                if (cdata.Platforms != null && cdata.Platforms.Length > 0)
                {
                    // Platform keys containing "med" pick the medicine wording and any other the
                    // tool wording, with the translated platform name inserted into either.
                    string platform = cdata.Platforms[cdata.Platforms.Length-1];
                    if (platform.Contains("med"))
                        this.text_source.text = string.Format(LanguageService.GetTranslation("Source_Craft_Medicine"), LanguageService.GetTranslation(platform));
                    else this.text_source.text = string.Format(LanguageService.GetTranslation("Source_Craft_Tool"), LanguageService.GetTranslation(platform));
                    // When Platforms is null or empty, text_needPower keeps the state the previous
                    // item left.
                    this.text_needPower.gameObject.SetActive(cdata.ForceNeedPower);
                }
            }
            else
            {
                // Without craft data, a skill requirement, if there is one, replaces the source
                // text; otherwise the Sourcekey text stays.
                string skillLimit = ItemService.GetSkillLimitForCraftItem(itemId);
                if (!string.IsNullOrEmpty(skillLimit))
                {
                    this.text_source.text = string.Format(LanguageService.GetTranslation("Source_Craft_Medicine_NeedSkill"), LanguageService.GetTranslation(skillLimit));
                }
                this.text_needPower.gameObject.SetActive(false);
            }

            //玩具机器人收集个数显示
            if (ItemDataExtension.GetItemId(property) == "Item_Tools_Toy_Robot_T01")
            {
                text_collectionProgress.gameObject.SetActive(true);
                ItemInfo itemInfo = slot.SlotReference.GetItemReference().GetItemInfo();
                int collectionCount = RobotToyHelper.GetCollectCount(itemInfo);
                int collectionMax = itemInfo.GetMutablePropertyValue("MaxValue").AsInt();
                bool isFull = collectionCount == collectionMax;
                string collectionFullTip = collectionCount == collectionMax ? string.Format("({0})", Language.GetTheTranslation("UI/Inventory/CollectionFull")) : string.Empty;
                text_collectionProgressValue.text = string.Format("{0}/{1} {2}", collectionCount,collectionMax, collectionFullTip);
                Color progressColor = isFull ? Color.green : Color.red;
                text_collectionProgress.color = text_collectionProgressValue.color = progressColor;

                RobotToy_SceneInfo robotSceneInfo = RobotToyHelper.GetRobotSceneInfo();
                if(robotSceneInfo != null)
                {
                    // With scene info present, the description is rebuilt from the item's "_des"
                    // translation plus the scene's collection text, replacing the one set earlier.
                    string collectionDes = robotSceneInfo.GetInventoryDescription();
                    text_des.text = string.Format("{0} \n{1}",Language.GetTheTranslation("Item/" + itemId + "_des"),collectionDes);
                }
            }
            else
            {
                text_collectionProgress.gameObject.SetActive(false);
                text_collectionProgressValue.text = "";
            }

            // Runs last so the material row matches the same item.
            Refresh_CraftInfo(slot.SlotReference.ItemId);
        }

        public void Refresh_CraftInfo(string itemId)
        {
            // 需要相关Craft数据，显示材料需求信息
            if (string.IsNullOrEmpty(itemId)) 
            {
                craftListRoot.SetActive(false);
                return;
            }
            // The main table is checked first, so an id present in both tables uses the main
            // entry.
            ICraftData cdata = SingletonData.CraftDatabase.GetCraftDataByItemId(itemId);

            // 检索原版craft表中是否含有该物品的制作曲目，未含有的话，查看新版自定义craft表
            if (cdata == null)
            {
                cdata = SingletonData.AdditionalCraftDatabase.GetAdditionalCraftData(itemId);
            }

            if (cdata != null)
            {
                // cellCount advances only for non-empty material ids, so shown cells stay packed:
                // with only Mat1 and Mat3 set they fill cells 0 and 1, and every later cell is
                // hidden.
                int cellCount = 0;
                // 材料需求
                if (!string.IsNullOrEmpty(cdata.Mat1))
                {
                    Sprite sp = ItemService.GetItemIcon(cdata.Mat1);
                    string cnt = cdata.Mat1Num.ToString();
                    craftMatCells[cellCount].gameObject.SetActive(true);
                    // Only the icon and the required count are shown; name and description stay
                    // empty.
                    craftMatCells[cellCount].UpdateContent(new MaterialCellData() { name = string.Empty, desc = string.Empty, count = cnt, icon = sp, isGray = false }, false, true);
                    cellCount++;
                }
                if (!string.IsNullOrEmpty(cdata.Mat2))
                {
                    Sprite sp = ItemService.GetItemIcon(cdata.Mat2);
                    string cnt = cdata.Mat2Num.ToString();
                    craftMatCells[cellCount].gameObject.SetActive(true);
                    craftMatCells[cellCount].UpdateContent(new MaterialCellData() { name = string.Empty, desc = string.Empty, count = cnt, icon = sp, isGray = false }, false, true);
                    cellCount++;
                }
                if (!string.IsNullOrEmpty(cdata.Mat3))
                {
                    Sprite sp = ItemService.GetItemIcon(cdata.Mat3);
                    string cnt = cdata.Mat3Num.ToString();
                    craftMatCells[cellCount].gameObject.SetActive(true);
                    craftMatCells[cellCount].UpdateContent(new MaterialCellData() { name = string.Empty, desc = string.Empty, count = cnt, icon = sp, isGray = false }, false, true);
                    cellCount++;
                }
                if (!string.IsNullOrEmpty(cdata.Mat4))
                {
                    Sprite sp = ItemService.GetItemIcon(cdata.Mat4);
                    string cnt = cdata.Mat4Num.ToString();
                    craftMatCells[cellCount].gameObject.SetActive(true);
                    craftMatCells[cellCount].UpdateContent(new MaterialCellData() { name = string.Empty, desc = string.Empty, count = cnt, icon = sp, isGray = false }, false, true);
                    cellCount++;
                }
                // 隐藏剩下的格子
                while (cellCount < craftMatCells.Count)
                {
                    craftMatCells[cellCount].gameObject.SetActive(false);
                    cellCount++;
                }
                craftListRoot.SetActive(true);
            }
            else
            {
                craftListRoot.SetActive(false);
            }
        }

        /// <summary>
        /// 更新键鼠操作的物品信息
        /// </summary>
        /// <param name="slot"></param>
        public void RefreshItemInfo(UIItemSlot slot)
        {
            // Unlike Refresh_BaseInfo, a null slot is accepted, and an empty one only clears the
            // panel, which also hides the material row.
            if (slot == null || slot.IsEmpty)
            {
                ClearInfo();
                return;
            }

            // Id and endurance come from slot.itemInfo here, while the toy robot counter below
            // still reads through SlotReference.
            string itemId = slot.itemInfo.itemId;
            float endurance = slot.itemInfo.endurance;
            bool isBroken = endurance == 0;

            text_itemName.text = Language.GetTheTranslation("Item/" + itemId);
            text_des.text = ItemService.GetItemDescription(itemId);
            ItemData property = ItemService.GetItemPrototypeByItemId(itemId);
            bool hasEndurance = ItemDataExtension.CheckWithEndurance(property);
            // The same durability, broken and rain rules as in Refresh_BaseInfo apply here.
            if (hasEndurance)
            {
                EnduranceType enduranceType = EnduranceType.Endurance;
                if (ItemDataExtension.CheckExtType(property, ExtType.Eatable))
                {
                    enduranceType = EnduranceType.Freshness;
                }
                if (itemId == "item_flashlight" || itemId == "item_Intercom")
                {
                    enduranceType = EnduranceType.Power;
                }
                switch (enduranceType)
                {
                    case EnduranceType.Freshness:
                        text_itemEndurence.text = Language.GetTheTranslation("UI/Inventory/Fresh");
                        text_itemEndurenceValue.text = ((int)endurance).ToString() + "%";
                        break;
                    case EnduranceType.Endurance:
                        text_itemEndurence.text = Language.GetTheTranslation("UI/Inventory/Endurance");
                        text_itemEndurenceValue.text = ((int)endurance).ToString();
                        break;
                    case EnduranceType.Power:
                        text_itemEndurence.text = Language.GetTheTranslation("UI/Inventory/Power");
                        text_itemEndurenceValue.text = ((int)endurance).ToString() + "%";
                        break;
                }

                text_itemEndurence.gameObject.SetActive(!isBroken);
                text_brokenTip.gameObject.SetActive(isBroken);
                if (itemId == "item_flashlight" || itemId == "item_Intercom")
                {
                    text_brokenTip.text = Language.GetTheTranslation("NoPowerTip");
                }
                else
                {
                    text_brokenTip.text = Language.GetTheTranslation("tip_endurance_0");
                }

                if (ItemDataExtension.CheckExtType(property, ExtType.Eatable))
                {
                    text_rainDecay.gameObject.SetActive(WeatherService.CheckCurrentLevelIsRaining());
                }
                else
                {
                    text_rainDecay.gameObject.SetActive(false);
                }
            }
            else
            {
                text_itemEndurence.gameObject.SetActive(false);
                text_brokenTip.gameObject.SetActive(false);
                text_rainDecay.gameObject.SetActive(false);
            }

            // 显示属性
            List<ItemAttribute> attributes = attributeHandleCenter.GetAttributes(property.GetItemId());
            itemAttributeList.ShowAttributes(attributes);

            text_buffTip.text = "";
            // 显示Buff
            if (ItemDataExtension.CheckExtType(property, ExtType.Eatable))
            {
                var itemData = ItemService.GetItemPrototypeByItemId(property.GetItemId());
                FoodData food = SingletonData.FoodDatabase.GetFoodData(property.GetItemId());
                if (food != null && !string.IsNullOrEmpty(food.BufferId))
                {
                    CharacterBuffDefineBase buffDefine = buffDatabase.GetBuffDefine(food.BufferId);

                    if (buffDefine is AttributeChangeBuffDefine attrChangeBuff)
                    {
                        int updateTime = attrChangeBuff.duration / (attrChangeBuff.updateInterval * 60);
                        var value = attrChangeBuff.valueOfAttributeAtEachStep * attrChangeBuff.updateInterval;
                        text_buffTip.text = string.Format(Language.GetTheTranslation("Inventory_Medicine_Tip"),
                            updateTime, value);
                    }
                }
            }
            img_itemTypeIcon.gameObject.SetActive(true);
            img_itemTypeIcon.sprite = ItemService.GetItemIcon(itemId);
            // 获取方式
            if (!string.IsNullOrEmpty(property.Sourcekey))
            {
                this.text_source.text = LanguageService.GetTranslation(property.Sourcekey);
            }
            else
            {
                this.text_source.text = "";
            }
            ICraftData cdata = SingletonData.CraftDatabase.GetCraftDataByItemId(itemId);
            if (cdata != null)
            {
                // 平台数组的最后一条记录最终用于制作文本
                if (cdata.Platforms != null && cdata.Platforms.Length > 0)
                {
                    string platform = cdata.Platforms[cdata.Platforms.Length - 1];
                    if (platform.Contains("med"))
                        this.text_source.text = string.Format(LanguageService.GetTranslation("Source_Craft_Medicine"), LanguageService.GetTranslation(platform));
                    else this.text_source.text = string.Format(LanguageService.GetTranslation("Source_Craft_Tool"), LanguageService.GetTranslation(platform));
                    this.text_needPower.gameObject.SetActive(cdata.ForceNeedPower);
                }
            }
            else
            {
                string skillLimit = ItemService.GetSkillLimitForCraftItem(itemId);
                if (!string.IsNullOrEmpty(skillLimit))
                {
                    this.text_source.text = string.Format(LanguageService.GetTranslation("Source_Craft_Medicine_NeedSkill"), LanguageService.GetTranslation(skillLimit));
                }
                this.text_needPower.gameObject.SetActive(false);
            }

            //玩具机器人收集个数显示
            if (ItemDataExtension.GetItemId(property) == "Item_Tools_Toy_Robot_T01")
            {
                text_collectionProgress.gameObject.SetActive(true);
                // The maximum comes from RobotToyHelper.GetMaxCount rather than the MaxValue
                // property that Refresh_BaseInfo reads directly.
                int collectionCount = RobotToyHelper.GetCollectCount(slot.SlotReference.GetItemReference().GetItemInfo());
                int collectionMax = RobotToyHelper.GetMaxCount(slot.SlotReference.GetItemReference().GetItemInfo());
                bool isFull = collectionCount == collectionMax;
                string collectionFullTip = collectionCount == collectionMax ? string.Format("({0})", Language.GetTheTranslation("UI/Inventory/CollectionFull")) : string.Empty;
                text_collectionProgressValue.text = string.Format("{0}/{1} {2}", collectionCount, collectionMax, collectionFullTip);
                Color progressColor = isFull ? Color.green : Color.red;
                text_collectionProgress.color = text_collectionProgressValue.color = progressColor;
                RobotToy_SceneInfo robotSceneInfo = RobotToyHelper.GetRobotSceneInfo();
                if (robotSceneInfo != null)
                {
                    string collectionDes = robotSceneInfo.GetInventoryDescription();
                    text_des.text = string.Format("{0} \n{1}", Language.GetTheTranslation("Item/" + itemId + "_des"), collectionDes);
                }
            }
            else
            {
                text_collectionProgress.gameObject.SetActive(false);
                text_collectionProgressValue.text = "";
            }

            // Uses the itemInfo id, where Refresh_BaseInfo passes the SlotReference id.
            Refresh_CraftInfo(itemId);
        }

        /// <summary>
        /// Blanks the texts, hides the optional parts and the material row, and passes null to the
        /// attribute list.
        /// </summary>
        public void ClearInfo()
        {
            text_itemName.text = string.Empty;
            text_itemEndurence.text = text_itemEndurenceValue.text = string.Empty;
            text_brokenTip.gameObject.SetActive(false);
            text_rainDecay.gameObject.SetActive(false);
            img_itemTypeIcon.gameObject.SetActive(false);
            text_des.text = string.Empty;
            text_collectionProgress.gameObject.SetActive(false);
            text_collectionProgressValue.text = "";
            text_buffTip.text = "";
            itemAttributeList.ShowAttributes(null);
            text_source.text = "";
            text_needPower.gameObject.SetActive(false);
            craftListRoot.SetActive(false);
        }
    }
}
