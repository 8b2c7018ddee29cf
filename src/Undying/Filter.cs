/*
 * Narrows an item list to one item category chosen through six UI toggles. The constructor wires
 * each toggle so that switching it on stores its category and raises OnFilterChanged. Get then
 * reads that stored category and keeps the matching items, looking up each item's category from
 * its prototype. SelectNextFilter and SelectLastFilter ask the UI to switch to the toggle one
 * index away from the active one.
 */
using System;
using System.Collections.Generic;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class Filter
    {
        UIInventoryBagFilter ui;
        /// <summary>
        /// Holds the category last stored by SetFilterType; Get compares every item against it.
        /// </summary>
        BaseType baseType;
        public event Action OnFilterChanged;

        public Filter(UIInventoryBagFilter ui)
        {
            this.ui = ui;

            // Each listener acts only on the value true, so the event sent when a toggle turns off
            // changes nothing and does not raise OnFilterChanged.
            ui.filterToggles[0].onValueChanged.AddListener(value => { if (value) { SetFilterType(BaseType.ItemBase); OnFilterChanged.Invoke(); } });
            ui.filterToggles[1].onValueChanged.AddListener(value => { if (value) { SetFilterType(BaseType.ItemCrop); OnFilterChanged.Invoke(); } });
            ui.filterToggles[2].onValueChanged.AddListener(value => { if (value) { SetFilterType(BaseType.ItemFish); OnFilterChanged.Invoke(); } });
            ui.filterToggles[3].onValueChanged.AddListener(value => { if (value) { SetFilterType(BaseType.ItemFood); OnFilterChanged.Invoke(); } });
            ui.filterToggles[4].onValueChanged.AddListener(value => { if (value) { SetFilterType(BaseType.ItemSeed); OnFilterChanged.Invoke(); } });
            ui.filterToggles[5].onValueChanged.AddListener(value => { if (value) { SetFilterType(BaseType.ItemTool); OnFilterChanged.Invoke(); } });
        }

        public void SetFilterType(BaseType type)
        {
            baseType = type;
        }

        public List<ItemInfo> Get(List<ItemInfo> items)
        {
            List<ItemInfo> result = new List<ItemInfo>();

            foreach (var item in items)
            {
                BaseType itemBaseType = ItemService.GetItemPrototypeByItemId(item.itemId).BASETYPE;

                // ItemBase lets every item through. Any other type keeps only items whose
                // prototype type matches exactly; with ItemFish selected, a crop item is dropped.
                if (baseType == BaseType.ItemBase || itemBaseType == baseType)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        public void SelectNextFilter()
        {
            // Clamped so stepping past the end stays put: with six toggles and index 5 active, 6
            // clamps back to 5.
            ui.SwitchToggle(Mathf.Clamp(ui.GetActiveFilterIndex() + 1, 0, ui.filterToggles.Count - 1));
        }

        public void SelectLastFilter()
        {
            // The same clamp at the other end: with index 0 active, -1 clamps to 0.
            ui.SwitchToggle(Mathf.Clamp(ui.GetActiveFilterIndex() - 1, 0, ui.filterToggles.Count - 1));
        }
    }
}
