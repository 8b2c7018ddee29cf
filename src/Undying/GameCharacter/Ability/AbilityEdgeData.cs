namespace Undying.GameCharacter.Ability
{
    /// <summary>
    /// One ability Cody can learn: its basic ability and the experience it is worth.
    /// </summary>
    public class AbilityEdgeData : IGameData
    {
        public string _abilityId;

        public BasicAbilityType basicType;

        public float exp;

        public override string GetId() => _abilityId;
    }
}
