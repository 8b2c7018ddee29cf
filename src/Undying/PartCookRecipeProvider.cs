/*
 * Config asset that offers its single extra cook recipe only to cook platforms with a part
 * installed, and returns null to any other platform.
 */
using Undying.Actor;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Configs/PartCookRecipeProvider")]
    public class PartCookRecipeProvider : AdditionalCookRecipeProvider
    {
        [SerializeField]
        private CookRecipeBase recipe;

        public override CookRecipeBase GetRecipes(CookPlatformBehaviour cookPlatform)
        {
            if (cookPlatform.PartInstalled)
            {
                return recipe;
            }

            return null;
        }
    }
}
