using System;

namespace Undying
{
    [Serializable]
    public class WeightedValue<T>
    {
    }
}
