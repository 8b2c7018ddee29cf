using System;
using System.Linq;

namespace Undying.Item
{
    /// <summary>
    /// The prototype of one item id: the table row every stack of that item is made from.
    /// </summary>
    [Serializable]
    public class ItemData
    {
        public string _Itemid;
        public BaseType BASETYPE;
        public ExtType[] ExtTypes = Array.Empty<ExtType>();
        public int _Stackable;
        public int _Slot_Limit;
        public int _Itemvalue;
        public float Tradevalue;
        public int _Endurance;
        public int _Endurance_Reduce_Rate;
        public string _ItemBrokenId;
        public string _Next_Item;
        public string _Weaponid;
        public string _Modelid;
        public float _Modelscale = 1f;
        public string _Animation;
        public string Booktag;
        public string Sourcekey;
        public int StorageType;
        public bool DisassembleFlag;
        public bool MendFlag;
        public bool EnhancedFlag;

        public string GetItemId() => _Itemid;

        /// <summary>
        /// How many units one slot holds.
        /// </summary>
        public int GetStackCount() => _Stackable;

        public bool CheckExtType(ExtType extType) => ExtTypes != null && ExtTypes.Contains(extType);

        /// <summary>
        /// Items with an endurance wear out or decay; the rest keep no endurance.
        /// </summary>
        public bool CheckWithEndurance() => _Endurance > 0;
    }
}
