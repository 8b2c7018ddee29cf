/*
 * Four decline categories, numbered 0 to 3 in the order listed.
 */
namespace Undying
{
    public enum DeclineCategoryType
    {
        BerserkAccumulate,
        WillAccumulate,
        Heist,
        Propulsion
    }
}
