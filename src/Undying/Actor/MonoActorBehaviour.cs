using System;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// Base of the scene objects bound to a saved actor of type T. The actor id hashes the object's
    /// name; the serialized id is the Guid of its GuidComponent.
    /// </summary>
    public abstract class MonoActorBehaviour<T> : MonoBehaviour, IActorBehaviour<T> where T : class, IActor
    {
        private T _boundActor;

        public bool Bound => _boundActor != null;

        public abstract void Bind(T actor);

        public abstract T Get_NewActor();

        public int GetActorId()
        {
            return Animator.StringToHash(name);
        }

        /// <summary>
        /// Without a GuidComponent this logs an error and returns the empty Guid's bytes, which the
        /// level loader treats as "not saved".
        /// </summary>
        public virtual byte[] GetSerializedId()
        {
            var guidComponent = GetComponent<GuidComponent>();
            if (guidComponent == null)
            {
                Debug.LogError($"Actor {name} 上没有GuidComponent 组件,无法存档", gameObject);
                return Guid.Empty.ToByteArray();
            }
            return guidComponent.GetGuid().ToByteArray();
        }

        public IActor GetNewActor()
        {
            return Get_NewActor();
        }

        public bool TryBind(IActor actor)
        {
            if (actor is T typed)
            {
                _boundActor = typed;
                Bind(typed);
                return true;
            }
            return false;
        }
    }
}
