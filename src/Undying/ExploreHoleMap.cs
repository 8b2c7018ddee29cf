/*
 * Stores a square grid of cell elements, where an item cell holds an item, a drop rate, a pressure
 * range and a cell type. ExploreHole is a serializable actor that records the items still left and
 * whether the hole has been found.
 */
using System;
using System.Collections.Generic;
using Undying.Actor;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    public abstract class ExploreHoldMapCellElement
    {
    }

    public class ExploreHoldMapItemCell : ExploreHoldMapCellElement
    {
        public ItemInfo item;
        public float dropRate;
        public int minPressure;
        public int maxPressure;
        public CellType type;

        public ExploreHoldMapItemCell(ItemInfo itemInfo, float rate, int min, int max, CellType type)
        {
            item = itemInfo;
            dropRate = rate;
            minPressure = min;
            maxPressure = max;
            this.type = type;
        }
    }
    
    public class ExploreHoleMap
    {
        /// <summary>
        /// Indexed [x, y]; both sides are equal, so Size reads the first dimension.
        /// </summary>
        private ExploreHoldMapCellElement[,] grid;

        public int Size => grid.GetLength(0);
        
        public ExploreHoleMap(int size)
        {
            grid = new ExploreHoldMapCellElement[size, size];
        }

        /// <summary>
        /// Coordinates outside 0 to Size - 1 throw IndexOutOfRangeException.
        /// </summary>
        public ExploreHoldMapCellElement GetCell(int x, int y)
        {
            return grid[x, y];
        }

        public void SetCell(int x, int y, ExploreHoldMapCellElement element)
        {
            grid[x, y] = element;
        }

        /// <summary>
        /// Empties every cell but keeps the grid size.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < Size; i++)
            {
                for (int j = 0; j < Size; j++)
                {
                    grid[i, j] = null;
                }
            }
        }
    }
    
    [Serializable]
    public class ExploreHole : GameActor
    {
        public List<ItemInfo> remainItems;
        public bool discovered;
    }
}
