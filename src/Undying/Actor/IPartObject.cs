using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// A part fixed onto something, removed with a tool that loses endurance.
    /// </summary>
    public interface IPartObject
    {
        GameObject Entity { get; }

        Transform AnlingAnchor { get; }

        Transform CodyAnchor { get; }

        string InteractId { get; }

        string ToolItemId { get; }

        float ToolEnduranceCost { get; }

        ItemInfo Remove();
    }

    /// <summary>
    /// A platform that takes a part item to expand what it can make.
    /// </summary>
    public interface IPartOwner
    {
        string PartItemId { get; }

        bool PartInstalled { get; }

        string ExpandInteractId { get; }

        void Install();
    }
}
