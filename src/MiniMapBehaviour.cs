/*
 * Drives the in-game minimap. It maps a rectangular world area onto a map sprite, installs its own
 * methods as delegates on MiniMapService, and on each physics step shows, places or hides each
 * registered marker relative to the main player. Awake builds the marker lists, the delegates and
 * the map rectangles. Start derives the map centre and pixel scale, then waits for the Level state
 * before it hands the sprite to the service and enters player-follow mode. The sight radius that
 * limits markers is cached and refreshed on a cooldown rather than every step, and OnDestroy
 * reloads the service and clears the instance delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Actor;
using Undying.Service;
using Undying;

public class MiniMapBehaviour : MonoActorBehaviour<MiniMap>
{
    //以玩家为跟随目标缩放的时候最大视距是多少
    const float maxSightDistance = 17;
    //地图左下角位置
    [SerializeField] Vector3 leftBottomPosition = Vector3.zero;
    //现实里的空间多大
    [SerializeField] Vector2 mapSize = new Vector2(100, 100);  //地图横纵长度
    //地图图片
    [SerializeField] SpriteRenderer mapBackground;
    //镜头跟随目标
    [SerializeField] Transform followTarget;
    //镜头
    [SerializeField] CinemachineVirtualCamera virtualCamera;
    [SerializeField] private CinemachineBrain _brain;
    [SerializeField] private MiniMapService miniMapService;
    /// <summary>
    /// Created empty in Awake; Bind restores the explored flag of each proxy in this list.
    /// </summary>
    List<IMiniMapProxy> _proxies;
    
    private Rect _realMapRect;//现实地图区域
    private Rect _miniMapRect;//小地图区域
    private Bounds _moveBounds; //镜头移动范围
    private Vector2 _worldOffset;
    private Vector2 _mapOffset;
    private Vector2 _worldOffsetPercent;
    private Vector2 _mapOffsetPercent;
    
    private float _minimapScale = 1;
    
    /// <summary>
    /// Holds the explored flag per proxy, written by Bind only for proxies whose UniqueId is
    /// non-empty.
    /// </summary>
    Dictionary<IMiniMapProxy,bool> _exploreStateDic;
    List<IMiniMapProxy> _exploredProxiesThisFrame;

    MiniMap _miniMap;
    
    //玩家player重要标记列表
    private List<IMiniMapMarker> _importantMarkerList = new List<IMiniMapMarker>();

    /// <summary>
    /// Keeps the save object, then marks each proxy with an id as explored or not. A proxy is
    /// marked explored only if its UniqueId equals an entry of exploredActors, found by linear
    /// search. Otherwise false is written, so any earlier flag on that proxy is overwritten.
    /// </summary>
    public override void Bind(MiniMap actor)
    {
        _miniMap = actor;
        
        foreach(var proxy in _proxies)
        {
            if(!string.IsNullOrEmpty(proxy.UniqueId))
            {
                var isExplored = false;
                foreach (var exploredId in _miniMap.exploredActors)
                {
                    if(proxy.UniqueId == exploredId)
                    {
                        isExplored = true;
                        break;
                    }
                }
                _exploreStateDic[proxy] = isExplored;
                proxy.SetExploreState(isExplored);
            }
        }
    }

    /// <summary>
    /// A new save object starts with an empty explored list, so Bind marks every proxy unexplored.
    /// </summary>
    public override MiniMap Get_NewActor()
    {
        return new MiniMap()
        {
            SerializeIdBytes = GetSerializedId(),
            ActorIdHash = GetActorId(),
            exploredActors = new List<string> ()
        };
    }
    
    public enum CameraMode{
        Full,FollowMainPlayer
    }

    /// <summary>
    /// Two buckets of non-player markers: RegisterMarker alternates insertions between them, and
    /// FixedUpdate walks both.
    /// </summary>
    List<IMiniMapMarker>[] _markerLists;

    //除了角色的图标的其他图标列表
    
    
    float _worldDistanceToPixel = 1;

    /// <summary>
    /// Pixels per world unit for a 1024-pixel-wide map, e.g. mapSize.x 100 gives 10.24; this is the
    /// same formula Start stores in _worldDistanceToPixel.
    /// </summary>
    float PixelPerUnit => 1024 / mapSize.x;

    /// <summary>
    /// Rebuilds _realMapRect from the serialized fields on every read, so the result follows
    /// SetBounds. The rect's y is world z, so the returned vector carries world z in y and has z =
    /// 0.
    /// </summary>
    public Vector3 Center {
        get{
            _realMapRect = new Rect (new Vector2 (leftBottomPosition.x, leftBottomPosition.z), mapSize);
            return _realMapRect.center;
        }
    }
    public Vector2 Size {get=>mapSize;}

    /// <summary>
    /// Holds the last result of CalculateRealSightDistance; it starts at 12 and is refreshed in
    /// FixedUpdate whenever the cooldown elapses.
    /// </summary>
    float _realSightDistanceCache = 12;
    float RealSightDistance => _realSightDistanceCache;

    /// <summary>
    /// The base radius is 12 units and is returned unchanged outside the Level state. In a level it
    /// is multiplied by the ReduceSight buff's configured percentage, by 1.4 while sneaking, and by
    /// 0.5 if the level has poison fog. For example, percent 0.5 with sneaking and fog gives 12 ×
    /// 0.5 × 1.4 × 0.5 = 4.2.
    /// </summary>
    static float CalculateRealSightDistance()
    {
        
        var result = 0f;
        if(GameStateService.CurrentGameState != GameState.Level)
        {
            result = 12;
            return result;
        }
        var mainPlayer = CharacterService.GetMainPlayer ();

        result = 12;
        if(mainPlayer is IMainPlayerAnling anling)
        {
            var buff = anling.GetBuff("ReduceSight");
            if(buff != null)
            {
                var symptomConfigPercent = AnlingService.GetSymptomConfigFloat(buff.BuffSource,
                    "视野距离百分比");
                result *= symptomConfigPercent;
            }
        }

        if(mainPlayer.IsSneaking)
        {
            result *= 1.4f;
        }
        
        var hasPoisonFog = PoisonFogService.CheckCurrentLevelHasPoisonFog();
        result *= hasPoisonFog ? 0.5f : 1f;
        return result;
    }

    /// <summary>
    /// Must run before any service delegate is called, because it creates the lists the marker
    /// delegates write to and registers those delegates.
    /// </summary>
    void Awake()
    {
        _markerLists = new List<IMiniMapMarker>[2];
        for(int i=0;i<_markerLists.Length;++i)
        {
            _markerLists[i] = new List<IMiniMapMarker>();
        }

        _proxies = new List<IMiniMapProxy>(); 
        _exploreStateDic = new Dictionary<IMiniMapProxy,bool>();
        _exploredProxiesThisFrame = new List<IMiniMapProxy>();
        
        _minimapScale = 1;
        
        RegisterServiceImpl();
        
        // The real map rect uses world x and z. The move bounds get infinite height, so
        // MoveMiniMap tests only the horizontal extent.
        _realMapRect = new Rect (new Vector2 (leftBottomPosition.x, leftBottomPosition.z), mapSize);
        _moveBounds = new Bounds(new Vector3(_realMapRect.center.x, 0, _realMapRect.center.y),
            new Vector3(mapSize.x, float.PositiveInfinity, mapSize.y));
        _miniMapRect = GetMiniMapRect ();
        // Paces sight-distance recomputation in FixedUpdate.
        _cooldown = new Cooldown(1);
        _realSightDistanceCache = 12;
    }
    
    void Start()
    {
        // World centre of the map at y 0, e.g. left-bottom (0,0,0) and size 100×80 gives
        // (50,0,40). GetMinimapOriginalPos returns it as the origin for marker placement.
        _minimapOriginalPos = leftBottomPosition + new Vector3(mapSize.x/2,0,mapSize.y/2);
        _worldDistanceToPixel = 1024/mapSize.x;
        // The background only supplies its sprite; it stays hidden, and DelaySetup passes the
        // sprite to the service.
        mapBackground.gameObject.SetActive(false);
        StartCoroutine(DelaySetup());
    }

    /// <summary>
    /// Defers the texture handoff and the player-mode switch until the game state becomes Level.
    /// </summary>
    IEnumerator DelaySetup()
    {
        yield return new WaitUntil(() => GameStateService.CurrentGameState == GameState.Level);
        miniMapService.SetMapTexture(mapBackground.sprite);
        SwitchToMainPlayerMode();
    }

    Cooldown _cooldown;
    /// <summary>
    /// Each step skips all work while there is no main player; otherwise it updates every marker
    /// and then advances the sight-distance cooldown.
    /// </summary>
    void FixedUpdate()
    {
        var mainPlayer = CharacterService.GetMainPlayer();
        if (mainPlayer == null)
        {
            return;
        }

        var playerPos = mainPlayer.Position;
        
        var mapSize = miniMapService.GetMapSize();
        // Pixels per world unit at the service's current scale, e.g. map size 100 and scale 2 give
        // 20.48.
        var pixelPerUnit = 1024 * miniMapService.GetMapScale() / mapSize;

        // A mad main player hides every marker, because this flag reaches CheckMarker as
        // playerCantSee.
        bool isPlayerMad = false;
        
        if(CharacterService.GetMainPlayer() is IAnling mainPlayerAnling)
        {
            isPlayerMad = mainPlayerAnling.IsMad;
        }

        // Player-owned markers are processed first, then both buckets.
        foreach (var importantMarker in _importantMarkerList)
        {
            CheckMarker(importantMarker, playerPos,pixelPerUnit,isPlayerMad);
        }
        
        for (int i = 0; i < _markerLists.Length; i++)
        {
            foreach (var marker in _markerLists[i])
            {
                CheckMarker(marker, playerPos,pixelPerUnit,isPlayerMad);
            }
        }
        
        // The sight distance is recomputed only when the cooldown reports it has elapsed for the
        // accumulated fixedDeltaTime; the cooldown then restarts.
        if(_cooldown.OverTime(Time.fixedDeltaTime))
        {
            _realSightDistanceCache = CalculateRealSightDistance();
            _cooldown.EnterCooldown();
        }


    }

    void OnDestroy()
    {
        MiniMapService.Reload();
        miniMapService.GetMinimapOriginalPosImpl = null;
    }

    /// <summary>
    /// Updates only the serialized origin and the size, taken from the bounds' x and z. The rects,
    /// move bounds, centre and pixel scale derived in Awake and Start are not recomputed here.
    /// </summary>
    public void SetBounds(Bounds bounds)
    {
        leftBottomPosition = bounds.min;
        mapSize = new Vector2(bounds.size.x,bounds.size.z);
    }



    /// <summary>
    /// A marker is shown when the player can see, the marker wants to show, and it either ignores
    /// distance or lies within the clamped sight radius. A shown marker is placed and rotated by
    /// the service, and its out-of-sight icon is hidden. A hidden important marker instead gets an
    /// edge icon clamped to the map frame.
    /// </summary>
    void CheckMarker(IMiniMapMarker marker,Vector3 mainPlayerPos, float scaleFactor, bool playerCantSee)
    {

        var targetPos = marker.Position;
        // Measures horizontal distance only, because the height difference is dropped.
        var distanceVec = mainPlayerPos - targetPos;
        distanceVec.y = 0;
        var distance = distanceVec.magnitude;

        var shouldShow = marker.ShouldShow;
        var isImportant = marker.isImportant;
        var ignoreDistance = marker.IgnoreDistance;
        var markerNeedToShow = (!playerCantSee) && 
                               shouldShow && (ignoreDistance||distance <= GetMinimapSightDistance());
        
        marker.SetMarkerActive(markerNeedToShow);

        if (markerNeedToShow)
        {
            // The service places the marker relative to the map centre, scaled by scaleFactor
            // pixels per unit.
            var (localPos, localRot) =
                MiniMapService.GetMarkerLocalPositionAndRotation(marker, targetPos, GetMinimapOriginalPos(),
                    scaleFactor);

            marker.SetLocalPosition(localPos);
            marker.SetLocalRotation(localRot);
            if (marker.MarkerOutOfSight != null) marker.MarkerOutOfSight.gameObject.SetActive(false);
        }
        else
        {
            if (isImportant)
            {
                //whether first added
                if (marker.MarkerOutOfSight == null)
                {
                    // The first time an important marker is out of sight, it takes a pooled
                    // out-of-sight icon, updates its own local position and returns early. The
                    // icon is therefore placed from the next step onwards.
                    marker.MarkerOutOfSight = MiniMapService.GetIconOutOfSight();
                    var (localPos, localRot) =
                        MiniMapService.GetMarkerLocalPositionAndRotation(marker, targetPos, GetMinimapOriginalPos(),
                            scaleFactor);
                    marker.SetLocalPosition(localPos);
                    return;
                }

                // Clamps the marker's local position into the rectangle between the service's
                // RightBottom and LeftTop corners and picks an edge rotation for the icon. The y
                // checks run after the x checks, so at a corner the y edge's rotation wins.
                marker.MarkerOutOfSight.gameObject.SetActive(true);
                var localRotX = marker.LocalPosition.x;
                var localRotY = marker.LocalPosition.y;

                if (localRotX <= miniMapService.GetRightBottom().x)
                {
                    localRotX = miniMapService.GetRightBottom().x;
                    marker.MarkerOutOfSight.rotation = Quaternion.Euler(top);
                }

                if (localRotX >= miniMapService.GetLeftTop().x)
                {
                    localRotX = miniMapService.GetLeftTop().x;
                    marker.MarkerOutOfSight.rotation = Quaternion.Euler(bottom);
                }

                if (localRotY <= miniMapService.GetRightBottom().y)
                {
                    localRotY = miniMapService.GetRightBottom().y;
                    marker.MarkerOutOfSight.rotation = Quaternion.Euler(left);
                }

                if (localRotY >= miniMapService.GetLeftTop().y)
                {
                    localRotY = miniMapService.GetLeftTop().y;
                    marker.MarkerOutOfSight.rotation = Quaternion.Euler(right);
                }

                // The clamped point is written as the icon's world position, with z 0.
                marker.MarkerOutOfSight.position = new Vector3(localRotX, localRotY, 0);
            }
            else if (marker.MarkerOutOfSight != null)
            {
                // A non-important marker gives its icon back to the pool when hidden.
                MiniMapService.ReturnIconOUtOfSight(marker.MarkerOutOfSight);
            }
        }
    }
    

    /// <summary>
    /// Draws the real map area as a green box 10 units tall and also refreshes _realMapRect from
    /// the serialized fields.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        _realMapRect = new Rect(new Vector2 (leftBottomPosition.x, leftBottomPosition.z), mapSize);
        
        Gizmos.DrawWireCube(new Vector3(_realMapRect.center.x,0,_realMapRect.center.y), new Vector3(mapSize.x,10,mapSize.y));
    }

    /// <summary>
    /// The static delegates go on the MiniMapService type and the rest on the referenced instance.
    /// Of these, OnDestroy clears only GetMinimapOriginalPosImpl.
    /// </summary>
    void RegisterServiceImpl()
    {
        MiniMapService.SwitchToFullMapModeImpl = SwitchToFullMapCamera;
        MiniMapService.SwitchToMainPlayerModeImpl = SwitchToMainPlayerMode;
        MiniMapService.GetMiniMapScaleImpl = GetMiniMapScale;
        MiniMapService.MoveMiniMapImpl = MoveMiniMap;
        MiniMapService.GetDefaultVCamRotateAngleImpl = GetCameraRotateAngle;
        MiniMapService.GetMiniMapSightDistanceImpl = GetMinimapSightDistance;
        miniMapService.GetMinimapOriginalPosImpl = GetMinimapOriginalPos;
        
        miniMapService.RegisterMarkerImpl = RegisterMarker;
        miniMapService.UnregisterMarkerImpl = UnregisterMarker;
        miniMapService.GetScaleFactorImpl = GetScaleFactor;
        miniMapService.GetMapSizeImpl = GetMapSize;
    }


    /// <summary>
    /// Normalises the world x/z to 0..1 inside the real rect, then scales that into the minimap
    /// rect. For example, real xMin 0 and width 100 turn x 25 into 0.25; minimap xMin -10 and width
    /// 20 then give -5.
    /// </summary>
    Vector3 ConvertWorldPositionToMiniMapPosition(Vector3 worldPosition,Rect realMapRect,Rect miniMapRect)
    {
        //先归一化到0-1
        //小地图的 x z
        var mapRectRatio = new Vector3((worldPosition.x - realMapRect.xMin)/ realMapRect.width,
            0, (worldPosition.z - realMapRect.yMin) / realMapRect.height);
        //然后再转换为小地图位置
        return new Vector3(mapRectRatio.x*miniMapRect.width+ miniMapRect.xMin,
            0,mapRectRatio.z*miniMapRect.height+ miniMapRect.yMin);
    }

    /// <summary>
    /// Centres the follow target over the map background in x and z and keeps the target's height.
    /// </summary>
    void SwitchToFullMapCamera ()
    {
        var mapTransform = mapBackground.transform.position;
        
        var virtualCamTransform = followTarget.transform;
        virtualCamTransform.position = new Vector3(mapTransform.x,
            virtualCamTransform.position.y, mapTransform.z);
        SetLabelVisible(true);
    }

    /// <summary>
    /// Zooms the virtual camera to the cached sight distance, which is not clamped to
    /// maxSightDistance here, and switches the brain to SmartUpdate.
    /// </summary>
    void SwitchToMainPlayerMode ()
    {
        SetCameraSize(RealSightDistance);
        if (virtualCamera != null)
        {
            virtualCamera.enabled = true;
        }
        SetLabelVisible(false);
        if(_brain != null)
        {
            _brain.m_UpdateMethod = CinemachineBrain.UpdateMethod.SmartUpdate;
        }
    }
    
    /// <summary>
    /// Ignores null; otherwise destroys the given object.
    /// </summary>
    void RemoveProxy(GameObject proxyObj)
    {
        if (proxyObj == null)
        {
            return;
        }
        GameObject.Destroy(proxyObj);
    }

    void RegisterMainPlayerProxy(GameObject mainPlayerProxyObj)
    {
    }

    float GetMiniMapScale()
    {
        return _minimapScale;
    }

    void SetCameraSize (float size)
    {
        if (virtualCamera == null)
        {
            return;
        }
        virtualCamera.m_Lens.OrthographicSize = size;
    }

    /// <summary>
    /// Turns the 2D input into a world direction along the camera's local x and y axes. The follow
    /// target moves only if the result stays inside the move bounds; a move that would leave them
    /// is dropped, not clamped.
    /// </summary>
    void MoveMiniMap(Vector2 move)
    {
        if (virtualCamera == null)
        {
            return;
        }
        var worldMove = virtualCamera.transform.TransformDirection(new Vector3(move.x, move.y, 0));
        var targetCenter = followTarget.transform.position + worldMove;

        if (_moveBounds.Contains(targetCenter))
        {
            followTarget.transform.position = targetCenter;
        }
    }
    
    /// <summary>
    /// Sprite size in units is texture pixels divided by pixelsPerUnit, times the local scale,
    /// centred on the origin. For example, 2048 px at 100 ppu and scale 1 gives a width of 20.48
    /// starting at -10.24. With no sprite the rect is empty.
    /// </summary>
    Rect GetMiniMapRect()
    {
        if (mapBackground.sprite == null)
        {
            return new Rect();
        }
        var backgroundImageSize = new Vector2(mapBackground.sprite.texture.width/mapBackground.sprite.pixelsPerUnit,
            mapBackground.sprite.texture.height/mapBackground.sprite.pixelsPerUnit);
        
        var backgroundImageSizeUnscaledWorldSize = new Vector2(backgroundImageSize.x * mapBackground.transform.localScale.x,
            backgroundImageSize.y * mapBackground.transform.localScale.y);
        
        return new Rect(-backgroundImageSizeUnscaledWorldSize.x/2,
            -backgroundImageSizeUnscaledWorldSize.y/2, 
            backgroundImageSizeUnscaledWorldSize.x,
            backgroundImageSizeUnscaledWorldSize.y);
    }

    void SetLabelVisible(bool value)
    {
    }

    /// <summary>
    /// Minimap width per real width, e.g. 20.48 / 100 = 0.2048.
    /// </summary>
    float GetMapAndRealRate ()
    {
        return _miniMapRect.width / _realMapRect.width;
    }
    
    /// <summary>
    /// Returns the main camera's yaw in degrees, or 0 when there is no main camera.
    /// </summary>
    float GetCameraRotateAngle ()
    {
        Camera camera = CameraGameSystem.Instance.MainCamera;
        if (camera != null)
        {
            return camera.transform.eulerAngles.y;
        }

        return 0;
    }

    /// <summary>
    /// Keeps the radius in 0..maxSightDistance; this is the value CheckMarker compares distances
    /// against.
    /// </summary>
    float GetMinimapSightDistance()
    {
        return Mathf.Clamp(RealSightDistance, 0, maxSightDistance);
    }
    
    private Vector3 _minimapOriginalPos;

    Vector3 GetMinimapOriginalPos()
    {
        return _minimapOriginalPos;
    }
    
    int updateIndex = 0;
    int insertIndex = 0;//插入到0 还是1
    /// <summary>
    /// Markers owned by a player go to the important list. Every other marker alternates between
    /// the two buckets, so successive registrations land in 0, 1, 0, ….
    /// </summary>
    void RegisterMarker(IMiniMapMarker marker)
    {
        if(marker.Owner is IPlayer)
        {
            _importantMarkerList.Add(marker);
            return;
        }
        
        if(insertIndex == 0)
        {
            _markerLists[0].Add(marker);
            insertIndex = 1;
        }
        else if(insertIndex == 1)
        {
            _markerLists[1].Add(marker);
            insertIndex = 0;
        }
    }

    /// <summary>
    /// Checks the important list first, then the buckets, and removes only the first match. An
    /// out-of-sight icon that is still held goes back to the pool.
    /// </summary>
    void UnregisterMarker(IMiniMapMarker marker)
    {
        if(_importantMarkerList.Contains(marker))
        {
            if (marker.MarkerOutOfSight != null)
            {
                MiniMapService.ReturnIconOUtOfSight(marker.MarkerOutOfSight);
            }
			_importantMarkerList.Remove(marker);
            return;
        }
        
        foreach(var list in _markerLists)
        {
            if(list.Contains(marker))
            {
                list.Remove(marker);
                if (marker.MarkerOutOfSight != null)
                {
                    MiniMapService.ReturnIconOUtOfSight(marker.MarkerOutOfSight);
                }
                return;
            }
        }
    }

    float GetScaleFactor()
    {
        return _worldDistanceToPixel;
    }

    /// <summary>
    /// Only the x extent is reported as the map size.
    /// </summary>
    float GetMapSize()
    {
        return mapSize.x;
    }
    /// <summary>
    /// Z-axis Euler angles applied to the out-of-sight icon for the edge the marker is clamped to.
    /// </summary>
    private Vector3 left = new Vector3(0, 0, 184);

    private Vector3 right = new Vector3(0, 0, 10);

    private Vector3 top = new Vector3(0, 0, 97);

    private Vector3 bottom = new Vector3(0, 0, -82);
}
