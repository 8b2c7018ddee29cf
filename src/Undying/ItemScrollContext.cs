using System;

namespace Undying
{
    /// <summary>
    /// State an item scroll view shares with its cells: the selected index (-1 for none) and what
    /// runs when a cell is clicked.
    /// </summary>
    public class ItemScrollContext
    {
        public int SelectedIndex = -1;
        public Action<int> OnCellClicked;
    }
}
