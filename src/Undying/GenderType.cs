/*
 * Four gender values: Female and Male, then Default and None.
 */
namespace Undying
{
    public enum GenderType
    {
        Female,
        Male,
        Default,
        None
    }
}
