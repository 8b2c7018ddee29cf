namespace Undying.GameCharacter.Attribute
{
    /// <summary>
    /// The range of one attribute, used when a saved attribute is loaded.
    /// </summary>
    public class AttributeData : IGameData
    {
        public string _attributeId;

        public float _minValue;

        public float _maxValue;

        public override string GetId() => _attributeId;
    }
}
