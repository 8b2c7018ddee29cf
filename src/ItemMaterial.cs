using System;

/// <summary>
/// An amount of one item, as a recipe, an upgrade or a repair asks for it.
/// </summary>
[Serializable]
public class ItemMaterial
{
    public string itemId;
    public int count;

    public ItemMaterial()
    {
    }

    public ItemMaterial(string itemId, int count)
    {
        this.itemId = itemId;
        this.count = count;
    }

    public string ItemId => itemId;
    public int Count => count;
}
