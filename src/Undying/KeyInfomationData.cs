/*
 * Serializable record for one piece of key information. It holds string fields for an id, show and
 * hide rules, image ids, a description key and a comment. The two rule types are stored as text
 * and exposed as the ConditionType enum, so the inspector edits plain strings.
 */
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    public class KeyInfomationData
    {
        public enum ConditionType
        {
            TaskStart,
            TaskEnd,
            YarnNode,
            LocationInfoDistance,
            LocationInfoDirect,
            UnlockMap,
            GetItem,
            FirstArrive
        }

        [SerializeField] string id;
        [SerializeField] string showType;
        [SerializeField] string showCondition;
        [SerializeField] string noShowType;
        [SerializeField] string noShowCondition;
        [SerializeField] string imageIds;
        [SerializeField] string desKey;
        [SerializeField] string comment;


        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        
        public ConditionType ShowType
        {
            // Enum.Parse is case-sensitive and throws on a null, empty or unknown name, so the
            // stored text must exactly match a ConditionType member such as "GetItem".
            get { return (ConditionType)System.Enum.Parse(typeof(ConditionType), showType); }
            // Storing the member's name means any value set here reads back unchanged through the
            // getter.
            set { showType = value.ToString(); }
        }

        
        public string ShowCondition
        {
            get { return showCondition; }
            set { showCondition = value; }
        }

        
        public ConditionType NoShowType
        {
            // Follows the same parse rules as ShowType, so an unset noShowType throws when it is
            // read.
            get { return (ConditionType)System.Enum.Parse(typeof(ConditionType), noShowType); }
            set { noShowType = value.ToString(); }
        }

        
        public string NoShowCondition
        {
            get { return noShowCondition; }
            set { noShowCondition = value; }
        }

        
         public string ImageIds
        {
            get { return imageIds; }
            set { imageIds = value; }
        }

        
         public string DesKey
        {
            get { return desKey; }
            set { desKey = value; }
        }
        
        
         public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

         public int dayCount = 0;
    }
}
