namespace Undying
{
    /// <summary>
    /// What the two characters can do together on the sofa, and the arcade games they can play.
    /// </summary>
    public enum SofaGameType
    {
        Book,
        BOOK = Book,
        MagazineRead = Book,
        Instrument,
        ChildrenOrgan = Instrument,
        Story,
        STORY = Story,
        GunRabbit,
        SuperBombFarmer,
        RabbitApocalyse
    }
}
