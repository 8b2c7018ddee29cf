/*
 * The music game resolves the TakeOn effect when constructed, and when the game ends it adds that
 * effect's buff; its description comes from the effect.
 */
using System.Diagnostics.CodeAnalysis;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Item;

namespace Undying
{
    public class MusicGame : SofaGameBase
    {
        private readonly TakeOnEffect _effect;
        public override string Description => _effect.Description;

        public MusicGame()
        {
            _effect = CodyService.ConvertFullEffectIdToEffectInstance("TakeOn") as TakeOnEffect;
        }

        public override void OnGameEnd()
        {
            base.OnGameEnd();
            AddBuff();
        }
        
        private void AddBuff()
        {
            var buff = _effect.GetBuff();
            CodyService.AddEffectBuff(_effect, buff);
        }
        
        public override SofaGameType GameType => SofaGameType.Instrument;
    }
}
