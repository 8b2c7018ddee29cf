using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// A member's attribute values as set up in data: one cell per attribute id with its value.
    /// </summary>
    [Serializable]
    public class RTD_UserAttributes
    {
        [Serializable]
        public class AttributeCell
        {
            public string _attributeId;

            public float _attributeValue;
        }

        public List<AttributeCell> _attribute = new List<AttributeCell>();
    }
}
