/*
 * Asset base type that lists craft options available at a platform.
 */
using Undying.Actor;
using UnityEngine;
namespace Undying
{
    public abstract class CraftOptionProvider : ScriptableObject
    {
        public abstract CraftOption[] GetOptions(ICraftPlatform craftPlatform);
    }
}
