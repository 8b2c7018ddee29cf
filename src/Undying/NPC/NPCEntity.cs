/*
 * Runtime NPC that owns attribute objects built from its config. Create clears any earlier
 * attributes and then asks the factory for base, life and social attributes. Each result is kept
 * in a list and in a map keyed by attribute name, and the base and life attributes are also cached
 * in typed fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying.NPC
{
    public sealed class NPCEntity 
    {
        public string NPCId;
        
        // 基础属性
        public NPCBaseAttribute _baseAttribute;
        public NPCLifeAttribute _lifeAttribute;

        private NewNPCData _data;
        public NPCBaseAttribute BaseAttribute => _baseAttribute;
        public NPCLifeAttribute LifeAttribute => _lifeAttribute;

        public NewNPCData Data => _data;

        private List<INPCAttribute> _attributes = new List<INPCAttribute>();
        private Dictionary<string, INPCAttribute> _attributesMap = new Dictionary<string, INPCAttribute>();
        
        public NPCEntity(string npcId)
        {
            NPCId = npcId;
        }

        public void Create(NewNPCData data)
        {
            // Clears the list and map so that creating again does not add duplicates; the typed
            // fields are overwritten right after.
            this.Destroy();
            _data = data;
            _baseAttribute = this.AddAttribute(data.BaseData) as NPCBaseAttribute;
            _lifeAttribute = this.AddAttribute(data.LifeData) as NPCLifeAttribute;
            this.AddAttribute(data.SocialData);
        }

        private INPCAttribute AddAttribute(INPCData data)
        {
            // Disabled data yields null, so LifeAttribute is null when the life data is disabled.
            if (data.IsEnabled())
            {
                var attr = NPCAttributeFactory.CreateAttribute(data);
                if (attr != null)
                {
                    // The indexer replaces an existing attribute with the same name instead of
                    // throwing.
                    _attributesMap[attr.GetName()] = attr;
                    _attributes.Add(attr);
                }

                return attr;
            }

            return null;
        }

        public void Destroy()
        {
            _attributes.Clear();
            _attributesMap.Clear();
        }

        public INPCAttribute GetAttribute(string name)
        {
            // The indexer throws KeyNotFoundException for a name that was never added, for example
            // "life" when the life data was disabled.
            return _attributesMap[name];
        }
    }
}
