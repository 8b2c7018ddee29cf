/*
 * Runs the mine rail cart as a saved actor that can carry the players between levels. Bind uses
 * one shared cart record on GameWorldBase.Instance.mineRailCart, creating it on first use. It
 * shows the cart only in the level named by that record. If players were riding when the level
 * changed, it places the cart at a level-specific progress and seats the players again once
 * gameplay resumes. OnPlayersEnter and OnPlayerExit keep the record's traveling flag in step. Each
 * frame, Update follows whichever path pathSelector reports while the cart is before the turnout's
 * cross area. CheckShouldStop halts the cart at blockDistance when the selected path differs from
 * the one it is on. PlayerExitCartAsyncOnlyForMineTask waits for binding and for any automatic
 * boarding, then takes the players out and moves them to the given anchors.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using PathCreation;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying
{
    [RequireComponent(typeof(GuidComponent))]
    public class MineRailCartBehaviour : RailCartBehaviour, Undying.Actor.IActorBehaviour<MineRailCart>
    {
        /// <summary>
        /// Distance along the current path that CheckShouldStop treats as a barrier when the
        /// current path and the selected path disagree.
        /// </summary>
        [SerializeField] private float blockDistance = 43;
        [SerializeField] private TurnoutBehaviour turnout;
        
        /// <summary>
        /// Set by TryBind whether or not binding succeeded; PlayerExitCartAsyncOnlyForMineTask
        /// waits on it.
        /// </summary>
        private bool hasTryBind;
        /// <summary>
        /// Set when WaitAndGetInCartAsync starts and when it finishes, so the exit task knows
        /// whether to wait for automatic boarding before taking the players out.
        /// </summary>
        private bool hasPlanToAutoEnterCart;
        private bool hasAutoEnterCart;
        
        private MineRailCart _mineRailCart;
        
        /// <summary>
        /// The id is a hash of the GameObject name, so two objects with the same name get the same
        /// actor id.
        /// </summary>
        public int GetActorId()
        {
            return Animator.StringToHash(this.name);
        }

        public Undying.Actor.IActor GetNewActor()
        {
            return Get_NewActor();
        }

        /// <summary>
        /// Actors that are not MineRailCart are rejected, but hasTryBind is still set, so anything
        /// waiting on it goes ahead either way.
        /// </summary>
        public bool TryBind(Undying.Actor.IActor actor)
        {
            var rtn = false;
            if (actor is MineRailCart data)
            {
                Bind(data);
                rtn = true;
            }

            hasTryBind = true;

            return rtn;
        }

        public byte[] GetSerializedId()
        {
            GuidComponent guidComponent = GetComponent<GuidComponent>();
            // Without a GuidComponent, an error is logged and the bytes of Guid.Empty are returned
            // instead of a real id.
            if (guidComponent == null)
            {
                Debug.LogError($"Actor {this.name} 上没有GuidComponent 组件,无法存档", gameObject);
                return System.Guid.Empty.ToByteArray();
            }
            else
            {
                return guidComponent.GetGuid().ToByteArray();
            }
        }

        public bool Bound => _mineRailCart != null;
        public bool Traveling => _mineRailCart != null && _mineRailCart.traveling;

        /// <summary>
        /// The new record takes the current level id, so the cart first appears in the level where
        /// its record was created.
        /// </summary>
        public MineRailCart Get_NewActor()
        {
            return new MineRailCart()
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                levelId = LevelService.GetCurrentLevelId(),
            };
        }

        public void Bind(MineRailCart actor)
        {
            Debug.Log("dsfs : " + LevelService.GetCurrentLevelId());
            // The shared record on GameWorldBase, not the argument, becomes the bound state; it is
            // created from this object the first time any cart binds.
            if (GameWorldBase.Instance.mineRailCart == null)
            {
                GameWorldBase.Instance.mineRailCart = GetNewActor();
            }

            _mineRailCart = GameWorldBase.Instance.mineRailCart as MineRailCart;
            
            if (_mineRailCart != null)
            {
                var activeCart = _mineRailCart.levelId == LevelService.GetCurrentLevelId();
                
                // The object is deactivated in every level except the one stored in the record.
                gameObject.SetActive(activeCart);
                
                // traveling still being true on bind means the players were in the cart when the
                // previous level was left.
                if (activeCart && _mineRailCart.traveling)
                {
                    // 处理进出场景时矿车的进度
                    if (LevelService.GetCurrentLevelId() == "Forest_Mine_Interior_01")
                    {
                        // Each of the two mine levels sets its own entry progress, and
                        // Forest_Mine_01 also reverses the direction; any other level keeps the
                        // current distanceProgress.
                        SetRailCartPosByProgress(0.04f);
                    }
                    else if (LevelService.GetCurrentLevelId() == "Forest_Mine_01")
                    {
                        SetRailCartPosByProgress(0.8f);
                        SwitchDirection();
                    }

                    UpdatePositionByDistance(distanceProgress);
                    
                    // traveling is cleared here. WaitAndGetInCartAsync later calls OnPlayersEnter,
                    // which sets it back to true once the players are seated again.
                    WaitAndGetInCartAsync(gameObject.GetCancellationTokenOnDestroy()).Forget();
                    _mineRailCart.traveling = false;
                }
            }
        }

        /// <summary>
        /// SetLevelId, OnPlayersEnter and OnPlayerExit dereference _mineRailCart directly, so they
        /// need a successful Bind first.
        /// </summary>
        public void SetLevelId(string levelId)
        {
            _mineRailCart.levelId = levelId;
        }

        public override void OnPlayersEnter(IEnumerable<ICarrierUser> players)
        {
            base.OnPlayersEnter(players);
            _mineRailCart.traveling = true;
        }

        public override void OnPlayerExit()
        {
            base.OnPlayerExit();
            _mineRailCart.traveling = false;
        }

        /// <summary>
        /// The wait checks the game state on each TimeUpdate and is cancelled when this object is
        /// destroyed. The main player is always added, and the partner only when one exists.
        /// OnPlayersEnter runs before each player's OnEnterCarrier.
        /// </summary>
        private async UniTaskVoid WaitAndGetInCartAsync(System.Threading.CancellationToken token)
        {
            hasPlanToAutoEnterCart = true;
            await UniTask.WaitUntil(() => GameStateService.CurrentGameState == GameState.Gameplay, PlayerLoopTiming.TimeUpdate, token);
            
            var mainCharacter = CharacterService.GetMainPlayer() as ICarrierUser;
            var partnerCharacter = CharacterService.GetPartnerPlayer() as ICarrierUser;
            var players = new List<ICarrierUser>() { mainCharacter };
            if (partnerCharacter != null)
            {
                players.Add(partnerCharacter);
            }
            
            OnPlayersEnter(players);
            foreach (var player in players)
            {
                player.OnEnterCarrier(this);
            }

            hasAutoEnterCart = true;
        }

        /// <summary>
        /// Both cases stop the cart when one path is Path1 and the other is Path2, the cart is at
        /// or past blockDistance, and the target is before it. Example: blockDistance 43,
        /// distanceProgress 50, target 40, current Path2 and selected Path1 gives true. With
        /// matching paths or other path names, the cart never stops here.
        /// </summary>
        protected override bool CheckShouldStop(float targetPoint)
        {
            bool result = false;
            // Case 1: On Path2, at/beyond block distance, moving toward switch area, Path1 state is dangerous
            if (currentPath.name == "Path2" && pathSelector.GetPath().name == "Path1"
                                            && distanceProgress >= blockDistance && targetPoint < blockDistance)
            {
                result = true;
            }

            // Case 2: On Path1, at/beyond block distance, moving toward switch area, Path2 state is dangerous
            if (currentPath.name == "Path1" && pathSelector.GetPath().name == "Path2"
                                            && distanceProgress >= blockDistance && targetPoint < blockDistance)
            {
                result = true;
            }
            

            return result;
        }

        protected override void Update()
        {
            base.Update();
            
            // 检查是否需要切换Path
            if (pathSelector && CheckShouldSwitchPath(distanceProgress, out var systemDesiredPath))
            {
                currentPath = systemDesiredPath;
                Debug.Log("切换Path:" + currentPath.name);
            }
        }

        /// <summary>
        /// Without a turnout, the cart never switches. Switching is allowed only before
        /// turnout.CrossAreaRange.x, so the chosen path stays fixed inside the cross area. Example:
        /// with CrossAreaRange.x 20, at distance 10 with the selector on Path2 and the cart on
        /// Path1, this returns Path2.
        /// </summary>
        private bool CheckShouldSwitchPath(float distance, out PathCreator desiredPath)
        {
            if (turnout == null)
            {
                desiredPath = null;
                return false;
            }
            
            desiredPath = null;
            if (distance < turnout.CrossAreaRange.x)
            {
                // Get system desired path (synchronize state)
                desiredPath = pathSelector.GetPath();
            
                // Hot-swap paths when state changes
                if (desiredPath != null && currentPath != desiredPath)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The waits use the default token, so they are not cancelled when the object is destroyed.
        /// When the main player is not Anling, nothing happens.
        /// </summary>
        public async UniTaskVoid PlayerExitCartAsyncOnlyForMineTask(Transform anlingAnchor, Transform codyAnchor)
        {
            await UniTask.WaitUntil(() => hasTryBind, PlayerLoopTiming.TimeUpdate, default);
            
            if (WorldService.GetMainPlayerType() != MemberType.Anling)
            {
                return;
            }
            
            // When automatic boarding was planned, the task waits for it to finish before taking
            // the players out, so exiting cannot run before entering. OnPlayerExit then clears
            // traveling.
            if (hasPlanToAutoEnterCart)
            {
                await UniTask.WaitUntil(() => hasAutoEnterCart, PlayerLoopTiming.TimeUpdate, default);
                
                var mainCharacter = CharacterService.GetMainPlayer() as ICarrierUser;
                var partnerCharacter = CharacterService.GetPartnerPlayer() as ICarrierUser;
                var players = new List<ICarrierUser>() { mainCharacter };
                if (partnerCharacter != null)
                {
                    players.Add(partnerCharacter);
                }
                
                foreach (var player in players)
                {
                    player.OnExitCarrier();
                }
                
                OnPlayerExit();
            }
            
            // Each character is placed at its anchor and turned to face along the anchor's forward
            // direction; a player who is not the expected controller type is left where they are.
            var anlingCharacterController = CharacterService.GetMainPlayer() as MainCharacterController<GameCharacter.Anling>;
            if (anlingCharacterController != null)
            {
                anlingCharacterController.SetPosition(anlingAnchor.position);
                anlingCharacterController.RotateTo(anlingAnchor.position + anlingAnchor.forward);
            }
            
            var codyCharacterController = CharacterService.GetPartnerPlayer() as PartnerCharacterController<GameCharacter.Cody>;
            if (codyCharacterController != null)
            {
                codyCharacterController.SetPosition(codyAnchor.position);
                codyCharacterController.RotateTo(codyAnchor.position + codyAnchor.forward);
            }
        }
    }
}
