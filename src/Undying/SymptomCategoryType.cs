namespace Undying
{
    public enum SymptomCategoryType
    {
        Will,
        Mad,
        Rage,
        General,
        None
    }
}
