namespace Undying.GameCharacter.Attribute
{
    /// <summary>
    /// The attribute ids as a choice in the inspector; the name of a member is the attribute id.
    /// </summary>
    public enum GameUserAttributesTypeEnumWarp
    {
        Hp,
        Hunger,
        Thirsty,
        Temperature,
        SleepFlag,
        SicknessFlag,
        Health,
        Pressure,
        PressureDirection,
        Affection,
        State,
        Virus
    }
}
