/*
 * Always returns a single option wrapping its RandomItemCraftData, for any platform including
 * null, with no part or platform check.
 */
using Undying.Actor;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Configs/RandomItemCraftOptionProvider")]
    public class RandomItemCraftOptionProvider : CraftOptionProvider
    {
        [SerializeField] private RandomItemCraftData craftData;

        public override CraftOption[] GetOptions(ICraftPlatform craftPlatform)
        {
            return new[]
            {
                new CraftOption()
                {
                    craftData = this.craftData,
                },
            };
        }
    }
}
