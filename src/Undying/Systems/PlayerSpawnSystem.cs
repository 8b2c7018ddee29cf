/*
 * Spawns the two player characters, Anling and Cody, from addressable prefabs and provides the
 * implementation behind several static service hooks. OnLoad sets the static Instance, gathers the
 * four prefab references and installs this object's methods into GameStateService, WorldService
 * and CharacterService, so it must run before those hooks are used. SpawnPlayerCharacters works
 * out the main player, resolves each character's spawn point, instantiates the matching prefab
 * synchronously, binds it to the world actor, then raises playerSpawnedEvent and sets Spawned. The
 * player fields behind CharacterService are changed only by AddPlayer, RemovePlayer and OnUnload,
 * which also releases prefab assets.
 */
using UnityEngine;
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityAtoms.BaseAtoms;
using UnityAtomsCustom;
using VoidEvent = UnityAtomsCustom.VoidEvent;
using Undying.World;
using Undying.Actor;
using System.Collections.Generic;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using Cysharp.Threading.Tasks;
using Undying.Service;
using System.Linq;

namespace Undying.Systems
{
    /// <summary>
    /// 【玩家生成系统】
    /// 负责游戏开始时生成玩家角色（安灵和珂迪）
    /// 
    /// 重要功能：
    /// 1. 根据存档中的MainPlayer类型生成对应的主角色
    /// 2. 禁用搭档的关卡中只生成主角
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/Player Spawn System")]
    public class PlayerSpawnSystem : GameSystemBase
    {
        // ========== 角色Prefab配置 ==========
        [SerializeField] AssetReferenceGameObject mainPlayerAnlingPrefab;     // 主角安灵的Prefab
        [SerializeField] AssetReferenceGameObject partnerCodyPrefab;          // 搭档珂迪的Prefab
        [SerializeField] AssetReferenceGameObject mainPlayerCodyPrefab;       // 主角珂迪的Prefab
        [SerializeField] AssetReferenceGameObject partnerAnlingPrefab;        // 搭档安灵的Prefab
        [SerializeField] TransformVariable mainPlayerTrans;                   // 主角的Transform变量
        /// <summary>
        /// Compared with LevelService.GetCurrentLevelId(); in a listed level only the main player
        /// is spawned and the partner is skipped.
        /// </summary>
        [SerializeField] string[] disablePartnerLevels;                       // 禁用搭档的关卡列表
        [SerializeField] bool isDream;
        /// <summary>
        /// Raised once after every character in a SpawnPlayerCharacters call has been handled; a
        /// null reference means nothing is raised.
        /// </summary>
        [SerializeField] VoidEvent playerSpawnedEvent;
        
        public static PlayerSpawnSystem Instance;                              // 单例
        /// <summary>
        /// Filled in OnLoad so that OnUnload can release each prefab reference; it stays null if
        /// OnLoad never ran, which is why OnUnload checks it.
        /// </summary>
        List<AssetReference> _prefabs;

        /// <summary>
        /// 初始化系统
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reload() 
        {
            // SubsystemRegistration runs before the first scene loads, so a stale Instance from an
            // earlier play session is cleared even when domain reload is off.
            Instance = null;
        }

        #region Public property

        /// <summary>
        /// Set true at the end of SpawnPlayerCharacters and false in OnUnload; GameStateService
        /// reads it through GetPlayerSpawned.
        /// </summary>
        public static bool Spawned { get; set; }
        #endregion

        #region GameSystemBase
        protected override void OnLoad() 
        {
            // Instance and _prefabs are set before the service hooks are installed, so both exist
            // by the time any service call reaches this object.
            Instance = this;

            _prefabs = new List<AssetReference>()
            {
                mainPlayerAnlingPrefab,
                partnerCodyPrefab,
                mainPlayerCodyPrefab,
                partnerAnlingPrefab
            };

            RegisterServiceImpl();
        }

