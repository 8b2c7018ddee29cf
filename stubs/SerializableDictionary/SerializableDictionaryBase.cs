// Stand-in for RotaryHeart's serializable dictionary: a dictionary the inspector could edit, here a plain one.
using System.Collections.Generic;

namespace RotaryHeart.Lib.SerializableDictionary
{
    public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
