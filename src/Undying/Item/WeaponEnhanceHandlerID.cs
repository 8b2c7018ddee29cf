namespace Undying.Item
{
    /// <summary>
    /// Keys of the weapon enhancements, each the name of its enhance option.
    /// </summary>
    public static class WeaponEnhanceHandlerID
    {
        public const string IncreaseDurability = nameof(Undying.IncreaseDurability);
    }
}
