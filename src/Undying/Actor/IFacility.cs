using Undying.Item;

namespace Undying.Actor
{
    /// <summary>
    /// A home facility that can break, giving back materials when it does.
    /// </summary>
    public interface IFacility
    {
        string FacilityNameTerm { get; }

        bool Breakable { get; }

        bool Fine { get; }

        ItemInfo[] ReturnMaterialsWhenBroken { get; }

        void Break();
    }
}
