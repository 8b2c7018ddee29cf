using System;

namespace Undying
{
    public class WeightedList<T>
    {
    }
}
