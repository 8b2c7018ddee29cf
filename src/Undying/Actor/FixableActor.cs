/*
 * Saved state of a repairable facility: the fixed flag plus type, weight, the materials returned
 * when broken and the name term, exposed through IFixableActor and IFacility. Break and SetFixed
 * write the flag, while Fine and HasFixed both read it. Breakable is always true.
 */
using Undying.Item;

namespace Undying.Actor
{
    [System.Serializable]
    public class FixableActor : GameActor, IFixableActor, IFacility
    {
        public bool hasFixed;
        public FixableObjectType fixableObjectType;
        public float weight;
        public ItemInfo[] returnMaterialsWhenBroken;
        public string facilityNameTerm;
        public bool Breakable => true;
        public ItemInfo[] ReturnMaterialsWhenBroken => returnMaterialsWhenBroken;
        public bool Fine => HasFixed;
        public string FacilityNameTerm => facilityNameTerm;

        public void Break()
        {
           hasFixed = false;
        }

        public FixableObjectType FixableObjectType => fixableObjectType;
        public float Weight => weight;
        public void SetFixed(bool value)
        {
            hasFixed = value;
        }

        public bool HasFixed => hasFixed;
    }
}
