namespace Undying
{
    public enum UseTimeFactor
    {
        Default,
        min,
        day,
        None,
    }
}