        /// <summary>
        /// 生成玩家角色
        /// </summary>
        public void SpawnPlayerCharacters(Undying.World.IWorldCharacter[] characters){        
            
            // The main player type is taken fresh on each spawn call, and the partner is the other
            // of the two.
            CalculateWhoIsMainPlayer(out var mainPlayer, out var partner);

            var root = LevelBase.Instance.PlayerRoot;

            // LINQ Cast throws InvalidCastException if any entry is not a PlayerCharacter, so
            // every element passed in must be one.
            foreach (var item in characters.Cast<PlayerCharacter>())
            {

                // 计算出生点
                GetSpawnPosition(item.spawnPointId, out var mainPlayerPos, out var mainPlayerFaceTo, out var partnerPos, out var partnerFaceTo);

                // 生成角色
                AssetReferenceGameObject assetRef;
                // Spawn points are resolved per character from its own spawnPointId. The main
                // player uses the point's main position and the partner uses its partner position.
                var isMainPlayer    = mainPlayer == item.MemberType;
                
                var pos             = isMainPlayer ? mainPlayerPos : partnerPos;
                // Member types other than Anling and Cody hit continue and are skipped entirely,
                // with no spawn.
                switch (item.MemberType)
                {
                    case MemberType.Anling:
                        // Example: if the main player is Cody, an Anling entry is not the main
                        // player, so partnerAnlingPrefab is chosen and the partner branch below
                        // spawns it.
                        assetRef        = mainPlayer == MemberType.Anling ? mainPlayerAnlingPrefab : partnerAnlingPrefab;                            
                    break;
                    case MemberType.Cody:                    
                        assetRef        = mainPlayer == MemberType.Cody ? mainPlayerCodyPrefab : partnerCodyPrefab;
                    break;
                    default: continue;
                }

                // The main player always spawns at its point. The partner spawns only outside
                // disablePartnerLevels, and its position may be overridden first.
                if (isMainPlayer)

                    SpawnPlayer(assetRef, pos, mainPlayerFaceTo, root);

                else if(!disablePartnerLevels.Contains(LevelService.GetCurrentLevelId()))
                {
                    Debug.Log("Spawn MainCharacter End ");
                    //珂迪如果此时已经离开,移动到一个随机的安全点
                    switch (partner)
                    {
                        // Overrides apply only when Cody is the partner. If Cody has left, a
                        // random CodySafePoint replaces the position; if none exists, an error is
                        // logged and the spawn point position is kept.
                        case MemberType.Cody:
                            if (CodyService.HasLeave)
                            {
                                var points = Component.FindObjectsOfType<CodySafePoint>();
                                if (points == null || points.Length == 0) Debug.LogError("无法找到安全点");
                                else pos = points[UnityEngine.Random.Range(0, points.Length)].Position;
                            }
                            //如果珂迪是待在家里的情况
                            if (CodyService.StayHome)
                            {
                                // StayHome is checked after HasLeave, so it wins when both are
                                // set. It uses the main-player position of the point resolved for
                                // "SmallSofa", and GetSpawnPoint may return a provider default or
                                // the first tagged point rather than that id.
                                pos = GetSpawnPoint("SmallSofa").MainPlayerPosition;
                                Debug.Log("Spawn PartnerCharacter End ");
                            }
                            break;
                        default:break;
                    }
                    //在这里出生搭档角色
                    SpawnPlayer(assetRef, pos, partnerFaceTo, root);
                }
            }

            // Raised even when the partner was skipped, and before Spawned becomes true.
            if (playerSpawnedEvent != null) playerSpawnedEvent.Raise();
            
            // 为了告诉一些需要识别说明角色已经生成了
            Spawned = true;
        }

        protected override void OnUnload() 
        {
            Spawned = false;

            // Only the spawned-query hook is detached here; the other service hooks installed in
            // OnLoad keep pointing at this object.
            GameStateService.GetPlayerSpawnedImpl = null;

            _mainPlayer = null;

            _partner    = null;

            _anling     = null;

            _cody       = null;

            if(_prefabs != null)
            foreach (var prefab in _prefabs)
            {
                // ReleaseAsset is called only for references whose handle reports as valid.
                if(prefab.IsValid()) prefab.ReleaseAsset();
            }
        }
        #endregion
        /// <summary>
        /// 计算谁是主角
        /// </summary>
        void CalculateWhoIsMainPlayer(out MemberType mainPlayer, out MemberType partner)
        {
            mainPlayer      = WorldService.GetMainPlayerType();
            // 另外一个就是Partner
            partner         = mainPlayer == MemberType.Anling ? MemberType.Cody : MemberType.Anling;
        }

        #region Player Spawn
        /// <summary>
        /// 注册 service
        /// </summary>
        private void RegisterServiceImpl() 
        {
            // Each static service hook is routed to a method on this instance, so service callers
            // read the fields kept below.
            GameStateService.GetPlayerSpawnedImpl               = GetPlayerSpawned;
            WorldService.GetMainPlayerTypeImpl                  = GetMainPlayerType;
            CharacterService.AddPlayerImpl                      = AddPlayer;
            CharacterService.GetMainPlayerImpl                  = GetMainPlayer;
            CharacterService.RemovePlayerImpl                   = RemovePlayer;
            CharacterService.GetPartnerPlayerImpl               = GetPartnerPlayer;
            CharacterService.GetAnlingImpl                      = GetAnling;
            CharacterService.GetCodyImpl                        = GetCody;
            CharacterService.HidePlayerImpl                     = HidePlayer;
            CharacterService.ShowPlayerImpl                     = ShowPlayer;
            CharacterService.GetPlayerImpl                      = GetPlayer;
        }

