/*
 * Finds extra craft data for an item by searching every provider's options in array order and
 * returning the first craft data that targets the item, or null.
 */
using System.Linq;
using UnityEngine;

namespace Undying.Actor
{
    [CreateAssetMenu(menuName = "Undying/Database/AdditionalCraftDatabase")]
    public class AdditionalCraftDatabase : ScriptableObject
    {
        [SerializeField] CraftOptionProvider[] providers;

        public void InitDatabase()
        {
            
        }

        public ICraftData GetAdditionalCraftData(string itemId)
        {
            // A null platform is passed, so providers are queried without any platform context.
            foreach (var option in providers.SelectMany(provider => provider.GetOptions(null), (_, option) => option.craftData))
            {
                if (option.TargetItemContains(itemId))
                {
                    return option;
                }
            }

            return null;
        }
    }
}
