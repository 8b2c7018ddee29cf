using System;

namespace Undying.Item
{
    [Serializable]
    public class RandomDisassembleItemConfig
    {
    }
}