        bool GetPlayerSpawned() => Spawned;
        
        MemberType GetMainPlayerType()
        {
            // Without a world, -1 cast to MemberType is returned. It matches neither Anling nor
            // Cody, so GetPlayer gives null for it, and CalculateWhoIsMainPlayer would pick Anling
            // as the partner.
            if (GameWorldBase.Instance == null) return (MemberType)(-1);
            return GameWorldBase.Instance.MainPlayer;
        }

        void AddPlayer(IPlayer player) 
        {
            // One player can fill several slots; for example, a main Anling sets both _mainPlayer
            // and _anling. Adding another player of the same kind overwrites the slot.
            if(player is IMainPlayer mainPlayer) _mainPlayer        = mainPlayer;
            if(player is IPartner partner) _partner                 = partner;
            if(player.GetMemberType()==MemberType.Anling) _anling   = player;
            if(player.GetMemberType()==MemberType.Cody)  _cody      = player;
        }

        IMainPlayer GetMainPlayer() => _mainPlayer;

        void RemovePlayer(IPlayer player) 
        {
            // Slots are cleared by interface and member type, not by identity, so removing any
            // IMainPlayer clears _mainPlayer even if a different instance was stored.
            if(player is IMainPlayer) _mainPlayer        = null;
            if(player is IPartner) _partner                 = null;
            if(player.GetMemberType()==MemberType.Anling) _anling   = null;
            if(player.GetMemberType()==MemberType.Cody)  _cody      = null;
        }
        IPartner GetPartnerPlayer() => _partner;
        IPlayer GetAnling() => _anling;

        IPlayer GetCody(bool includeInactive) => _cody;

        /// <summary>
        /// Unknown member types give null.
        /// </summary>
        IPlayer GetPlayer(MemberType memberType) 
        {
            switch (memberType)
            {
                case MemberType.Anling: return _anling;
                case MemberType.Cody:   return _cody;
                default:                return null;
            }
        }

        /// <summary>
        /// Hiding deactivates the whole PlayerRoot, so both characters are hidden or shown
        /// together.
        /// </summary>
        void HidePlayer() => LevelBase.Instance.PlayerRoot.gameObject.SetActive(false);

        void ShowPlayer() => LevelBase.Instance.PlayerRoot.gameObject.SetActive(true);
        
        IMainPlayer _mainPlayer;
        IPartner _partner;
        IPlayer _anling;
        IPlayer _cody;

        #endregion

        #region 角色生成

        /// <summary>
        /// Used for both main and partner spawns despite the partnerPrefab parameter name. The
        /// object is created synchronously, and then, if it is an IActorBehaviour, it is bound to
        /// the matching world actor.
        /// </summary>
        private IPlayer SpawnPlayer(AssetReferenceGameObject partnerPrefab, Vector3 spawnPosition, Vector3 faceTo, Transform parent)
        {
            // spawn async
            var spawnAsync      = SpawnPlayerObject(partnerPrefab, spawnPosition, faceTo, parent);

            // 绑定Actor
            if (spawnAsync is IActorBehaviour actorBehaviour)
            {
                // Binding reads GameWorldBase.Instance.anling or .cody, so a world instance must
                // exist when a character is spawned.
                switch (spawnAsync.GetMemberType())
                {
                    case MemberType.Anling: 
                        actorBehaviour.TryBind(GameWorldBase.Instance.anling);
                        break;
                    case MemberType.Cody:
                        actorBehaviour.TryBind(GameWorldBase.Instance.cody);
                        break;
                    default: break;
                }
            }

            return spawnAsync;
        }

        /// <summary>
        /// 出生珂迪
        /// </summary>
        /// <param name="position"></param>
        /// <param name="faceTo"></param>
        public void SpawnPartnerCody(Vector3 position, Vector3 faceTo)
        {
            
            // Always uses the partner Cody prefab under the level's PlayerRoot. It does not raise
            // playerSpawnedEvent or change Spawned.
            var level           = LevelBase.Instance;

            SpawnPlayer(partnerCodyPrefab, position, faceTo, level.PlayerRoot.transform);
        }

