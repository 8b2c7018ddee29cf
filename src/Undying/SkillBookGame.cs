/*
 * A skill book game ties a basic-ability book to an enlightenment effect, and when the game ends
 * it grants that effect's buff scaled by the correct-answer count.
 */
using System;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using UnityEngine;

namespace Undying
{
    public class SkillBookGame : BookGame<EnlightenmentEffect>
    {
        private BasicAbilityType AbilityType { get; }
        
        public SkillBookGame(SofaGameData_Book bookData, string itemId) : base(bookData, itemId)
        {
            // Only the INT, DEX and STR book types are accepted; any other type throws
            // ArgumentOutOfRangeException.
            AbilityType = bookData.bookType switch
            {
                SofaGame_BookType.Basic_INT => BasicAbilityType.INT,
                SofaGame_BookType.Basic_DEX => BasicAbilityType.DEX,
                SofaGame_BookType.Basic_STR => BasicAbilityType.STR,
                _ => throw new ArgumentOutOfRangeException()
            };

            int level = bookData.level;
            
            // A Basic_DEX book of level 2 gives the id Enlightenment_DEX_2.
            string effectId = string.Format("{0}_{1}_{2}", CodyEffectType.Enlightenment, AbilityType, level);
            _effect = CodyService.ConvertFullEffectIdToEffectInstance(effectId) as EnlightenmentEffect;
        }

        public override void OnGameEnd()
        {
            base.OnGameEnd();
            AddBuff();
        }

        private void AddBuff()
        {
            // With no correct answers nothing is granted, and unlike the comic book no error is
            // logged.
            if (CorrectCount <= 0)
            {
                return;
            }

            var id = _effect.EffectId;
            if (_effect != null) _effect.Count = CorrectCount;
            var buff = _effect.GetBuff();
            CodyService.AddEffectBuff(_effect,buff);
        }
    }
}
