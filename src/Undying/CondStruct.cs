using System;

namespace Undying
{
    /// <summary>
    /// How a condition compares an attribute with its target value.
    /// </summary>
    public enum CondStructType
    {
        Equal,
        Less,
        LessEqual,
        Greater,
        GreaterEqual,
        NotEqual,
    }

    /// <summary>
    /// A condition on an attribute (or a game state of the same name): the attribute's value
    /// compared with a target value.
    /// </summary>
    [Serializable]
    public class CondStruct
    {
        public string _attributeId;
        public CondStructType _type;
        public float _targetValue;
    }
}
