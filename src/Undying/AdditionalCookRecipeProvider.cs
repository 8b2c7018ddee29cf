/*
 * Asset base type that supplies extra cook recipes for a cook platform.
 */
using Undying.Actor;
using UnityEngine;
namespace Undying
{
    public abstract class AdditionalCookRecipeProvider : ScriptableObject
    {
        public abstract CookRecipeBase GetRecipes(CookPlatformBehaviour cookPlatform);
    }
}
