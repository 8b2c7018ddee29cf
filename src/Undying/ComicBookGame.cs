/*
 * A comic book game takes its inspiration effect from the book data, and when the game ends it
 * grants that effect's buff sized by the number of correct answers.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using UnityEngine;

namespace Undying
{
    public class ComicBookGame : BookGame<InspirationEffect>
    {
        public ComicBookGame(SofaGameData_Book bookData, string itemId) : base(bookData, itemId)
        {
            _effect = bookData.GetEffect() as InspirationEffect;
        }

        public override string Description => _effect.Description;

        public override void OnGameEnd()
        {
            base.OnGameEnd();
            AddBuff();
        }

        private void AddBuff()
        {
            int level = 1;
            if (level is < 1 or > 3)
            {
                Debug.LogError("level error");
                return;
            }

            // With no correct answers, an error is logged and no buff is granted.
            if (CorrectCount <= 0)
            {
                Debug.LogError("count error");
                return;
            }

            var id = _effect.EffectId;
            // The tally is written onto the effect before GetBuff is called.
            _effect.Count=CorrectCount;
            var buff = _effect.GetBuff();
            CodyService.AddEffectBuff(_effect,buff);
        }
    }
}
