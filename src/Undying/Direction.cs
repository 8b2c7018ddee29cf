namespace Undying
{
    /// <summary>
    /// A direction on the map or in a menu; on the map Up is north.
    /// </summary>
    public enum Direction
    {
        None,
        Up,
        Down,
        Left,
        Right
    }
}
