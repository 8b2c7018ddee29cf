namespace Undying
{
    /// <summary>
    /// Marks an aim target that always passes the view filter, on screen or not.
    /// </summary>
    public interface IDisableViewFilter
    {
    }
}
