namespace Undying
{
    /// <summary>
    /// What a fixable object is: a door, a window, or another defense.
    /// </summary>
    public enum FixableObjectType
    {
        Door,
        Window,
        Defense
    }
}
