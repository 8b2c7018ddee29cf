namespace Undying
{
    /// <summary>
    /// Marks something that can be aimed with (a weapon).
    /// </summary>
    public interface IAim
    {
    }
}
