/*
 * Records whether a raid area has been raided, and shows or hides the area, its door objects and
 * its trigger collider to match. Bind receives the actor info and applies it; a new actor info
 * starts unraided. While the trigger is active, the main player entering or leaving it is passed
 * to the NPC named by the scene mark, until that NPC's raid flag is set. RaidSuccess hides the
 * area, plays the optional timeline, swaps the door objects and records the raid.
 */
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    // RaidAreaActorInfo
    public class RaidAreaActorInfo : GameActor
    {
        /// <summary>
        /// Set by RaidSuccess and read by InitRaidArea to restore the scene.
        /// </summary>
        public bool _isRaided;
    }

    // NPCRaidAreaBehaviour
    public class NPCRaidAreaBehaviour : MonoActorBehaviour<RaidAreaActorInfo>
    {
        [SerializeField] private GameObject _doorActor;
        /// <summary>
        /// Shown only once raided, the reverse of _doorActor.
        /// </summary>
        [SerializeField] private GameObject _doorBahviour;
        [SerializeField] private PlayableDirector animationPlayer;
        [SerializeField] private Collider _col;
        [SerializeField] private SceneNPCMark _npcMark;
        /// <summary>
        /// Assigned in Bind; IsRaided and RaidSuccess read it, so they need Bind to have run.
        /// </summary>
        private RaidAreaActorInfo _raidActorInfo;

        public override void Bind(RaidAreaActorInfo actor)
        {
            _raidActorInfo = actor;
            this.InitRaidArea();
        }

        public override RaidAreaActorInfo Get_NewActor()
        {
            return new RaidAreaActorInfo() {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                _isRaided = false
            };
        }

        #region Properies
        public bool IsRaided {
            get {
                return _raidActorInfo._isRaided;
            }
        }
        #endregion

        private void InitRaidArea()
        {
            // Deactivating this object when it is already raided also stops its trigger callbacks.
            this.gameObject.SetActive(!_raidActorInfo._isRaided);
            if(_doorActor != null) {
                _doorActor.SetActive(!_raidActorInfo._isRaided);
            }
            if(_doorBahviour != null) {
                _doorBahviour.SetActive(_raidActorInfo._isRaided);
            }
            _col.enabled = !_raidActorInfo._isRaided;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (CharacterService.GetMainPlayer() == null) {
                return;
            }
            // Compares transforms, so only a collider on the player's own transform counts.
            if(other.transform == CharacterService.GetMainPlayer().GetTransform()) {
                TryRaid(true);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (CharacterService.GetMainPlayer() == null) {
                return;
            }
            if (other.transform == CharacterService.GetMainPlayer().GetTransform()) {
                TryRaid(false);
            }
        }

        /// <summary>
        /// Only NPCs of type NPCControllerNormalAI or a subclass react; once their raid flag is
        /// set, entering or leaving no longer changes their raid attempt.
        /// </summary>
        private void TryRaid(bool goRaid) {
            var npc = NPCSystem.instance.GetNPCController(_npcMark._npcId);
            var normalAI = npc as NPCControllerNormalAI;
            if(normalAI != null) {
                if (normalAI.NpcBlackboard._raidFlag == false) {
                    normalAI.TryRaid(goRaid);
                }
            }
        }

        public void RaidSuccess() {
            this.gameObject.SetActive(false);
            if(animationPlayer != null) {
                animationPlayer.Play();
            }
            if (_doorActor) {
                _doorActor.SetActive(false);
            }
            if (_doorBahviour) {
                _doorBahviour.SetActive(true);
            }
            _col.enabled = false;
            _raidActorInfo._isRaided = true;
        }
    }
}
