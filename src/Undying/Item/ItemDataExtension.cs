namespace Undying.Item
{
    /// <summary>
    /// The prototype questions as static calls, for callers that hold the prototype as an
    /// argument.
    /// </summary>
    public static class ItemDataExtension
    {
        public static string GetItemId(ItemData itemData) => itemData.GetItemId();

        public static int GetStackCount(ItemData itemData) => itemData.GetStackCount();

        public static bool CheckExtType(ItemData itemData, ExtType extType) => itemData.CheckExtType(extType);

        public static bool CheckWithEndurance(ItemData itemData) => itemData.CheckWithEndurance();
    }
}
