/*
 * Symptom categories, where several names share one value; General is 2.
 */
namespace Undying
{
    public enum SymptomCategoryType
    {
        Will,
        意志 = Will,
        Mad,
        Rage = Mad,
        狂化 = Mad,
        General,
        None,
    }
}
