/*
 * Serializable buff holding an integer amount under the id ExtendMadTime.
 */
namespace Undying.GameCharacter.Buff
{
	using System;
	using Undying;
	
	[Serializable]
    public class ExtendMadTimeBuff : CharacterBuffBase
    {
        public int value;

        /// <summary>
        /// This is the only constructor, so every instance must be given a value.
        /// </summary>
        public ExtendMadTimeBuff(int v)
        {
            value = v;
        }
        public override string GetBuffId()
        {
            return "ExtendMadTime";
        }
    }
}
