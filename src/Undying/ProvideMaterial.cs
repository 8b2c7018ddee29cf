/*
 * Bolt wait unit that asks the player to hand over a quantity of one item. It opens the
 * provide-material window with the item's available and requested counts and a translated title
 * and description, then waits until the confirm or cancel callback runs. Confirming calls
 * TryProvideMaterial to take the items from the inventory; that outcome, or false on cancel, is
 * stored in the result field that the result output reads before exit fires.
 */
using Bolt;
using System.Collections;
using Ludiq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Undying;
using Undying.Service;

namespace Undying
{
    [UnitCategory("Custom")]
    public class ProvideMaterial : WaitUnit
    {
        /// <summary>
        /// Instance state shared by the callbacks and GetOutput; it keeps the last run's outcome
        /// until the next confirm or cancel overwrites it.
        /// </summary>
        private bool result = false;

        [DoNotSerialize]
        [PortLabel("itemId")]
        public ValueInput itemIdInput { get; private set; }

        [DoNotSerialize]
        [PortLabel("count")]
        public ValueInput countInput { get; private set; }

        public ValueInput titleInput { get; set; }

        public ValueInput descriptionInput { get; set; }

        [DoNotSerialize]
        [PortLabel("result")]
        public ValueOutput resultOutput { get; private set; }

        protected override void Definition()
        {
            base.Definition();
            itemIdInput = ValueInput<string>("itemId", string.Empty); //物品ID
            countInput = ValueInput<int>("count", 0); //需要提供的数量
            titleInput = ValueInput<string>("title", string.Empty); //标题
            descriptionInput = ValueInput<string>("description", string.Empty); //描述
            resultOutput = ValueOutput("result", GetOutput).Predictable(); //结果输出
        }

        // 协程方法
        protected override IEnumerator Await(Flow flow)
        {
            // 从输入端口获取参数
            string itemId = flow.GetValue<string>(itemIdInput);
            int count = flow.GetValue<int>(countInput);
            // 创建消耗数据数组
            var consumeDataArray = new ConsumeItemData[]
            {
                new ConsumeItemData(itemId, InventoryService.CommonInventory.GetCanProvideCount(itemId), count)
            };

            // 打开UI窗口并等待用户操作
            bool selected = false; // 添加选择标志
            // The title and description inputs pass through LanguageService.GetTranslation, so
            // they act as translation terms rather than display text.
            UIService.OpenProvideMaterialWindow(consumeDataArray,
                LanguageService.GetTranslation(flow.GetValue<string>(titleInput)),
                LanguageService.GetTranslation(flow.GetValue<string>(descriptionInput)),
                // 确认按钮回调
                new UnityAction(() =>
                {
                    Debug.Log("OK");
                    if (!TryProvideMaterial(consumeDataArray, out var providedItems))
                    {
                        result = false; // 无法提供足够材料
                        selected = true;
                        return;
                    }

                    result = true; // 设置成功结果
                    selected = true;
                }),
                // 取消按钮回调
                new UnityAction(() =>
                {
                    Debug.Log("Cancel");
                    result = false;
                    selected = true;
                })
            );

            // 等待用户选择后再继续
            yield return new WaitUntil(() => selected);

            // 完成并退出节点
            yield return exit;
        }

        // 提供物品的方法
        internal static bool TryProvideMaterial(ConsumeItemData[] materials, out Undying.Item.ItemInfo[] providedItems)
        {
            // providedItems stays null on failure and is only filled when every entry succeeds.
            providedItems = null;
            List<Undying.Item.ItemInfo> resultList = new List<Undying.Item.ItemInfo>();
            foreach (var consumeItemData in materials)
            {
                // Entries asking for zero or fewer items are skipped, so a count of 0 provides
                // nothing and the method still returns true with an empty array; confirming then
                // sets result to true.
                if (consumeItemData.consumeCount > 0)
                {
                    if (!InventoryService.TryProvideInventoryItem(consumeItemData.itemId, consumeItemData.consumeCount,
                            null, out var provideItem))
                    {
                        Debug.LogError("消耗物品" + consumeItemData.itemId + "失败");
                        
                        // Stops at the first entry the inventory cannot supply, without looking at
                        // later entries.
                        return false;
                    }

                    resultList.Add(provideItem);
                }
            }

            providedItems = resultList.ToArray();
            return true;
        }

        // 获取输出值的方法
        private bool GetOutput(Flow flow)
        {
            // Reads the field rather than the flow, so the value seen depends on the latest
            // completed run of this unit.
            return result;
        }
    }
}
