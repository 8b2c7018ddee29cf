/*
 * Book mini-games keep the book data and item id they were built from, plus a correct-answer tally
 * that callers raise one step at a time. The generic form exposes its typed effect's description
 * and reports the Book game type.
 */
using Undying.GameCharacter;

namespace Undying
{
    public abstract class BookGame : SofaGameBase
    {
        public SofaGameData_Book BookData { get; protected set; }

        public int CorrectCount { get; private set; } = 0;
        public string ItemId { get; protected set; }

        public void AddCorrectCount()
        {
            ++CorrectCount;
        }
    }

    public abstract class BookGame<T> : BookGame where T : CodyEffectBase
    {
        protected T _effect;
        public override string Description => _effect.Description;

        public BookGame(SofaGameData_Book bookData, string itemId)
        {
            BookData = bookData;
            ItemId = itemId;
        }

        public override SofaGameType GameType => SofaGameType.Book;
    }
}
