namespace Undying
{
    /// <summary>
    /// What a sleep of a given length would do to the characters' attributes, and whether they may
    /// sleep that long.
    /// </summary>
    public struct SleepAttributeInfo
    {
        public bool canSleep;

        public float hungerDeltaValue;

        public float thirstyDeltaValue;

        public float anlingHpDeltaValue;

        public float codyHpDeltaValue;

        public float codyHealthDeltaValue;
    }
}
