using UnityEngine;

namespace Undying.GameCharacter
{
    /// <summary>
    /// A sick partner who is taken care of.
    /// </summary>
    public interface ISickPartner : Player.IPlayer
    {
        Transform Anchor { get; }
        void OnEnterTakeCare();
        void OnExitTakeCare();
    }
}
