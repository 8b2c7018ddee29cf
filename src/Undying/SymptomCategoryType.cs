namespace Undying
{
    public enum SymptomCategoryType
    {
        Will,
        Mad,
        Rage,
        General,
        None,
        意志,
        狂化
    }
}
