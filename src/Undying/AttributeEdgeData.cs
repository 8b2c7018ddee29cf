using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// One row of the attribute edge table: for the characters named in _characterIds, the target
    /// attribute changes by the value per hour while every condition holds.
    /// </summary>
    public class AttributeEdgeData : IGameData, IAttributeEdge
    {
        public string _attributeEdgeId;

        public string _characterIds;

        public string _targetAttributeId;

        public float _modifyValuePerHour;

        public AttributeEdgeMarkType _mark;

        [SerializeField]
        private List<CondStruct> _conditions = new List<CondStruct>();

        public override string GetId() => _attributeEdgeId;

        public string AttributeEdgeId => _attributeEdgeId;

        public string CharacterId => _characterIds;

        public string TargetAttributeId => _targetAttributeId;

        public float ModifyValuePerHour => _modifyValuePerHour;

        public AttributeEdgeMarkType Mark => _mark;

        public IEnumerable<CondStruct> Conditions => _conditions;

        public bool CheckAvailable(MemberType memberType)
        {
            return _characterIds == memberType.ToString();
        }
    }
}
