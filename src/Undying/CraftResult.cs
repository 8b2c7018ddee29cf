namespace Undying
{
    /// <summary>
    /// The answer to a craft, cook, disassemble, upgrade or plant request. The first commit names
    /// one answer several ways (a craft that started is Success, None, NotCrafting, WaitForCommand,
    /// WillCraft, OnCraftFinished or Starting; a missing skill is NoSkill, LackSkill, NoCraftSkill,
    /// CanNotCraft or FailReason3), so those names share one value.
    /// </summary>
    public enum CraftResult
    {
        Success,
        Failed,
        NoSkill,
        BannedByBuff,
        Busy,
        NotEnoughPower,
        NotEnoughItem,
        UpgradeReachMaxLevel,
        NoPartner,
        Fuel,
        Banned,
        None = Success,
        NotCrafting = Success,
        WaitForCommand = Success,
        WillCraft = Success,
        OnCraftFinished = Success,
        Starting = Success,
        LackSkill = NoSkill,
        NoCraftSkill = NoSkill,
        CanNotCraft = NoSkill,
        FailReason3 = NoSkill,
        FailRequireCraftCapability = NoSkill,
        CraftFailed_SymptomRestricted = BannedByBuff,
        FailReasonBuffBan = BannedByBuff,
        LackBuff = BannedByBuff,
        NoBusy = Busy,
        FailReason4 = Busy,
        Drop = Busy,
        FailReasonProcessing = NotEnoughPower,
        RemindPowerNotEnough = NotEnoughPower,
        FailReasonMaterial = NotEnoughItem,
    }
}
