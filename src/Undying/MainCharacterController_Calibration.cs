/*
 * Exposes the character's world position and a velocity that is zero unless a subclass overrides
 * it; setting Position goes through the virtual SetPosition, so overrides apply.
 */
using Cysharp.Threading.Tasks;
using FMODUnity;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;


namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        #region 主角基础方法开发

        #region 基础表达

        public override Vector3 Position
        {
            get => transform.position;
            set => SetPosition(value);
        }

        public virtual Vector3 Velocity { get; } = Vector3.zero;
        
        #endregion
        #endregion
    }
}
