/*
 * Tracks whether the player is in the take-care-of-partner state and mirrors it into a UnityAtoms
 * BoolVariable. Entering deactivates the current main player and remembers it, and exiting
 * reactivates that same player. OnLoad resets the state to false and registers the check with
 * CharacterService.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityAtoms.BaseAtoms;
using Undying.Service;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Cody/TakeCarePartnerSystem")]
    public class TakeCarePartnerSystem : GameSystem.GameSystemBase
    {
		public static TakeCarePartnerSystem Instance;
        
        [SerializeField]
        private BoolVariable inTakeCareState;

        /// <summary>
        /// Internal copy of the state; CheckInTakeCarePartnerState reads this field, not the
        /// BoolVariable.
        /// </summary>
        private bool _inTakeCareOfSickCodyState;

        protected override void OnLoad()
        {
            Instance = this;
            _inTakeCareOfSickCodyState = false;
            inTakeCareState.Value = false;

            // CharacterService answers its take-care check through this system only after this
            // delegate is set.
            CharacterService.CheckInTakeCareStateImpl = CheckInTakeCarePartnerState;
        }

        protected override void OnUnload()
        {
            Instance = null;
            _inTakeCareOfSickCodyState = false;
        }

        /// <summary>
        /// Static, so Exit reactivates the player deactivated on Enter even if the main player
        /// changes in between.
        /// </summary>
        private static IMainPlayer _mainPlayerCache;

        /// <summary>
        /// Returns false when no instance is loaded.
        /// </summary>
        public static bool CheckInTakeCarePartnerState()
        {
	        if (Instance == null)
	        {
		        return false;
	        }
	        return Instance._inTakeCareOfSickCodyState;
        }
        
        /// <summary>
        /// Requires a loaded instance, since Instance is used without a null check; a null main
        /// player is cached as null and nothing is deactivated.
        /// </summary>
        public static void EnterTakeCarePartnerState()
        {
	        var player = CharacterService.GetMainPlayer();
	        _mainPlayerCache = player;
	        player?.Deactivate();
	        Instance._inTakeCareOfSickCodyState = true;
	        Instance.inTakeCareState.Value = true;
        }

        /// <summary>
        /// Calling Exit without a prior Enter just clears the flags, because the cached player is
        /// null.
        /// </summary>
        public static void ExitTakeCarePartnerState()
        {
	        _mainPlayerCache?.Activate();
	        Instance._inTakeCareOfSickCodyState = false;
	        Instance.inTakeCareState.Value = false;
        }
    }
}
