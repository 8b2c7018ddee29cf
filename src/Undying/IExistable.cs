using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something in the world that can stop existing: destroyed, or switched off.
    /// </summary>
    public interface IExistable
    {
        bool IsActive { get; }
    }

    public static class ExistableExtensions
    {
        /// <summary>
        /// False for a null reference, a destroyed engine object, or one that is not active.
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
            return existable.IsActive;
        }
    }
}
