/*
 * A trigger zone that counts players inside it and starts level changes. A player entering raises
 * a Bolt custom event, unless their entity has DisableTeleportTemporarily. A mine rail cart
 * entering is sent straight to the level named in the object's Bolt variables. Players are
 * recognised by the Character layer, the "player" tag and an IPlayer component. Rail carts are
 * recognised by the Actor layer and a MineRailCartBehaviour component.
 */
using System;
using Bolt;
using Undying;
using Undying.EventBus;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Undying.Actor
{
    public class TouchDoorBehaviour : MonoBehaviour, IInteractTarget
    {
        [SerializeField] private bool enableInteract = true;
        [SerializeField] private SpawnPoint spawnPoint;

        /// <summary>
        /// The interaction interface is met with no dialog title and no cast target. Interaction is
        /// allowed as long as enableInteract is set.
        /// </summary>
        public bool Available => enableInteract;
        public float InteractDistance => 10.0f;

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

        public int PlayerCountInTouchArea => _playersInTouchArea.Count;
        /// <summary>
        /// The implicit Unity bool check falls back to the fixed "SpawnPoint_1" when no spawn point
        /// is assigned.
        /// </summary>
        public string SpawnPointId => spawnPoint ? spawnPoint.Id : "SpawnPoint_1";
        /// <summary>
        /// Set of IPlayer references, so entering twice without leaving counts once.
        /// </summary>
        readonly HashSet<IPlayer> _playersInTouchArea = new HashSet<IPlayer>();

        int _characterLayerMask;
        int _actorLayerMask;

        /// <summary>
        /// Both masks stay 0 until Start runs, and until then no collider is recognised as a player
        /// or rail cart.
        /// </summary>
        private void Start()
        {
            _characterLayerMask = LayerMask.GetMask("Character");
            _actorLayerMask = LayerMask.GetMask("Actor");
        }

        private void OnTriggerEnter(Collider other)
        {
            var player = GetPlayer(other);
            if (player != null)
            {
                OnPlayerEnter(player);
                return;
            }

            // A collider that is a player is never also checked as a rail cart.
            var railCart = GetMineRailCart(other);
            if (railCart != null)
            {
                OnRailCartEnter(railCart);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            var player = GetPlayer(other);
            if (player != null)
            {
                OnPlayerExit(player);
            }
        }

        private IPlayer GetPlayer(Collider other)
        {
            //如果碰撞体的层是Character并且tag为player

            if ((1 << other.gameObject.layer & _characterLayerMask) > 0
                && other.gameObject.CompareTag("player")
                && other.TryGetComponent<IPlayer>(out var player))
            {
                return player;
            }

            return null;
        }

        private MineRailCartBehaviour GetMineRailCart(Collider other)
        {
            // Shift binds tighter than &, so this tests the collider's layer bit against the mask.
            if ((1 << other.gameObject.layer & _actorLayerMask) > 0
                && other.TryGetComponent<MineRailCartBehaviour>(out var railCart))
            {
                return railCart;
            }

            return null;
        }

        private void OnPlayerEnter(IPlayer player)
        {
            // The player is counted before the teleport check, so PlayerCountInTouchArea includes
            // players who do not trigger the event.
            _playersInTouchArea.Add(player);
            if (player.Entity.TryGetComponent<DisableTeleportTemporarily>(out _))
            {
                return;
            }

            CustomEvent.Trigger(gameObject, "MainPlayerEnterArea");
        }

        private void OnPlayerExit(IPlayer player)
        {
            _playersInTouchArea.Remove(player);
        }

        private void OnRailCartEnter(MineRailCartBehaviour mineRailCartBehaviour)
        {
            CustomEvent.Trigger(gameObject, "MainPlayerInRailCartEnterArea");

            // The target level and spawn point come from Bolt object variables named "LevelId" and
            // "SpawnPointId" on this object. The cart is given the level id before the move.
            var flowMachine = Variables.Object(gameObject);
            var locationId = flowMachine.Get<string>("LevelId");
            mineRailCartBehaviour.SetLevelId(locationId);

            LevelService.GotoLevelFromSameLocation(LevelService.GetCurrentLevelId(), SpawnPointId, locationId,
                flowMachine.Get<string>("SpawnPointId"));
        }

        private int GetTotalPlayerCount()
        {
            return 2;
        }

        /// <summary>
        /// Same move as for the rail cart, but the target comes from the
        /// MultipleOptionsDoorAuthoing on this object.
        /// </summary>
        public void GotoLevelFromSameLocation()
        {
            var currentLevelId = LevelService.GetCurrentLevelId();
            var fromSpawnPointId = SpawnPointId;
            var door = GetComponent<MultipleOptionsDoorAuthoing>();
            var toLevelId = door.LevelId;
            var toSpawnPointId = door.SpawnPointId;
            LevelService.GotoLevelFromSameLocation(currentLevelId, fromSpawnPointId, toLevelId, toSpawnPointId);
        }
    }
}
