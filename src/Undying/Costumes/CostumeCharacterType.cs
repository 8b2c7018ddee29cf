namespace Undying.Costumes
{
    public enum CostumeCharacterType
    {
        Cody,
        Zombie,
        CharAnlingHashstone,
        Anling
    }
}
