/*
 * Keeps a list of filter toggles in a ToggleGroup, so callers can switch the filter by index and
 * read back which index is on.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// 背包的筛选，选中某个类型后只显示该类型道具
/// </summary>
public class UIInventoryBagFilter : MonoBehaviour
{
    public List<Toggle> filterToggles;
    public ToggleGroup group;

    public void SwitchToggle(int index)
    {
        filterToggles[index].isOn = true;
    }

    public int GetActiveFilterIndex()
    {
        // FirstOrDefault gives null when no toggle is on, and IndexOf then returns -1.
        return filterToggles.IndexOf(group.ActiveToggles().FirstOrDefault());
    }

    private void RegisterToggles()
    {
        foreach (Toggle toggle in filterToggles)
            group.RegisterToggle(toggle);
    }
}
