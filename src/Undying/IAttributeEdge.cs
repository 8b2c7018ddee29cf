using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// A rule that changes one attribute of a character each hour while its conditions hold
    /// (hunger drops, hp recovers when fed, ...).
    /// </summary>
    public interface IAttributeEdge
    {
        string AttributeEdgeId { get; }

        string CharacterId { get; }

        string TargetAttributeId { get; }

        float ModifyValuePerHour { get; }

        AttributeEdgeMarkType Mark { get; }

        IEnumerable<CondStruct> Conditions { get; }

        bool CheckAvailable(MemberType memberType);
    }
}
