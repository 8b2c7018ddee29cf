namespace Undying.Enums
{
    /// <summary>
    /// Names of the states added to a character's state machine.
    /// </summary>
    public static class StateNames
    {
        public const string Normal = "Normal";
        public const string BeCare = "BeCare";
        public const string DriveRailCart = "DriveRailCart";
        public const string CaughtByEvilVine = "CaughtByEvilVine";
        public const string BeInject = "BeInject";
        public const string HoldHands = "HoldHands";
    }
}
