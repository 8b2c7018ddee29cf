namespace Undying
{
    /// <summary>
    /// The effect a platform plays when its work is done; the member's name is the effect's id.
    /// </summary>
    public enum WorkDoneFxId
    {
        VFX_Gameplay_ItemFlare_PlayOnce,
        VFX_Gameplay_UseItem_Food,
        VFX_Gameplay_UseItem_Drink,
        VFX_Gameplay_BuildingUpgradeSuccessv2
    }
}
