/*
 * Maps each NPC config data type to its runtime attribute object and initializes that object with
 * the same data; NPCEntity calls it when it builds attributes.
 */
namespace Undying.NPC
{
    /// <summary>
    /// NPC属性对象工厂
    /// </summary>
    public class NPCAttributeFactory
    {
        public static INPCAttribute CreateAttribute(INPCData data)
        {
            INPCAttribute attr = null;

            // Base, life and social data get attributes; any other data type returns null without
            // Init.
            if (data is NPCBaseData)
                attr = new NPCBaseAttribute();
            else if (data is NPCLifeData)
                attr = new NPCLifeAttribute();
            else if (data is NPCSocialData)
                attr = new NPCSocialAttribute();

            if (attr != null)
            {
                attr.Init(data);
            }

            return attr;
        }
    }
}
