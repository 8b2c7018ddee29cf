/*
 * The mark an attribute edge row carries: ScarcityPressure (0) or SatietyPressure (1).
 */
namespace Undying
{
    public enum AttributeEdgeMarkType
    {
        ScarcityPressure,
        SatietyPressure
    }
}
