/*
 * Serializable buff that holds a travelCooldown value and has the fixed id
 * CantTravelLongDistances.
 */
namespace Undying.GameCharacter.Buff
{
    [System.Serializable]
    public class CantTravelLongDistancesBuff : CharacterBuffBase
    {
        public int travelCooldown;
        public override string GetBuffId() => "CantTravelLongDistances";
    }
}
