using System;
using UnityEngine;

/// <summary>
/// An item set up in the inspector: an id (or a group id), how many and at what endurance.
/// </summary>
[Serializable]
public class ItemDescription
{
    [SerializeField] private string itemId;
    [SerializeField] private int count = 1;
    [SerializeField] private float endurance = 100f;
    public bool isGroup;
    public string groupId;
    public ItemNeedType needType;

    public string ItemId
    {
        get => itemId;
        set => itemId = value;
    }

    public int Count
    {
        get => count;
        set => count = value;
    }

    public float Endurance
    {
        get => endurance;
        set => endurance = value;
    }
}

/// <summary>
/// How a needed item is counted: by units, or one unit whose endurance is spent.
/// </summary>
public enum ItemNeedType
{
    SingleMultiplyCount,
    SingleByEndurance,
}
