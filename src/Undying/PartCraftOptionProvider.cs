/*
 * Supplies one craft option built from its embedded EmbedCraftData, depending on which platform
 * asks for it.
 */
using Undying.Actor;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Configs/PartCraftOptionProvider")]
    public class PartCraftOptionProvider : CraftOptionProvider
    {
        [SerializeField] EmbedCraftData craftData;

        [SerializeField] string GameDataId;
        
        public override CraftOption[] GetOptions(ICraftPlatform craftPlatform)
        {
            // A null platform gets the option, and a platform that is an IPartOwner gets it only
            // while PartInstalled is true; any other platform gets an empty array.
            if (craftPlatform == null)
                return new[]
                {
                    new CraftOption()
                    {
                        craftData = this.craftData,
                    },
                };
            if (craftPlatform is IPartOwner partOwner && partOwner.PartInstalled)
            {
                return new[]
                {
                    new CraftOption()
                    {
                        craftData = this.craftData,
                    },
                };
            }
            return System.Array.Empty<CraftOption>();
        }
    }
}
