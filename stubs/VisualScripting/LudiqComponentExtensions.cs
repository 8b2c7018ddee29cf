// Stand-in for Ludiq's component helpers: get the component of a type, adding it when missing.
using UnityEngine;

namespace Ludiq
{
    public static class ComponentHolderProtocol
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.GetOrAddComponent<T>();
        }
    }
}
