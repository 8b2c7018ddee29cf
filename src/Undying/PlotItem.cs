/*
 * A plot item asset with a tag, model and action ids, a hidden flag, photo or text content, note
 * fields, and flags for triggering events and notebook delivery, plus a location id.
 */
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Data/PlotItem")]
    public class PlotItem : IGameData
    {
        public string Name;
        public PlotTag Tag;
        public string ModelID;

        public string Action;

        //物品隐藏 检索状态 隐藏状态下物品表无法查看物品；显示状态下物品表可以查看
        public bool Hidden;

        public string infoType; //照/文
        public string photo;
        public string text;
        
        public string pt_note;
        public string pt_explain;
        public string title;

        public bool triggerEvent; //发现之后是否触发剧情
        public bool sendNote;      //传递到笔记本内
        public string locationId; //传送到玩家的位置
        
        
        /// <summary>
        /// The id is Name, not a separate id field.
        /// </summary>
        public override string GetId()
        {
            return Name;
        }
    }
}
