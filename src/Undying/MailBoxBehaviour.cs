/*
 * Makes a mailbox interactable only while the public save holds at least one Twitch drop reward.
 * It has no dialog title, casts to nothing, and puts its operation tip at its own position.
 */
using UnityEngine;
using Undying.Interaction;

namespace Undying
{
    public class MailBoxBehaviour : MonoBehaviour, IInteractTarget
    {
        public bool Available => PublicSave.Instance != null && PublicSave.Instance.twitchDropRewards != null && PublicSave.Instance.twitchDropRewards.Count > 0;

        public float InteractDistance => 10;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }
    }
}
