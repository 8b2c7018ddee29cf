using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something in the world that can stop existing: destroyed, or switched off.
    /// </summary>
    public interface IExistable
    {
    }

    public static class ExistableExtensions
    {
        /// <summary>
        /// False for a null reference, a destroyed engine object, or a component whose object is
        /// not active.
        /// </summary>
        public static bool IsExist(this IExistable existable)
        {
            if (existable == null)
            {
                return false;
            }
            if (existable is Object engineObject && engineObject == null)
            {
                return false;
            }
            return !(existable is Component component) || component.gameObject.activeInHierarchy;
        }
    }
}
