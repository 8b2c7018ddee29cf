/*
 * Marks a footprint clue interactable once gameplay starts, but only when the main player is
 * IAnling and CodyService reports HasLeave. Being checked, directly or when the found-Cody event
 * fires, makes it unavailable and raises onChecked.
 */
using System.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Events;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class CodyCluesBehaviour : MonoBehaviour, IInteractTarget
    {
        [SerializeField] private VoidEvent foundCodyEvent;
        [SerializeField] private UnityEvent onChecked;
        
        private bool _hasChecked;
        private bool _active;

        public bool Available => _active && !_hasChecked;
        public float InteractDistance => 10;
        public int Priority => 0;
        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation("Interact_Cody_Footprints");;
        }
        
        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }
        public bool TryCast<T>(out T target) where T : class
        {
            // Never yields a cast target, whatever T is.
            target = null;
            return false;
        }
        public bool Active => _active;
        private async void Start()
        {
            // Registered before the wait so a found-Cody event during loading still marks the clue
            // checked.
            foundCodyEvent.Register(OnFoundCody);
            
            while (GameStateService.CurrentGameState != GameState.Gaming)
            {
                // Resumes on a later frame, polling until the game state is Gaming.
                await Task.Yield();
            }

            if (CharacterService.GetMainPlayer() is IAnling && CodyService.HasLeave)
            {
                _active = true;
            }
            else
            {
                SetChecked();
            }
        }

        private void OnDestroy()
        {
            foundCodyEvent.Unregister(OnFoundCody);
        }

        public void SetChecked()
        {
            _hasChecked = true;
            // Fires on each call; nothing stops a second call from invoking it again.
            onChecked?.Invoke();
        }

        private void OnFoundCody()
        {
            _active = false;
            SetChecked();
        }
    }
}
