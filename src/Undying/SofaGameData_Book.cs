using Undying.GameCharacter;

namespace Undying
{
    /// <summary>
    /// The kind of book read on the sofa: a comic, or a skill book of one basic ability.
    /// </summary>
    public enum SofaGame_BookType
    {
        Comic,
        COMIC = Comic,
        Basic_INT,
        Basic_DEX,
        Basic_STR
    }

    /// <summary>
    /// A book of the sofa game: its id (its item id without the "Item_" prefix), its kind and its
    /// level, which together give the effect reading it has; how many of its questions are asked
    /// and which; and the affection and experience it gives, a base plus a part per right answer.
    /// </summary>
    public class SofaGameData_Book : IGameData
    {
        public string BookId;
        public SofaGame_BookType bookType;
        public int level = 1;
        public int questionCount;
        public int[] availableQuestions = new int[0];
        public float affection_base;
        public float affection_perQ;
        public float exp_base;
        public float exp_perQ;

        public override string GetId()
        {
            return BookId;
        }

        /// <summary>
        /// A comic inspires at its level; a skill book enlightens its ability at its level.
        /// </summary>
        public CodyEffectBase GetEffect()
        {
            string effectId;
            switch (bookType)
            {
                case SofaGame_BookType.Basic_INT:
                    effectId = $"{CodyEffectType.Enlightenment}_{BasicAbilityType.INT}_{level}";
                    break;
                case SofaGame_BookType.Basic_DEX:
                    effectId = $"{CodyEffectType.Enlightenment}_{BasicAbilityType.DEX}_{level}";
                    break;
                case SofaGame_BookType.Basic_STR:
                    effectId = $"{CodyEffectType.Enlightenment}_{BasicAbilityType.STR}_{level}";
                    break;
                default:
                    effectId = $"{CodyEffectType.Inspiration}_{level}";
                    break;
            }
            return CodyService.ConvertFullEffectIdToEffectInstance(effectId);
        }
    }
}
