/*
 * Database of SofaGameData_Book entries, looked up by item id with the Item_ text removed.
 */
using Undying.GameData;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// Sofa游戏数据库_书籍
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/SofaGameDataBase_Book")]
    public class SofaGameDataBase_Book : GameDatabase<SofaGameData_Book>
    {
        /// <summary>
        /// 获取书籍数据
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public SofaGameData_Book GetBookData(string itemId)
        {
            // Replace removes every occurrence, not just a leading one; for example, Item_Novel
            // becomes Novel.
            var id = itemId.Replace("Item_", string.Empty);
            return GetData(id);
        }
    }
}
