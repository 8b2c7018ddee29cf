namespace Undying.GameCharacter
{
    public enum AttributeEdgeMarkType
    {
        ScarcityPressure,
        SatietyPressure
    }
}
