namespace Undying.GameCharacter
{
    public enum QTEState
    {
        NotStart,
        InProcess,
        Win,
        // The zombie catch reads a won prompt as Success.
        Success = Win,
        Lose
    }
}
