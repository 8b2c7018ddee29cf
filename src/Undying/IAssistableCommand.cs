using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A command of the main character that the partner may join to help.
    /// </summary>
    public interface IAssistableCommand : ICharacterCommand
    {
        bool Assistable { get; }
        string CommandId { get; }
        bool PartnerJoined { get; }
        (Vector3 position, Vector3 forward) AssistAnchor { get; }
        void OnPartnerJoin();
    }
}
