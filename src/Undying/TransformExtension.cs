using UnityEngine;

namespace Undying
{
    public static class TransformExtension
    {
        /// <summary>
        /// Puts the transform under parent and zeroes its local position and rotation, with a
        /// scale of one.
        /// </summary>
        public static void SetParentAndReset(this Transform transform, Transform parent)
        {
            transform.SetParent(parent, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Adds a component of the type to the transform's object.
        /// </summary>
        public static T AddComponent<T>(this Transform transform) where T : Component
        {
            return transform.gameObject.AddComponent<T>();
        }
    }
}
