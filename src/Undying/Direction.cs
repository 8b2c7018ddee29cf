namespace Undying
{
    /// <summary>
    /// A direction in a menu (up, down, left, right) or between places on the map (the compass).
    /// </summary>
    public enum Direction
    {
        None,
        Up,
        Down,
        Left,
        Right,
        North = Up,
        South = Down,
        East = Right,
        West = Left
    }
}
