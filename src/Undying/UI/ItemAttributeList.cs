/*
 * Shows a list of item attributes as pooled AttributeItem rows parented to this object, clearing
 * the previous rows on each call and returning them to the pooler.
 */
using System.Collections.Generic;
using Undying.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Undying.UI
{
    public class ItemAttributeList : MonoBehaviour
    {
        [SerializeField]
        private string poolName = "AttributeItem";
        
        [SerializeField] private GameObjectPooler attributeItemPooler;

        private List<GameObject> showingAttributes = new List<GameObject>();

        public void ShowAttributes(List<ItemAttribute> attributes)
        {
            Clear();
            // A null list still clears the previous rows and then shows nothing.
            if (attributes == null) return;

            for(int i = 0;i<attributes.Count;i++)
            {
                var item = attributeItemPooler.GetPooledObject(poolName);
                showingAttributes.Add(item);
                item.transform.SetParent(transform);
                item.SetActive(true);
                var attributeItem = item.GetComponent<AttributeItem>();

                var iconSprite = SingletonData.AttributeIconConfig.GetAttributeIconSprite(attributes[i].attributeId);

                // Values are rounded and clamped to -100 through 100, and a plus sign is added
                // when the raw value is positive: 12.6 shows +13, -150 shows -100, 0.3 shows +0.
                int valueInt = Mathf.Clamp(Mathf.RoundToInt(attributes[i].value), -100, 100);
                string valueStr = valueInt.ToString();
                if(attributes[i].value > 0)
                {
                    valueStr = valueStr.Insert(0, "+");
                }

                // Native size is off, so icons keep the row's layout size.
                attributeItem.Show(iconSprite, valueStr, false, attributes[i].isBonus);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < showingAttributes.Count; i++)
            {
                attributeItemPooler.ReturnToPool(showingAttributes[i].gameObject, poolName);
                // Rows are moved back under the pooler so they leave this list's hierarchy.
                showingAttributes[i].gameObject.transform.SetParent(attributeItemPooler.transform);
            }

            showingAttributes.Clear();
        }
    }
}
