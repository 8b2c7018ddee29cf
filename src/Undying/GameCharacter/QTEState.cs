namespace Undying.GameCharacter
{
    public enum QTEState
    {
        Success,
        NotStart,
        InProcess,
        Win,
        Lose
    }
}
