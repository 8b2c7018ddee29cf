namespace Undying
{
    /// <summary>
    /// The kind of place Cody can be drawn to.
    /// </summary>
    public enum PointOfInterestType
    {
        SearchPoint,
        Sofa,
        SmallSofa = Sofa,
    }
}
