using UnityEngine;

namespace Undying
{
    /// <summary>
    /// What one material cell shows.
    /// </summary>
    public class MaterialCellData
    {
        public Sprite icon;
        public string name;
        public string desc;
        public string count;
        public bool isGray;
    }
}