        /// <summary>
        /// 实例化角色预设体
        /// </summary>
        /// <param name="prefabAssetRef"></param>
        /// <param name="spawnPosition"></param>
        /// <param name="faceTo"></param>
        /// <param name="parent"></param>
        private static IPlayer SpawnPlayerObject(AssetReferenceGameObject prefabAssetRef, Vector3 spawnPosition, Vector3 faceTo, Transform parent)
        {
            // spawn sync
            var partnerGo       = prefabAssetRef.InstantiateAsync(spawnPosition, Quaternion.LookRotation(faceTo), parent).WaitForCompletion();

            // The instantiation above is forced to finish synchronously, so the object exists
            // here; IPlayer must be on the prefab's root object.
            var spawnAsync      = partnerGo.GetComponent<IPlayer>();
            
            // 解决关卡过渡/关卡加载时物体的位置错误
            spawnAsync.SetPosition(spawnPosition);

            // The position is set again after instantiation, on top of the one passed to
            // InstantiateAsync.
            return spawnAsync;
        }

        #endregion

        /// <summary>
        /// 根据出生点ID，计算角色的出生位置和朝向
        /// </summary>
        /// <param name="spawnPointId"></param>
        /// <param name="mainPlayerPos"></param>
        /// <param name="mainPlayerFaceTo"></param>
        /// <param name="partnerPos"></param>
        /// <param name="partnerFaceTo"></param>
        public static void GetSpawnPosition(string spawnPointId, out Vector3 mainPlayerPos, out Vector3 mainPlayerFaceTo, out Vector3 partnerPos, out Vector3 partnerFaceTo)
        {
            // These defaults are kept when no spawn point is found: both characters at the origin,
            // facing forward.
            mainPlayerPos           = Vector3.zero;
            mainPlayerFaceTo        = Vector3.forward;
            partnerPos              = Vector3.zero;
            partnerFaceTo           = Vector3.forward;
            // 默认值                                                                           

            SpawnPoint spawnPoint = null;

            // Example: null, "" or "WorldMap" all use the world-map spawn point, while "Gate"
            // looks up a point by that id.
            if(!string.IsNullOrEmpty(spawnPointId) && spawnPointId != "WorldMap")

                spawnPoint          = GetSpawnPoint(spawnPointId);
            else
                spawnPoint          = GetWorldMapSpawnPoint();
            
            // All four outputs come from the same point, so main and partner always share one
            // spawn point.
            if(spawnPoint != null)
            {
                mainPlayerPos       = spawnPoint.MainPlayerPosition;
                mainPlayerFaceTo    = spawnPoint.MainPlayerFaceTo;
                partnerPos          = spawnPoint.PartnerPosition;
                partnerFaceTo       = spawnPoint.PartnerFaceTo;
            }
        }

        /// <summary>
        /// 取世界地图的出生点
        /// </summary>
        /// <returns></returns>
        public static SpawnPoint GetWorldMapSpawnPoint()
        {
            // Returns the first tagged object whose SpawnPoint has WorldMap set, or null if none
            // does. Every tagged object must carry a SpawnPoint component.
            var spawnPoints = AtomicTags.FindAllByTag("SpawnPoint");
            if(spawnPoints == null) return null;
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                var spawnPoint  =  spawnPoints[i].GetComponent<SpawnPoint>() ;
                if(spawnPoint.WorldMap) return spawnPoint.GetComponent<SpawnPoint>();
            }
            return null;
        }
        
        /// <summary>
        /// Order of resolution: a SpawnPointProvider on the level wins and ignores the id;
        /// otherwise the first tagged point with a matching Id; otherwise the first tagged point.
        /// Null is returned only when there are no tagged points.
        /// </summary>
        public static SpawnPoint GetSpawnPoint(string spawnPointId)
        {

            //PrototypeSpawn 存在Prototype中的Spawn可以按照提供的数据找到对应的SpawnPoint
            if (LevelBase.Instance.TryGetComponent<SpawnPointProvider>(out var prototypeSpawn))
            {
                return prototypeSpawn.GetDefaultSpawnPoint();
            }

            var spawnPoints = AtomicTags.FindAllByTag("SpawnPoint");
            if(spawnPoints == null) return null;
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                var spawnPoint  =  spawnPoints[i].GetComponent<SpawnPoint>() ;
                if(spawnPoint.Id == spawnPointId)
                {
                    return spawnPoint;
                }
            }

            // 兼容栖栏镇等没有切换地图的情况，暂时忽略SpawnPointId
            if(spawnPoints.Length > 0) return spawnPoints[0].GetComponent<SpawnPoint>();

            // Reached only when the tag search returns an empty array.
            return null;
        }
    }
}
