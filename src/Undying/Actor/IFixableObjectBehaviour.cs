using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// A broken object that a character fixes with materials, and whose fix can be taken off
    /// again for what it gives back.
    /// </summary>
    public interface IFixableObjectBehaviour
    {
        GameObject GameObject { get; }

        Transform Anchor { get; }

        bool HasFixed { get; }

        bool CanRemoveFix { get; }

        bool PopupWindow { get; }

        string FixInteractId { get; }

        string FixInteractNameTerm { get; }

        bool GetFixInteractNameTermByInteractId { get; }

        string RemoveFixInteractId { get; }

        ItemMaterial[] ItemRequirement { get; }

        ItemMaterial[] RemoveFixOutput { get; }

        void OnFixed();

        void OnRemoveFix();
    }
}
