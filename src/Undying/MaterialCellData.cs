using System;

namespace Undying
{
    [Serializable]
    public class MaterialCellData
    {
    }
}
