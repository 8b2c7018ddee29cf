/*
 * Walks the partner to a storage spot and opens it in a dialog. Once the dialog closes, it reports
 * 1 to the callback if the spot is empty and 0 otherwise.
 */
using System.Threading.Tasks;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying.Entity
{
    public class ForkliftPuzzle : MonoBehaviour
    {
        [SerializeField] private Transform storageSpotAnchor;
        [SerializeField] private StorageSpotBehaviour storageSpot;

        public async void LetPartnerMoveToStorageSpotAndOpenIt(InteractAction interactHander)
        {
            var partner = CharacterService.GetPartnerPlayer();
            if (partner.CheckCanArrive(storageSpotAnchor.position) == false)
            {
                Debug.LogError("无法到达");
                return;
            }
            
            partner.CommandDestination = storageSpotAnchor.position;
            bool around = false;
            // Polls once per yield until the partner is within 0.5 units horizontally; height is
            // ignored, so standing at a different ground level still counts.
            while (!around)
            {
                var dir = storageSpotAnchor.position - partner.Position;
                dir.y = 0;
                around = dir.magnitude < 0.5f;
                await Task.Yield();
            }

            storageSpot.Open();
            GameUI.Instance.Dialog.Show("Dialog_StorageSpot").SendData(storageSpot);
            // Waits for the dialog to close before checking IsEmpty.
            while (GameUI.Instance.Dialog.IsShow("Dialog_StorageSpot"))
            {
                await Task.Yield();
            }

            if (storageSpot.IsEmpty)
            {
                interactHander?.Invoke(1);
            }
            else
            {
                interactHander?.Invoke(0);
            }
        }
    }
}
