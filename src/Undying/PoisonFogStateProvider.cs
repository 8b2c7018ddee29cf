/*
 * Base component whose subclasses answer whether poison fog is present.
 */
using UnityEngine;
namespace Undying
{
    /// <summary>
    /// 提供<see cref="PoisonFog"/>的状态
    /// </summary>
    public abstract class PoisonFogStateProvider : MonoBehaviour
    {
        public abstract bool HavePoisonFog { get; }
    }
}
