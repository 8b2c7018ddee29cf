using System;

namespace Undying
{
    /// <summary>
    /// Marks a field of a data asset that is copied when the asset is copied from another.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldCopyMarkAttribute : Attribute
    {
    }
}
