namespace Undying
{
    /// <summary>
    /// Something the minimap marks while its proxy is active.
    /// </summary>
    public interface IMinimapActor
    {
        bool MinimapProxyActive { get; }
    }
}
