namespace Undying.GameCharacter.Ability
{
    /// <summary>
    /// One ability Cody can learn: its basic ability, the experience it is worth and the term of
    /// its name.
    /// </summary>
    public class AbilityEdgeData : IGameData
    {
        public string _abilityId;

        public string _translateName;

        public BasicAbilityType basicType;

        public float exp;

        public override string GetId() => _abilityId;
    }
}
