using UnityEngine;

namespace Undying.Actor
{
    public abstract class CookRecipeBase : ScriptableObject
    {
    }
}
