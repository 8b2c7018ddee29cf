/*
 * Runs an NPC's threat reaction to the player. Three independent reasons (locked on, in area,
 * stink) are kept as flags, and while any is set a search detector is switched on and watches both
 * player kinds. A caller must drive OnUpdate_Threat each frame. It repeats a dialog line on a
 * timer and advances the search. If the search reaches Active_Found, the threat ends and the NPC
 * turns hostile. The detector shuts down only once every flag is clear and its state is Normal,
 * either at once in DisableDetect or later from the state-change callback.
 */
using SF;
using UnityEngine;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    public class NPCThreatenController : MonoBehaviour
    {
        /// <summary>
        /// Handed to _searchDetector in Awake.
        /// </summary>
        [SerializeField] private SearchDetect.SearchDetectorInfo[] _detectors;
        [SerializeField] private CompHumanDetect _searchDetector;

        /// <summary>
        /// Looked up on the parent transform in Awake, so this component must sit on a child of the
        /// object holding NPCController.
        /// </summary>
        private NPCController npcController;

        /// <summary>
        /// Restarted whenever a line is spoken, so while the player stays a detector target a line
        /// repeats every talkInterval seconds.
        /// </summary>
        private STimer time_dialog = new STimer();
        [SerializeField] private float talkInterval = 8f;

        [SerializeField] private bool threaten_isLockedOn;
        [SerializeField] private bool threaten_isInArea;
        [SerializeField] private bool threaten_isStink;

        public bool IsThreaten_Stink => threaten_isStink;
        public bool IsThreaten_LockedOn => threaten_isLockedOn;

        /// <summary>
        /// True only when all three flags are cleared; the detector is shut down only then.
        /// </summary>
        private bool NotThreatening => !threaten_isInArea && !threaten_isLockedOn && !threaten_isStink;


        private void Awake()
        {
            npcController = transform.parent.GetComponent<NPCController>();
            _searchDetector.SetDetectors(_detectors);
            // Routes every detector state change to OnDetectStateChange.
            _searchDetector._stateChangeCallback = OnDetectStateChange;

            time_dialog.Restart(talkInterval);
        }

        /// <summary>
        /// Nothing happens while the detector component is disabled, so the dialog timer and the
        /// search only advance while a threat is active.
        /// </summary>
        public void OnUpdate_Threat()
        {
            if (_searchDetector.isActiveAndEnabled)
            {
                // A dead NPC clears every flag and disables the detector, which ends further
                // updates.
                if (npcController.Hp <= 0)
                {
                    ForceClear();
                    return;
                }

                if (time_dialog.OverTime())
                {
                    TryDialog();
                }

                _searchDetector.SearchUpdate(Time.deltaTime);
            }
        }

        #region Detector control

        /// <summary>
        /// Adding a reason while another is already set just raises one more flag. The player kinds
        /// stop being ignored so the detector can see them, and a line is tried at once.
        /// </summary>
        public void EnableDetect(NPCThreatenType type)
        {
            switch (type)
            {
                case NPCThreatenType.LockedOn:
                    threaten_isLockedOn = true;
                    break;
                case NPCThreatenType.InArea:
                    threaten_isInArea = true;
                    break;
                case NPCThreatenType.Stink:
                    threaten_isStink = true;
                    break;
            }

            npcController._isThreatening = true;

            _searchDetector.SetIgnore(false, SearchDetectorUserType.Player);
            _searchDetector.SetIgnore(false, SearchDetectorUserType.Player_Weak);

            _searchDetector.enabled = true;
            TryDialog();
        }

        /// <summary>
        /// Clearing one reason keeps the threat while others remain. For example, with LockedOn and
        /// Stink set, DisableDetect(LockedOn) leaves Stink true and changes nothing else.
        /// </summary>
        public void DisableDetect(NPCThreatenType type)
        {
            switch (type)
            {
                case NPCThreatenType.LockedOn:
                    threaten_isLockedOn = false;
                    break;
                case NPCThreatenType.InArea:
                    threaten_isInArea = false;
                    break;
                case NPCThreatenType.Stink:
                    threaten_isStink = false;
                    break;
            }

            if (NotThreatening)
            {
                // With all flags clear, TryDialog picks "Threaten_Down". It runs before the player
                // is ignored, while the target check can still pass.
                TryDialog();

                _searchDetector.SetIgnore(true, SearchDetectorUserType.Player);
                _searchDetector.SetIgnore(true, SearchDetectorUserType.Player_Weak);

                // If a search is still in progress, release waits until the callback reports
                // Normal.
                if (_searchDetector.GetCurrentDetectState == SearchDetectState.Normal)
                {
                    ReleaseThreaten();
                }
            }
        }

        private void ReleaseThreaten()
        {
            npcController._isThreatening = false;
            _searchDetector.Clear();
            _searchDetector.enabled = false;
        }

        #endregion

        /// <summary>
        /// Unlike DisableDetect, this skips the dialog and the detector-state check and releases at
        /// once.
        /// </summary>
        public void ForceClear()
        {
            threaten_isLockedOn = threaten_isInArea = threaten_isStink = false;

            _searchDetector.SetIgnore(true, SearchDetectorUserType.Player);
            _searchDetector.SetIgnore(true, SearchDetectorUserType.Player_Weak);

            ReleaseThreaten();
        }

        private void OnDetectStateChange(SearchDetectState state)
        {
            switch (state)
            {
                case SearchDetectState.Normal:
                    if (NotThreatening)
                    {
                        ReleaseThreaten();
                    }
                    break;
                case SearchDetectState.Active_Found:
                    // A found player ends the threat, makes the NPC hostile, and adds 5 hatred
                    // toward the player on the NPC's own detector. The hatred step is skipped if
                    // the main player does not implement ISearchTargetUserProvider.
                    ForceClear();
                    NPCService.SetNpcFriendshipToLv(npcController.NpcId, NpcRelationshipV2.Hostile, true);
                    var player = CharacterService.GetMainPlayer() as ISearchTargetUserProvider;
                    if (player != null)
                    {
                        npcController.GetSearchDetector.AddAtkHatred(player.GetSearchTargetUser(), 5f, null);
                    }

                    break;
            }
        }

        /// <summary>
        /// Speaks only if the main player exists and is among the detector's targets. Priority is
        /// LockedOn, then InArea, then "Threaten_Down" when nothing is set. With only Stink set, no
        /// line plays but the timer still restarts.
        /// </summary>
        private void TryDialog()
        {
            if (CharacterService.GetMainPlayer() == null) return;
            if (!_searchDetector.ContainsTarget(CharacterService.GetMainPlayer().GetTransform())) return;

            time_dialog.Restart(talkInterval);

            if (threaten_isLockedOn)
            {
                npcController.TriggerEvent("Threaten_UpAim");
                return;
            }

            if (threaten_isInArea)
            {
                npcController.TriggerEvent("Threaten_UpArea");
                return;
            }

            if (NotThreatening)
            {
                npcController.TriggerEvent("Threaten_Down");
            }
        }
    }
}
