/*
 * Serializable buff with id ChangeMadTime that stores changeHour, which is set directly or through
 * the one-argument constructor.
 */
namespace Undying.GameCharacter.Buff
{
    [System.Serializable]
    public class ChangeMadTimeBuff : CharacterBuffBase
    {
        public int changeHour;

        public ChangeMadTimeBuff() { }
        public ChangeMadTimeBuff(int v) { this.changeHour = v; }

        public override string GetBuffId() => "ChangeMadTime";
    }
}
