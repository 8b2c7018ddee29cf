namespace Undying.Service
{
    /// <summary>
    /// Brands of RGB lighting devices (the settings are stored by brand name).
    /// </summary>
    public enum RGBBrandType
    {
        Razer,
        ASUS,
        Logitech,
    }
}
