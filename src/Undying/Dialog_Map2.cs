/*
 * Runs the world-map dialog. When the view opens it builds one MapTileView per cell of the current
 * map grid, paints locations and dungeons, and marks which cells lie inside the reachable square
 * around cell (12,12). The player then picks a destination with the pointer or the navigation
 * stick, and each pick rebuilds _determinedPathNodes through MapPathFinding; that route drives the
 * drawn line, the car panel and the cost shown on the tile. Confirming runs checks for night
 * madness, car resources and the gout buff, then a popup offers the destination to each
 * ITravelHandler in turn. This class's own TryHandle either jumps home or starts a
 * TravelEnumerator that the MoveAlignPath coroutine walks step by step, spending fuel and game
 * time. Input listeners are attached on focus and removed on losing focus, and InputEnable gates
 * most handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Undying.GameCharacter;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;
using Undying.UI;
using Undying.Utils;
using Undying.World;
using Random = UnityEngine.Random;

namespace Undying
{
  public class Dialog_Map2 : MonoBehaviour, ITravelHandler
  {
    /// <summary>
    /// Holds the cell that is currently selected. The single instance is rewritten in place by
    /// SelectCell and is also handed to MapPathView.Refresh, so the path view reads the live
    /// selection.
    /// </summary>
    public class Selection
    {
      public Vector2Int pos;
      public CellType cellType;
    }

    /// <summary>
    /// Records the last HUD tip shown about the planned move. Handlers compare against it so the
    /// same tip is not shown again on every selection change, and OnShow resets it to none each
    /// time the map opens.
    /// </summary>
    private enum Migrate
    {
      none,
      free,
      NotFree,
      LowGas,
      LowEndurance,
      WillDownGrade,
      CanNotMigrate,
      Lv0CarNoEndurance,
    }

    /// <summary>
    /// Describes how SelectCell classifies a cell. Location means an unlocked location, and Dungeon
    /// means a dungeon exists at that cell. Empty covers everything else, including locations not
    /// yet unlocked.
    /// </summary>
    public enum CellType
    {
      Location,
      Dungeon,
      Empty
    }

    /// <summary>
    /// Tint for tiles inside the free-move square; Start writes it into the freeMoveRangeFlash
    /// material.
    /// </summary>
    [Header("高亮区域颜色")] [SerializeField] private Color freeMoveRangeHighlightColor;

    [SerializeField] private Vector2 cameraSizeRange = new Vector2(1f, 2f);

    [SerializeField] private Tilemap tilemap;

    [SerializeField] private MapSystem mapSystem;

    [SerializeField] private Tile locationTile;

    [SerializeField] private Tile dungenTile;

    [SerializeField] private Tile emptyTile;

    [SerializeField] private Transform LowEndurancePanel;

    [SerializeField] private Camera tileMapCamera;

    [SerializeField] private GameObject selectFrame;

    [SerializeField] private UIView uiView;

    [SerializeField] private GameObject playerPosMarker;

    [SerializeField] private InputActionProperty NavigationAction;

    [SerializeField] private InputActionProperty zoomAction;

    [SerializeField] private InputActionProperty StorageAction;

    [SerializeField] private InputActionProperty ShowCarAction;

    [SerializeField] private InputActionProperty DragMapAction;

    [SerializeField] private InputActionProperty MouseDragMapAction;

    [SerializeField] private InputActionProperty ScrollMapAction;

    [SerializeField] private float zoomSpeed = 1f;

    [SerializeField] private float navigationDeadZone;

    [SerializeField] private GameObject tilePrefab;

    [SerializeField] private MapPathView mapPathView;

    [SerializeField] private float passDuration = 1f;

    [SerializeField] private GameObject mapRoot;

    [SerializeField] private GameObject HudOperationTap;

    [SerializeField] private LevelSystem levelSystem;

    [SerializeField] private TileInfoPanel tileInfoPanel;

    [SerializeField] private CarInfoPanel carInfoPanel;

    [SerializeField] private DungeonTipPanel dungeonTipPanel;

    [SerializeField] private Button showCar;

    [SerializeField] private Button openStorage;

    [SerializeField] private Button confirm;

    [SerializeField] private Button closeMap;

    [SerializeField] private GameObject navigateBtn;

    /// <summary>
    /// Template material. Start clones it twice so the two tile materials can carry different
    /// colors while using the same shader.
    /// </summary>
    [SerializeField] private Material tileMaterial;

    /// <summary>
    /// Scales stick input per frame. The result is multiplied again by the camera's orthographic
    /// size, so panning covers more world units when zoomed out.
    /// </summary>
    [SerializeField] private float stickDragSensitive;

    [SerializeField] private float mouseDragSensitive;

    [SerializeField] private float scrollSensitive;


    /// <summary>
    /// Extra margin allowed past the map edge when the camera position is clamped. Every clamp in
    /// this class subtracts it from the minimum and adds it to the maximum; viewDeltaY plays the
    /// same role vertically.
    /// </summary>
    [SerializeField] private float viewDeltaX;

    [SerializeField] private float viewDeltaY;

    [SerializeField] private GameObject DraggingImage;
    [SerializeField] private Text UnlockMapCount;

    /// <summary>
    /// The current selection. SelectCell rewrites it, and the route code reads it as the target
    /// cell.
    /// </summary>
    private Dialog_Map2.Selection _selection = new Dialog_Map2.Selection();

    /// <summary>
    /// Planned route in map coordinates. Element 0 is the start cell and the last element is the
    /// destination. OnShow seeds it with currentPos, and calls to Last() and to index 0 throughout
    /// this class rely on it never being empty.
    /// </summary>
    private List<Vector2Int> _determinedPathNodes = new List<Vector2Int>();
    /// <summary>
    /// Scratch list used while a new route is built. It is copied into _determinedPathNodes and
    /// then cleared. UpdateLineRenderer also appends any entries it still holds after the route.
    /// </summary>
    private List<Vector2Int> _tempPathNodes = new List<Vector2Int>();
    /// <summary>
    /// Reusable point buffer for the drawn path. Its size, 625, equals 25 × 25, the number of grid
    /// cells, so it fits a route that visits every cell once.
    /// </summary>
    private Vector3[] _linePositions = new Vector3[625];
    /// <summary>
    /// One tile view per map cell, keyed by map position. OnShow builds the views the first time
    /// the map opens and reuses them on later opens.
    /// </summary>
    private Dictionary<Vector2Int, MapTileView> tilesDic = new Dictionary<Vector2Int, MapTileView>();
    /// <summary>
    /// Caches resource statistics per unlocked location id. CalculateLocationResourceInfo fills it,
    /// and SelectCell reads it when a location is selected.
    /// </summary>
    private Dictionary<string, ResourceStatisticsInfo[]> locationResourceInfoDic = new Dictionary<string, ResourceStatisticsInfo[]>();
    private Coroutine _moveCoroutine;
    /// <summary>
    /// Tracks whether the last extension of the stick-built route ended inside the reachable
    /// square. When OnNavigate sees the selection come back inside after leaving, it replans from
    /// currentPos.
    /// </summary>
    private bool isInArea = true;
    /// <summary>
    /// The player's cell in map coordinates. OnShow recomputes it each time the map opens.
    /// </summary>
    private Vector2Int currentPos = new Vector2Int(12, 12);
    /// <summary>
    /// The location tile last marked as selected. Vector2Int.zero serves as the "no cell" marker.
    /// </summary>
    private Vector2Int lastCell = new Vector2Int(12, 12);
    /// <summary>
    /// The tile that is currently showing cost info. Vector2Int.zero serves as the "none" marker.
    /// </summary>
    private Vector2Int lastLocation;
    /// <summary>
    /// Static browse-only flag. While it is set, submit does nothing, the confirm button is never
    /// shown, cost info is skipped, gasoline reads as 0 in the car panel and a stored travel is not
    /// resumed.
    /// </summary>
    public static bool isViewMode;
    private Camera mainCamera;
    private IWorldMap _worldMapPoint;
    /// <summary>
    /// The HUD tip state last applied. See Migrate.
    /// </summary>
    private Migrate curMigrateState = Migrate.none;
    private Material flash;
    private Material freeMoveRangeFlash;
    private float t;
    /// <summary>
    /// Set when submit is pressed during a move. Each step's animation loop then exits at once, so
    /// the remaining steps are processed without animation. OnShow clears it.
    /// </summary>
    private bool _skip;
    private bool isOpenStorage;
    private bool isDragging;
    private bool isScrolling;
    /// <summary>
    /// False until OnVisible runs and while a move is in progress. Most input handlers return early
    /// while it is false.
    /// </summary>
    private bool InputEnable;
    private Vector2 inputValue;
    private bool navigateInputing;
    /// <summary>
    /// Repeat delay for stick navigation. Each step sets it to 0.3 s, Update counts it down in
    /// unscaled time, and releasing the stick zeroes it so the next push acts at once.
    /// </summary>
    private float navigateTimeCount;
    /// <summary>
    /// Ordered chain of travel handlers built in Awake, with this component last.
    /// </summary>
    List<ITravelHandler> _travelHandlers = new List<ITravelHandler>();

    /// <summary>
    /// Last handler in the chain. It always returns true, so no handler after it is tried. Home is
    /// reached by a direct level change plus an autosave. Any other destination becomes a
    /// TravelEnumerator over the planned route that MoveAlignPath walks. When costTime is false,
    /// each step costs no game time.
    /// </summary>
    public bool TryHandle(string toLocationId, bool costTime, System.Action closeDialogMap)
    {
      // Lists who goes on the trip. Anling joins unless sick. Cody joins only when present, not
      // sick, not staying home and not gone.
      MemberType[] GetTravelCharacters()
      {
        List<MemberType> characters = new List<MemberType>();
        IPlayer anling = CharacterService.GetAnling();
        if (anling != null && !anling.IsSickness)
        {
          characters.Add(MemberType.Anling);
        }

        IPlayer cody = CharacterService.GetCody();
        if (cody != null && !cody.IsSickness && !CodyService.StayHome && !CodyService.HasLeave)
        {
          characters.Add(MemberType.Cody);
        }

        return characters.ToArray();
      }

      // Home skips the step-by-step walk entirely. The map closes once the game is back in the
      // Playing state.
      if (toLocationId == "Location_Home")
      {
        GotoLocation(toLocationId, LevelService.GetCurrentLevelId(), "SpawnPoint_1");
        SaveService.AutoSave();
        StartCoroutine(DelayHide());
      }
      else
      {
        // The autosave runs before the travel is stored on the world and before any step is taken.
        SaveService.AutoSave();
        GameWorldBase.Instance.SetTravel(new TravelEnumerator(_determinedPathNodes.ToArray())
        {
          travelCharacters = GetTravelCharacters(),
          travelCostTimePerUnitDistance = costTime ? CalculateTimeCostPerUnit(CodyService.TravelCostHalfTime) : 0,
        });
        _moveCoroutine = StartCoroutine(MoveAlignPath(GameWorldBase.Instance.Travel));

        // A route that has any charged steps also costs one endurance point up front, on top of
        // the per-step costs paid in MoveAlignPath.
        if (GetCostLength() > 0)
        {
          mapSystem.CostCarEndurance(1);
        }
      }

      return true;
    }


    /// <summary>
    /// Hooks the view's lifecycle events and builds the handler chain. Every other ITravelHandler
    /// component on this GameObject comes first. This component is removed and then appended so it
    /// acts only when none of the others accepts the destination.
    /// </summary>
    private void Awake()
    {
      uiView.OnShowCallback.AddListener(OnShow);
      uiView.OnVisibleCallback.AddListener(OnVisible);
      uiView.OnHideCallback.AddListener(OnHide);
      uiView.OnHiddenCallback.AddListener(OnHidden);
      _travelHandlers.AddRange(GetComponents<ITravelHandler>());
      _travelHandlers.Remove(this);
      _travelHandlers.Add(this);
      // Exposes closing and pass-all through UIService, so other code can call them without a
      // reference to this component.
      UIService.CloseWorldMapImpl = CloseMapView;
      UIService.PassAllCellImpl = PassAll;
    }

    /// <summary>
    /// Creates two material instances so free-range tiles and other tiles can flash in different
    /// colors. The color property key is used exactly as the shader names it.
    /// </summary>
    private void Start()
    {
      flash = new Material(tileMaterial);
      freeMoveRangeFlash = new Material(tileMaterial);
      freeMoveRangeFlash.SetColor("Color_9178ea739781483c95a69bc33c036823", freeMoveRangeHighlightColor);
    }

    /// <summary>
    /// Polls continuous input each frame. Dragging and scrolling act while their flag is held, and
    /// stick navigation is throttled by navigateTimeCount. Both materials receive unscaled time, so
    /// tiles keep animating while game time is paused.
    /// </summary>
    void Update()
    {
      if (isDragging)
      {
        // Both drag readers run because the stick and mouse drag actions set the same isDragging
        // flag.
        OnDragMap_Stick();
        OnDragMap();
      }

      if (isScrolling)
      {
        OnScroll();
      }

      if (navigateInputing)
      {
        OnNavigateInput();
      }

      if (navigateTimeCount > 0)
      {
        navigateTimeCount -= Time.unscaledDeltaTime;
      }

      flash.SetFloat("_UnscaledTime", Time.unscaledTime);
      freeMoveRangeFlash.SetFloat("_UnscaledTime", Time.unscaledTime);
    }

    /// <summary>
    /// Stores the world-map point this dialog was opened from. ShowPopup uses its SpawnPointId in
    /// story mode.
    /// </summary>
    public void Setup(IWorldMap worldMapPoint)
    {
      _worldMapPoint = worldMapPoint;
    }

    public Camera GetCamera()
    {
      return tileMapCamera;
    }

    /// <summary>
    /// Performs the full close. It detaches input, clears the car storage slots, hides both panels,
    /// signals the Map screen to hide, hides the view-mode control dialog, restores the main camera
    /// and reactivates QTE. CloseMapView is the lighter variant.
    /// </summary>
    private void Close()
    {
      OnLoseFocus();
      //地图打开之后，存储都不会发生变化，不需要重新计算。
      carInfoPanel.ClearCarStorageSlots();
      tileInfoPanel.Hide();
      carInfoPanel.Hide();
      navigateInputing = false;
      EventService.Trigger("UIViewSignal",
        new UIViewSignalData("Screen", "Map", ShowHideExecute.Hide));
      if (isViewMode)
      {
        GameUI.Instance.Dialog.Hide("Dialog_2MapControl");
      }

      // mainCamera is null if OnShow has never run, so this check protects the restore step.
      if (mainCamera != null)
      {
        mainCamera.gameObject.SetActive(true);
      }

      QTEService.QTEAcive();
    }

    /// <summary>
    /// Lighter close exposed through UIService. It detaches input, hides the panels, signals the
    /// Map screen to hide and restores the main camera, but keeps the storage slots and leaves QTE
    /// alone.
    /// </summary>
    private void CloseMapView()
    {
      OnLoseFocus();
      tileInfoPanel.Hide();
      carInfoPanel.Hide();
      EventService.Trigger("UIViewSignal",
        new UIViewSignalData("Screen", "Map", ShowHideExecute.Hide));
      if (mainCamera != null)
      {
        mainCamera.gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// Cancel first undoes a planned route. With more than one node it acts as a click on the
    /// player's own cell, which replans toward currentPos. Only when no steps are planned does it
    /// close storage input and the map.
    /// </summary>
    public void OnCancelInput()
    {
      if (InputEnable == false)
      {
        return;
      }

      if (_determinedPathNodes.Count > 1)
      {
        OnPointerClick(currentPos);
        return;
      }

      carInfoPanel.UnRigisterInput();
      isOpenStorage = false;
      Close();
    }

    /// <summary>
    /// Toggles the storage panel from its button. While the panel is open the navigation callbacks
    /// are detached, so the stick no longer moves the map selection. Closing the panel reattaches
    /// them.
    /// </summary>
    private void OnStorage()
    {
      if (InputEnable == false)
      {
        return;
      }

      if (isOpenStorage == false)
      {
        isOpenStorage = true;
        carInfoPanel.ShowStorage();
        NavigationAction.action.started -= OnNavigateInputStart;
        NavigationAction.action.canceled -= OnNavigateInputEnd;
        NavigationAction.action.performed -= OnNavigateInputPerformed;
      }
      else
      {
        isOpenStorage = false;
        carInfoPanel.HideStorage();
        NavigationAction.action.started += OnNavigateInputStart;
        NavigationAction.action.canceled += OnNavigateInputEnd;
        NavigationAction.action.performed += OnNavigateInputPerformed;
      }
    }

    /// <summary>
    /// Input-action version of the storage toggle. It works the same way and also plays the confirm
    /// sound.
    /// </summary>
    private void OnStorage(InputAction.CallbackContext context)
    {
      if (InputEnable == false)
      {
        return;
      }

      if (isOpenStorage == false)
      {
        isOpenStorage = true;
        carInfoPanel.ShowStorage();
        NavigationAction.action.started -= OnNavigateInputStart;
        NavigationAction.action.canceled -= OnNavigateInputEnd;
        NavigationAction.action.performed -= OnNavigateInputPerformed;
      }
      else
      {
        isOpenStorage = false;
        carInfoPanel.HideStorage();
        NavigationAction.action.started += OnNavigateInputStart;
        NavigationAction.action.canceled += OnNavigateInputEnd;
        NavigationAction.action.performed += OnNavigateInputPerformed;
      }
      SoundService.PlaySFX2D("event:/SFX Kim/UI/Confirm");
    }

    /// <summary>
    /// Mouse drag and stick drag both start through this handler and end through EndDragMap.
    /// </summary>
    private void StartDragMap(InputAction.CallbackContext context)
    {
      isDragging = true;
    }

    private void EndDragMap(InputAction.CallbackContext context)
    {
      isDragging = false;
    }

    /// <summary>
    /// Handles a pointer pick. It selects the cell and plans a fresh path from currentPos, unless
    /// keeping the existing route and extending it from its last node gives the same total length,
    /// in which case the existing route is kept. It then refreshes the car panel, the line and the
    /// cost display. It hides confirm and shows a red tip when the target is unreachable or
    /// resources fall short, except for home.
    /// </summary>
    public void OnPointerClick(Vector2Int pos)
    {
      if (InputEnable == false) return;
      var currentMap = mapSystem.CurrentMap;

      SelectCell(pos);

      // Builds the grid passed to MapPathFinding. It is sized from the current map, and every cell
      // starts at 1.
      var map = new int[currentMap.Width, currentMap.Height];
      for (int i = 0; i < map.GetLength(0); i++)
      {
        for (int j = 0; j < map.GetLength(1); j++)
        {
          map[i, j] = 1;
        }
      }

      // Route cells are set to 0 here, and the next loop sets them back to 1, so both searches
      // below see a grid of ones.
      foreach (var pathNode in _determinedPathNodes)
      {
        map[pathNode.x, pathNode.y] = 0;
      }

      foreach (var t in _determinedPathNodes)
      {
        map[t.x, t.y] = 1;
      }

      var endPos = pos;
      // Two candidate paths are built: a fresh one from the player's cell, and an extension
      // starting at the route's last node.
      var points1 = MapPathFinding.FindPath(map, currentPos, endPos);
      // Last() relies on the route being non-empty, which OnShow ensures by seeding it with
      // currentPos.
      var min1StartPos = _determinedPathNodes.Last();
      var min1Points = MapPathFinding.FindPath(map, min1StartPos, endPos);
      // The start node is dropped because it is already the last node of the existing route and
      // would otherwise appear twice.
      min1Points.Remove(min1StartPos);

      // Example: the route is [A,B,C] and the extension from C becomes [D,E] after removal, for 5
      // nodes in total. If the fresh search also returns 5 nodes, the result is A,B,C,D,E. Any
      // other length uses the fresh path instead.
      if (points1.Count == _determinedPathNodes.Count + min1Points.Count)
      {
        if (min1Points == null)
        {
          throw new Exception($"未能找到有效的路径,start:{min1StartPos},goal:{endPos}");
        }

        for (var i = 0; i < _determinedPathNodes.Count; i++)
        {
          _tempPathNodes.Add(_determinedPathNodes[i]);
        }

        for (var i = 0; i < min1Points.Count; i++)
        {
          _tempPathNodes.Add(min1Points[i]);
        }
      }
      else
      {
        if (points1 == null)
        {
          throw new Exception($"未能找到有效的路径,start:{currentPos},goal:{endPos}");
        }

        for (var i = 0; i < points1.Count; i++)
        {
          _tempPathNodes.Add(points1[i]);
        }
      }

      // The route is copied from the scratch list instead of swapped, so both list instances stay
      // the same objects that other methods hold.
      _determinedPathNodes.Clear();
      foreach (var v in _tempPathNodes)
      {
        _determinedPathNodes.Add(v);
      }

      _tempPathNodes.Clear();
      ResfrshCarInfo();
      UpdateLineRenderer();
      UpdateConsume(_selection.pos);
      // Home is exempt from both the reachability check and the resource check.
      if ((tilesDic[_selection.pos].CanArrived == false || CheckResourcesEnough() == false) &&
          mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y) != "Location_Home")
      {
        mapPathView.OutOfArea();
        confirm.gameObject.SetActive(false);
        // The warning text depends on car level. Level 0 gets the no-endurance tip, and higher
        // levels are warned that the car will be downgraded. Each tip is shown only when the state
        // changes.
        if (PlayerCarService.GetCurrentLevel() == 0)
        {
          if (curMigrateState != Migrate.Lv0CarNoEndurance)
          {
            curMigrateState = Migrate.Lv0CarNoEndurance;
            UIService.ShowHudTip(Language.GetTheTranslation("UI/NewMap/Lv0CarNoEndurance"));
            UIService.SetHupTipTextRed();
          }
        }
        else
        {
          if (curMigrateState != Migrate.WillDownGrade)
          {
            curMigrateState = Migrate.WillDownGrade;
            UIService.ShowHudTip(Language.GetTheTranslation("UI/NewMap/CarWillDownGrade"));
            UIService.SetHupTipTextRed();
          }
        }
      }
      else
      {
        ShowMirgrateHudTip();
        mapPathView.InArea();
      }
    }

    /// <summary>
    /// Pans the camera with the stick. The offset is scaled by the orthographic size, so a
    /// zoomed-out view moves faster in world units. The result is clamped so the view stays inside
    /// the 25-unit map plus the viewDelta margins.
    /// </summary>
    private void OnDragMap_Stick()
    {
      //第一步：获取相机的大小，用来进行之后移动计算。
      float CameraSize = tileMapCamera.orthographicSize;

      Vector2 inputDetal = DragMapAction.action.ReadValue<Vector2>() * stickDragSensitive * CameraSize;

      var curPos = tileMapCamera.transform.localPosition;

      var newPosX = curPos.x + inputDetal.x;
      var newPosY = curPos.y + inputDetal.y;

      float screenWidth = Screen.width;
      float screenHeight = Screen.height;
      float aspectRatio = screenWidth / screenHeight;

      // Example: size 5, a 16:9 screen (aspect about 1.78) and zero margins give an x range of
      // [8.89, 16.11] and a y range of [5, 20].
      newPosX = Mathf.Clamp(newPosX, CameraSize * aspectRatio - viewDeltaX, 25 - CameraSize * aspectRatio + viewDeltaX);
      newPosY = Mathf.Clamp(newPosY, CameraSize - viewDeltaY, 25 - CameraSize + viewDeltaY);
      tileMapCamera.transform.localPosition = new Vector3(newPosX, newPosY, -10);
    }


    /// <summary>
    /// Pans the camera with the mouse. The per-frame pointer delta is subtracted rather than added,
    /// so the map content follows the pointer. It uses the same size scaling and the same clamp as
    /// the stick version.
    /// </summary>
    public void OnDragMap()
    {
      //第一步：获取相机的大小，用来进行之后移动计算。
      float CameraSize = tileMapCamera.orthographicSize;


      Vector2 inputDetal = Mouse.current.delta.ReadValue() * mouseDragSensitive * CameraSize;

      var curPos = tileMapCamera.transform.localPosition;

      var newPosX = curPos.x - inputDetal.x;
      var newPosY = curPos.y - inputDetal.y;

      float screenWidth = Screen.width;
      float screenHeight = Screen.height;
      float aspectRatio = screenWidth / screenHeight;

      newPosX = Mathf.Clamp(newPosX, CameraSize * aspectRatio - viewDeltaX, 25 - CameraSize * aspectRatio + viewDeltaX);
      newPosY = Mathf.Clamp(newPosY, CameraSize - viewDeltaY, 25 - CameraSize + viewDeltaY);
      tileMapCamera.transform.localPosition = new Vector3(newPosX, newPosY, -10);
    }

    private void StartScroll(InputAction.CallbackContext context)
    {
      isScrolling = true;
    }

    private void EndScroll(InputAction.CallbackContext context)
    {
      isScrolling = false;
    }

    /// <summary>
    /// Zooms with the scroll wheel. The y value is clamped to [-1, 1], multiplied by
    /// scrollSensitive and subtracted from the size, and the size is kept within [2.5, 7]. A
    /// positive scroll shrinks the size, which zooms in.
    /// </summary>
    private void OnScroll()
    {
      float scroll = Mathf.Clamp(ScrollMapAction.action.ReadValue<Vector2>().y, -1, 1) * scrollSensitive;
      float targetSize = tileMapCamera.orthographicSize - scroll;
      tileMapCamera.orthographicSize = Mathf.Clamp(targetSize, 2.5f, 7f);

      float screenWidth = Screen.width;
      float screenHeight = Screen.height;
      float aspectRatio = screenWidth / screenHeight;

      float currentSize = tileMapCamera.orthographicSize;
      float boundaryX = (currentSize * aspectRatio - viewDeltaX);
      float boundaryY = (currentSize - viewDeltaY);

      float xMax = 25 - currentSize * aspectRatio + viewDeltaX;
      float yMax = 25 - currentSize + viewDeltaY;


      var curPos = tileMapCamera.transform.localPosition;
      // With strict comparisons, a camera exactly on a bound is still re-clamped. A camera inside
      // the bounds for the new size is left where it is.
      if (curPos.x > boundaryX && curPos.x < xMax && curPos.y > boundaryY && curPos.y < yMax)
      {
        return;
      }

      var newPosX = Mathf.Clamp(curPos.x, boundaryX, xMax);
      var newPosY = Mathf.Clamp(curPos.y, boundaryY, yMax);
      tileMapCamera.transform.localPosition = new Vector3(newPosX, newPosY, -10);
    }

    /// <summary>
    /// Toggles the car info panel from its button; the input-action overload below does the same.
    /// </summary>
    private void OnShowCarInfo()
    {
      if (InputEnable == false)
      {
        return;
      }

      if (carInfoPanel.isCarShowed == false)
      {
        carInfoPanel.ShowCarInfo();
      }
      else
      {
        carInfoPanel.HideCarInfo();
      }
    }

    private void OnShowCarInfo(InputAction.CallbackContext context)
    {
      if (InputEnable == false)
      {
        return;
      }

      if (carInfoPanel.isCarShowed == false)
      {
        carInfoPanel.ShowCarInfo();
      }
      else
      {
        carInfoPanel.HideCarInfo();
      }
    }

    /// <summary>
    /// Turns the stick direction into a one-cell step. The larger axis wins and must pass the dead
    /// zone; equal magnitudes do nothing. Stick up moves to map row y-1 because map rows run
    /// opposite to tilemap rows (see MapPosToTilemapPos).
    /// </summary>
    private void OnNavigateInput()
    {
      void SelectNextCell(Vector2Int direction)
      {
        // A step off the grid is ignored, but OnNavigate still runs and the repeat delay is still
        // set.
        var nextPos = _selection.pos + direction;
        if (nextPos.x < 0 || nextPos.x >= mapSystem.CurrentMap.Width || nextPos.y < 0 ||
            nextPos.y >= mapSystem.CurrentMap.Height)
        {
          return;
        }

        SelectCell(nextPos);
      }

      if (navigateTimeCount > 0)
      {
        return;
      }

      // Example: input (-0.8, 0.3) with dead zone 0.2 steps left, because -0.8 is below -0.2 and
      // 0.8 is greater than 0.3.
      if (inputValue.x < -navigationDeadZone && Mathf.Abs(inputValue.x) > Mathf.Abs(inputValue.y))
      {
        Vector2Int direction = new Vector2Int(-1, 0);
        SelectNextCell(direction);
      }
      else if (inputValue.x > navigationDeadZone && Mathf.Abs(inputValue.x) > Mathf.Abs(inputValue.y))
      {
        Vector2Int direction = new Vector2Int(1, 0);
        SelectNextCell(direction);
      }
      else if (inputValue.y < -navigationDeadZone && Mathf.Abs(inputValue.x) < Mathf.Abs(inputValue.y))
      {
        Vector2Int direction = new Vector2Int(0, 1);
        SelectNextCell(direction);
      }
      else if (inputValue.y > navigationDeadZone && Mathf.Abs(inputValue.x) < Mathf.Abs(inputValue.y))
      {
        Vector2Int direction = new Vector2Int(0, -1);
        SelectNextCell(direction);
      }
      else
      {
        return;
      }

      // Route planning runs after every accepted direction. The 0.3 s delay then sets the repeat
      // rate while the stick is held.
      OnNavigate();
      navigateTimeCount = 0.3f;
    }

    /// <summary>
    /// The stick value is captured even when input is disabled, but the navigating flag is only set
    /// while input is enabled.
    /// </summary>
    private void OnNavigateInputStart(InputAction.CallbackContext context)
    {
      inputValue = NavigationAction.action.ReadValue<Vector2>();
      if (!InputEnable)
      {
        navigateInputing = false;
        return;
      }

      navigateInputing = true;
    }

    private void OnNavigateInputPerformed(InputAction.CallbackContext context)
    {
      inputValue = NavigationAction.action.ReadValue<Vector2>();
    }

    /// <summary>
    /// Zeroing the timer lets a fresh push act immediately instead of waiting out the delay.
    /// </summary>
    private void OnNavigateInputEnd(InputAction.CallbackContext context)
    {
      navigateInputing = false;
      navigateTimeCount = 0;
    }

    /// <summary>
    /// Counts the route steps that are charged. Nodes inside the free square around (12,12) are
    /// free, and the start node is never charged. Example with free range 2 and a route
    /// (12,12)→…→(16,12): 5 nodes minus 3 inside leaves 2. For a route (16,12)→(14,12): 3 nodes,
    /// minus 1 inside, minus 1 for the start outside, leaves 1.
    /// </summary>
    private int GetCostLength()
    {
      int costLen = _determinedPathNodes.Count;
      int moveRange = PlayerCarService.GetFreeMoveRange();

      foreach (var cell in _determinedPathNodes)
      {
        if (Mathf.Abs(cell.x - 12) <= moveRange && Mathf.Abs(cell.y - 12) <= moveRange)
        {
          costLen--;
        }
      }

      // Index 0 requires a non-empty route. The start is subtracted here only if it lies outside
      // the free square, because the loop above has already subtracted it otherwise.
      if (Mathf.Abs(_determinedPathNodes[0].x - 12) > moveRange || Mathf.Abs(_determinedPathNodes[0].y - 12) > moveRange)
      {
        costLen--;
      }

      // Keeps the result non-negative.
      if (costLen < 0)
      {
        costLen = 0;
      }

      return costLen;
    }

    /// <summary>
    /// Chooses the HUD tip for a route that passes the reachability and resource checks. The two
    /// amounts stay 0 for home or for a route with no charged steps; otherwise MapSystem fills them
    /// with the route's gasoline and endurance use. Inside the free square the state turns free
    /// silently. Outside it, a tip appears only when the state changes.
    /// </summary>
    private void ShowMirgrateHudTip()
    {
      //获取当前的汽油量，耐久值，免费移动范围
      var moveRange = PlayerCarService.GetFreeMoveRange();
      int _gasolineEnough = 0;
      var _carGasoline = mapSystem.GetCarCurrentGasoline();
      var _enduranceEnough = 0;
      var _carEndurance = mapSystem.GetCarCurrentEndurance();
      var costLen = GetCostLength();

      if (mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y) != "Location_Home")
      {
        if (costLen > 0)
        {
          mapSystem.CalculateGasolineAndEnduranceEnough(_carGasoline, _carEndurance, costLen,
            out _gasolineEnough, out _enduranceEnough);
        }
      }

      if (Mathf.Abs(_selection.pos.x - 12) <= moveRange && Mathf.Abs(_selection.pos.y - 12) <= moveRange)
      {
        if (_gasolineEnough == 0 && _enduranceEnough <= 1)
        {
          if (curMigrateState != Migrate.free)
          {
            curMigrateState = Migrate.free;
          }
        }
      }
      else
      {
        // Gasoline that covers the cost and at most 1 endurance counts as a plain paid move. The
        // NotFree tip appears only when coming from the free state.
        if (_gasolineEnough <= _carGasoline && _enduranceEnough < 2)
        {
          if (curMigrateState == Migrate.free)
          {
            curMigrateState = Migrate.NotFree;
            UIService.ShowHudTip(Language.GetTheTranslation("UI/NewMap/NotFreeRangeMove"));
          }
        }
        else
        {
          // Example: endurance 8 with 3 needed leaves 5, which gives the low-gas tip. Endurance 6
          // with 3 needed leaves 3, which gives the low-endurance tip (the low-gas tip for a
          // level-0 car). If the need exceeds current endurance, no tip is shown.
          if (_carEndurance - _enduranceEnough >= 5)
          {
            if (curMigrateState != Migrate.LowGas)
            {
              curMigrateState = Migrate.LowGas;
              UIService.ShowHudTip(Language.GetTheTranslation("UI/NewMap/LawGasMove"));
              UIService.SetHupTipTextRed();
            }
          }
          else
          {
            if (_carEndurance - _enduranceEnough >= 0)
            {
              if (PlayerCarService.GetCurrentLevel() == 0)
              {
                if (curMigrateState != Migrate.LowGas)
                {
                  curMigrateState = Migrate.LowGas;
                  UIService.ShowHudTip(Language.GetTheTranslation("UI/NewMap/LawGasMove"));
                }
              }
              else
              {
                if (curMigrateState != Migrate.LowEndurance)
                {
                  curMigrateState = Migrate.LowEndurance;
                  UIService.ShowHudTip(Language.GetTheTranslation("UI/NewMap/LawEnduranceMove"));
                }
              }

              UIService.SetHupTipTextRed();
            }
          }
        }
      }
    }


    /// <summary>
    /// Handles a stick pick, extending or trimming the route one selection at a time. A cell
    /// already on the route cuts off everything after it. Home, or a return into the reachable
    /// square after leaving it, replans from currentPos. Otherwise a new path is appended from the
    /// last node while route cells hold 0 in the grid.
    /// </summary>
    private void OnNavigate()
    {
      //跳转到已经添加的节点
      if (_determinedPathNodes.Contains(_selection.pos))
      {
        var index = _determinedPathNodes.IndexOf(_selection.pos);
        // Example: route [A,B,C,D] with B selected gives index 1, so RemoveRange(2, 2) leaves
        // [A,B].
        _determinedPathNodes.RemoveRange(index + 1, _determinedPathNodes.Count - (index + 1));
        if (tilesDic[_selection.pos].CanArrived == true && isInArea == false)
        {
          isInArea = true;
        }
      }
      else
      {
        _tempPathNodes.Clear();
        // Reselecting the current end of the route changes nothing; only the refresh steps below
        // run.
        if (_selection.pos != _determinedPathNodes.Last())
        {
          var currentMap = mapSystem.CurrentMap;
          var map = new int[currentMap.Width, currentMap.Height];
          for (int i = 0; i < map.GetLength(0); i++)
          {
            for (int j = 0; j < map.GetLength(1); j++)
            {
              map[i, j] = 1;
            }
          }

          foreach (var pathNode in _determinedPathNodes)
          {
            map[pathNode.x, pathNode.y] = 0;
          }

          // Home always restarts the route at currentPos. Route cells are reset to 1 first, so the
          // fresh search sees the same grid as the pointer path.
          if (mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y) == "Location_Home")
          {
            foreach (var t in _determinedPathNodes)
            {
              map[t.x, t.y] = 1;
            }

            _determinedPathNodes.Clear();
            _determinedPathNodes.Add(currentPos);

            var startPos = currentPos;
            var endPos = _selection.pos;
            var points = MapPathFinding.FindPath(map, startPos, endPos);
            if (points == null)
            {
              throw new System.Exception($"未能找到有效的路径,start:{startPos},goal:{endPos}");
            }

            // Index 0 is skipped because it is the start cell, which the route already holds.
            for (var i = 1; i < points.Count; i++)
            {
              _tempPathNodes.Add(points[i]);
            }

            foreach (var v in _tempPathNodes)
            {
              _determinedPathNodes.Add(v);
            }

            _tempPathNodes.Clear();
          }
          else if (tilesDic[_selection.pos].CanArrived == false)
          {
            if (isInArea == true)
            {
              isInArea = false;
            }

            var startPos = _determinedPathNodes.Last();
            var endPos = _selection.pos;
            var points = MapPathFinding.FindPath(map, startPos, endPos);
            if (points == null)
            {
              throw new System.Exception($"未能找到有效的路径,start:{startPos},goal:{endPos}");
            }

            for (var i = 1; i < points.Count; i++)
            {
              _tempPathNodes.Add(points[i]);
            }

            foreach (var v in _tempPathNodes)
            {
              _determinedPathNodes.Add(v);
            }

            _tempPathNodes.Clear();
          }
          else
          {
            // Coming back inside after leaving resets the route to currentPos and searches afresh,
            // which drops the detour that went outside.
            if (isInArea == false)
            {
              isInArea = true;
              foreach (var t in _determinedPathNodes)
              {
                map[t.x, t.y] = 1;
              }

              _determinedPathNodes.Clear();
              _determinedPathNodes.Add(currentPos);

              var startPos = currentPos;
              var endPos = _selection.pos;
              var points = MapPathFinding.FindPath(map, startPos, endPos);
              if (points == null)
              {
                throw new System.Exception($"未能找到有效的路径,start:{startPos},goal:{endPos}");
              }

              for (var i = 1; i < points.Count; i++)
              {
                _tempPathNodes.Add(points[i]);
              }

              foreach (var v in _tempPathNodes)
              {
                _determinedPathNodes.Add(v);
              }

              _tempPathNodes.Clear();
            }
            else
            {
              // Staying inside just appends the new segment from the current route end.
              var startPos = _determinedPathNodes.Last();
              var endPos = _selection.pos;
              var points = MapPathFinding.FindPath(map, startPos, endPos);
              if (points == null)
              {
                throw new System.Exception($"未能找到有效的路径,start:{startPos},goal:{endPos}");
              }

              for (var i = 1; i < points.Count; i++)
              {
                _tempPathNodes.Add(points[i]);
              }

              foreach (var v in _tempPathNodes)
              {
                _determinedPathNodes.Add(v);
              }

              _tempPathNodes.Clear();
            }
          }
        }
      }

      // Runs the same refresh as the pointer path. Here the confirm button keeps the state that
      // SelectCell gave it.
      ResfrshCarInfo();
      UpdateLineRenderer();
      UpdateConsume(_selection.pos);
      if ((tilesDic[_selection.pos].CanArrived == false || CheckResourcesEnough() == false) &&
          mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y) != "Location_Home")
      {
        mapPathView.OutOfArea();
        if (PlayerCarService.GetCurrentLevel() == 0)
        {
          if (curMigrateState != Migrate.Lv0CarNoEndurance)
          {
            curMigrateState = Migrate.Lv0CarNoEndurance;
            UIService.ShowHudTip(Language.GetTheTranslation("UI/NewMap/Lv0CarNoEndurance"));
            UIService.SetHupTipTextRed();
          }
        }
        else
        {
          if (curMigrateState != Migrate.WillDownGrade)
          {
            curMigrateState = Migrate.WillDownGrade;
            UIService.ShowHudTip(Language.GetTheTranslation("UI/NewMap/CarWillDownGrade"));
            UIService.SetHupTipTextRed();
          }
        }
      }
      else
      {
        mapPathView.InArea();
        ShowMirgrateHudTip();
      }
    }


    /// <summary>
    /// Returns true when no steps are charged. Returns false when car endurance is 0. Otherwise it
    /// returns false only if gasoline is at or below the gasoline needed and endurance is below the
    /// endurance needed. Example: gas 2 with 3 needed, endurance 5 with 4 needed gives true,
    /// because the endurance suffices.
    /// </summary>
    private bool CheckResourcesEnough()
    {
      if (GetCostLength() == 0)
      {
        return true;
      }

      if (GameWorldBase.Instance.Car.endurance == 0)
      {
        return false;
      }

      int _gasolineEnough;
      int _enduranceEnough;
      mapSystem.CalculateGasolineAndEnduranceEnough(GameWorldBase.Instance.Car.gasCount,
        GameWorldBase.Instance.Car.endurance, GetCostLength(),
        out _gasolineEnough, out _enduranceEnough);


      if (GameWorldBase.Instance.Car.gasCount <= _gasolineEnough &&
          GameWorldBase.Instance.Car.endurance < _enduranceEnough)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Submit acts as skip while a move is running. Otherwise it needs a visible confirm button, a
    /// location or dungeon target and at least one step. For any target other than home, it refuses
    /// when arrival would pass the next mad time, when a charged route meets zero endurance, when a
    /// level-0 car lacks resources, when the car level is negative, or when the gout buff forbids
    /// the move.
    /// </summary>
    private void OnSubmitInput()
    {
      if (isViewMode) return;
      if (_moveCoroutine != null)
      {
        _skip = true;
        return;
      }

      if (confirm.gameObject.activeSelf == false) return;

      if (_selection.cellType != CellType.Location && _selection.cellType != CellType.Dungeon ||
          _determinedPathNodes.Count <= 1)
      {
        return;
      }

      float timeCost = 0;

      if (mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y) != "Location_Home")
      {
        // Steps equal nodes minus one, because the first node is the starting cell.
        var travelLength = _determinedPathNodes.Count - 1;
        timeCost = CalculateTimeCost();
        if (CheckWillNightMad(timeCost))
        {
          // The values computed here feed only the tip choice and the warning log; the move is
          // refused either way.
          var nextTime = (int) TimeService.GetGameTotalSeconds() + timeCost;
          int madTime = AnlingService.GetNextMadTime();
          var (nextTimeDay, nextTimeHour, nextTimeMinute, _) = TimeService.ConvertTicksToDateTime((int)nextTime);
          var (madTime_Day, madTime_Hour, madTime_Minute, _) = TimeService.ConvertTicksToDateTime(madTime);
          var timeDiff = nextTime - madTime;
          var hour = timeDiff / 3600;
          var minute = (timeDiff - hour * 3600) / 60;
          if (CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling)
          { 
            UIService.ShowHudTip(LanguageService.GetTranslation("Dialog/Map/TimeLimit"));
          }
          else if (CharacterService.GetMainPlayer().GetMemberType() == MemberType.Cody)
          {
            UIService.ShowHudTip(LanguageService.GetTranslation("Dialog/Map/TimeLimitCody"));
          }
          Debug.LogWarning(
            $"到达时间:{nextTimeHour}时{nextTimeMinute}分 发狂时间:{madTime_Hour}时{madTime_Minute}分  旅行时间超过发狂时间 {hour}小时 {minute}分"
          );
          return;
        }

        if (GameWorldBase.Instance.Car.endurance == 0 && GetCostLength() > 0)
        {
          UIService.ShowHudTip(Language.GetTheTranslation("NewMap/NoResources"));
          return;
        }

        // For a level-0 car the resource check uses the boolean result from MapSystem. Higher
        // levels skip this check.
        if (PlayerCarService.GetCurrentLevel() == 0)
        {
          var costLen = GetCostLength();
          int _gasolineEnough;
          int _enduranceEnough;
          if (costLen > 0)
          {
            //先检查汽油量，然后确定要减少多少。
            if (!mapSystem.CalculateGasolineAndEnduranceEnough(GameWorldBase.Instance.Car.gasCount,
              GameWorldBase.Instance.Car.endurance, costLen, out _gasolineEnough, out _enduranceEnough))
            {
              UIService.ShowHudTip(Language.GetTheTranslation("NewMap/NoResources"));
              return;
            }
          }
        }
        else if (PlayerCarService.GetCurrentLevel() < 0)
        {
          UIService.ShowHudTip(Language.GetTheTranslation("NewMap/NoResources"));
          return;
        }

        if (CheckGoutSymptomCantMove(travelLength))
        {
          return;
        }
      }

      // Home reaches the popup with timeCost 0, which later makes TryHandle run with costTime
      // false.
      ShowPopup(timeCost);
    }

    /// <summary>
    /// Returns true only when night madness is enabled and the current game seconds, truncated to
    /// int, plus timeCost pass the next mad time.
    /// </summary>
    private static bool CheckWillNightMad(float timeCost)
    {
      var isWillNightMad = false;

      if (NightMadSystem.CheckNightMadEnable())
      {
        var nextTime = (int) TimeService.GetGameTotalSeconds() + timeCost;
        int madTime = AnlingService.GetNextMadTime();
        if (nextTime > madTime)
        {
          isWillNightMad = true;
        }
      }

      return isWillNightMad;
    }

    /// <summary>
    /// Returns the total travel time in seconds. It is 0 when Anling has the bag-empty buff and the
    /// common inventory is empty. Otherwise, for non-home targets it is per-step minutes × 60 ×
    /// steps, and each Anling IncreaseTravelTimeCost buff adds its configured hours × 3600, home
    /// included. Example: 30 minutes per step over 4 steps gives 7200 s, and a 0.5 h buff makes it
    /// 9000 s.
    /// </summary>
    private float CalculateTimeCost()
    {
      float timeCost = 0;
      var mainPlayer = CharacterService.GetMainPlayer();
      if (mainPlayer is IMainPlayerAnling)
      {
        if (mainPlayer.HasBuff("TravelNotCostTimeWhenBagEmpty"))
        {
          if (InventoryService.CommonInventory.IsEmpty())
          {
            return 0;
          }
        }
      }

      var travelLength = _determinedPathNodes.Count - 1;
      //生成需要对应的时间。

      if (mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y) != "Location_Home")
      {
        timeCost = (CalculateTimeCostPerUnit(CodyService.TravelCostHalfTime) * 60) * travelLength;
      }

      if (mainPlayer is IMainPlayerAnling)
      {
        foreach (var buff in mainPlayer.GetAllBuffs())
        {
          if (buff.GetBuffId() == "IncreaseTravelTimeCost")
          {
            var level = AnlingService.GetBuffSourceLevel(buff);
            var travelCost = AnlingService.GetSymptomLevelConfigFloat(buff.BuffSource, "迁移增加耗时", level);
            timeCost += travelCost * 3600;
          }
        }
      }

      return timeCost;
    }

    /// <summary>
    /// Applies only when Anling is the main player. With any CantTravelLongDistancesBuff, a route
    /// longer than one step is refused. A one-step route is refused while the cooldown since the
    /// last travel is still running. Cooldown and source come from the last such buff found, and
    /// the level is the highest found.
    /// </summary>
    private bool CheckGoutSymptomCantMove(int length)
    {
      //检测痛风症状，如果当前处于痛风症状下，且等级大于等于1的话，那么在格挡值剩余大于1的时候，则不能进行移动
      if (!(CharacterService.GetMainPlayer() is IMainPlayerAnling))
      {
        return false;
      }

      var isHasBuff = false;
      float travelCooldown = 0;
      string buffSource = string.Empty;
      SymptomLevelType level = SymptomLevelType.Level1;
      foreach (var buff in GameWorldBase.Instance.anling.Buffs)
      {
        if (buff is CantTravelLongDistancesBuff cantTravelLongDistancesBuff)
        {
          isHasBuff = true;
          travelCooldown= cantTravelLongDistancesBuff.travelCooldown;
          buffSource = cantTravelLongDistancesBuff.BuffSource;
          var temLevel = AnlingService.GetBuffSourceLevel(buff);
          if (temLevel > level)
          {
            level = temLevel;
          }
        }
      }

      if (isHasBuff)
      {
        if (length > 1)
        {
          UIService.ShowHudTip(string.Format(LanguageService.GetTranslation("UI/Buff/Gout/BanForSlot"), AnlingService.GetSymptomTitle(buffSource, level)));
          return true;
        }
        else
        {
          var gameNowTotalSecond= TimeService.GetGameTotalSeconds();
          var gameLastTravelTimeStamp = WorldService.LastTravelTimeStamp;
          var cantTravelTime = travelCooldown * 3600;
          // Example: a 2 h cooldown is 7200 s. If 3000 s have passed, the move is refused and the
          // tip shows (7200 - 3000) / 60 = 70 minutes to wait.
          if (gameNowTotalSecond-gameLastTravelTimeStamp < cantTravelTime)
          {
            var waitMin =
              (gameLastTravelTimeStamp + cantTravelTime - gameNowTotalSecond)/60;
            UIService.ShowHudTip(string.Format(LanguageService.GetTranslation("UI/Buff/Gout/BanForTime"), AnlingService.GetSymptomTitle(buffSource,level), (int)waitMin));
            return true;
          }
          
        }
      }

      return false;
    }

    /// <summary>
    /// Returns minutes per step. The map's per-unit value is multiplied by 60, halved when halfCost
    /// is true, and truncated to int. When Cody travels, it is then divided by 1 plus each speed
    /// buff rate plus TravelReduceTimePercent. Example: 0.5 × 60 = 30, and with a 0.2 buff and 0.3
    /// reduction, 30 / 1.5 = 20.
    /// </summary>
    private int CalculateTimeCostPerUnit(bool halfCost)
    {
      int timeCost = 0;
      if (halfCost)
      {
        timeCost = (int) (mapSystem.GetTimeCostPerUnit() * 60 * 0.5f);
      }
      else
      {
        timeCost = (int) (mapSystem.GetTimeCostPerUnit() * 60);
      }

      float costMultiplier = 1;
      if (LevelSystem.GetTravelCharacters().Any(x => x.MemberType == MemberType.Cody))
      {
        foreach (var buff in GameWorldBase.Instance.cody.Buffs)
        {
          if (buff is IncreaseWorldMoveSpeedBuff morespeedbuff)
          {
            costMultiplier += morespeedbuff.Rate;
          }
        }

        costMultiplier += CodyService.TravelReduceTimePercent;
      }

      timeCost = (int) (timeCost / costMultiplier);
      return timeCost;
    }

    /// <summary>
    /// Shows the time, endurance and gasoline cost on the selected location or dungeon tile and
    /// hides the previous tile's display. Nothing is shown for the location the player is at. Time
    /// is passed in hours, and the tile scale follows zoom: size 5 gives 1 and size 2.5 gives 0.5.
    /// </summary>
    private void UpdateConsume(Vector2Int cellPos)
    {
      if (isViewMode) return;
      var cell = mapSystem.CurrentMap.GetCell(cellPos.x, cellPos.y);
      var location = GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId());
      if (_selection.cellType == CellType.Location || _selection.cellType == CellType.Dungeon)
      {
        // Vector2Int.zero marks that no tile currently shows cost info.
        if (lastLocation != Vector2Int.zero) tilesDic[lastLocation].HideConsumeInfo();
        if (location != cell)
        {
          int _gasolineEnough = 0;
          var _carGasoline = mapSystem.GetCarCurrentGasoline();
          var _enduranceEnough = 0;
          var _carEndurance = mapSystem.GetCarCurrentEndurance();
          var costLen = GetCostLength();
          var timeCost = CalculateTimeCost() / 3600f;
          var moveRange = PlayerCarService.GetFreeMoveRange();
          if (mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y) != "Location_Home")
          {
            if (costLen > 0)
            {
              mapSystem.CalculateGasolineAndEnduranceEnough(_carGasoline, _carEndurance, costLen,
                out _gasolineEnough, out _enduranceEnough);
            }
          }


          tilesDic[cellPos].ShowConsumeInfo(timeCost, _enduranceEnough,
            _gasolineEnough, MapPathView._lastDirection, tileMapCamera.orthographicSize / 5f);
          if (lastLocation != cellPos)
          {
            lastLocation = cellPos;
          }
        }
      }
      else
      {
        // Any other cell kind hides the display and clears the marker.
        if (lastLocation != Vector2Int.zero) tilesDic[lastLocation].HideConsumeInfo();
        lastLocation = Vector2Int.zero;
      }
    }

    /// <summary>
    /// Moves the selection frame and updates the info panel, tile highlight and confirm button
    /// according to the cell kind. Confirm appears only for a reachable location other than the
    /// current one, or for a dungeon that is being shown, and never in view mode. Ends by moving
    /// the camera toward the cell.
    /// </summary>
    private void SelectCell(Vector2Int cellPos)
    {
      _selection.pos = cellPos;
      var cell = mapSystem.CurrentMap.GetCell(cellPos.x, cellPos.y);
      if (!string.IsNullOrEmpty(cell) && cell.StartsWith("Location_"))
      {
        if (GameWorldBase.Instance.hasUnlockedLocations.Contains(cell))
        {
          _selection.cellType = CellType.Location;
        }
        else
        {
          _selection.cellType = CellType.Empty;
        }
      }
      else
      {
        // A cell that is not a location is a dungeon cell only if the world reports a dungeon
        // there.
        var hasDungeonAtPos = CheckHasDungeon(cellPos.x, cellPos.y);
        _selection.cellType = hasDungeonAtPos ? CellType.Dungeon : CellType.Empty;
      }

      var pos = tilemap.GetCellCenterWorld(MapPosToTilemapPos(cellPos));
      // The -0.2 z offset puts the frame nearer the camera, which sits at z -10.
      selectFrame.transform.position = pos + new Vector3(0f, 0f, -.2f);

      var tileInfoPanelUIView = tileInfoPanel.GetComponent<UIView>();

      var pos1 = _selection.pos;
      var cell1 = mapSystem.CurrentMap.GetCell(pos1.x, pos1.y);
      var locationId = GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId());
      if (_selection.cellType == CellType.Location)
      {
        // Indexing throws if the id is missing, which is why OnShow fills the dictionary before
        // its first SelectCell.
        tileInfoPanel.Refresh(cell1, locationResourceInfoDic[cell1]);
        if (tileInfoPanelUIView.visibilityState == Undying.VisibilityState.Hidden)
        {
          tileInfoPanelUIView.Show(true);
        }

        if (lastCell != Vector2Int.zero)
        {
          var lastCell1 = mapSystem.CurrentMap.GetCell(lastCell.x, lastCell.y);
          // The flag passed tells the tile whether it is the player's current location, both on
          // deselect and on select.
          tilesDic[lastCell].SetAsDeselected(locationId == lastCell1);
        }

        lastCell = cellPos;
        tilesDic[cellPos].SetAsSelected(locationId == cell1);
        if (locationId != cell1)
        {
          if (tilesDic[cellPos].CanArrived)
          {
            if (isViewMode == false) confirm.gameObject.SetActive(true);
          }
          else
          {
            confirm.gameObject.SetActive(false);
          }
        }
        else
        {
          confirm.gameObject.SetActive(false);
        }
      }
      else if (_selection.cellType == CellType.Dungeon)
      {
        if (tilesDic[_selection.pos].CheckShowingDungeon())
        {
          // First throws when no dungeon matches the position; the visible-dungeon check above
          // guards this.
          var dungeon =
            GameWorldBase.Instance.dungeons.First(x => x.mapPos == cellPos);
          var dungeonId = dungeon.dungeonId;
          var belongTo = dungeon.belongTo;
          tileInfoPanel.RefreshDungeon(belongTo, dungeonId);
          if (tileInfoPanelUIView.visibilityState == Undying.VisibilityState.Hidden)
          {
            tileInfoPanelUIView.Show(true);
          }

          if (lastCell != Vector2Int.zero)
          {
            var lastCell1 = mapSystem.CurrentMap.GetCell(lastCell.x, lastCell.y);
            tilesDic[lastCell].SetAsDeselected(locationId == lastCell1);
            // Dungeon and empty selections clear lastCell, while a location selection stores its
            // own cell.
            lastCell = Vector2Int.zero;
          }

          if (isViewMode == false) confirm.gameObject.SetActive(true);
        }
        else
        {
          if (tileInfoPanelUIView.visibilityState == Undying.VisibilityState.Visiable)
          {
            tileInfoPanelUIView.Hide();
          }

          if (lastCell != Vector2Int.zero)
          {
            var lastCell1 = mapSystem.CurrentMap.GetCell(lastCell.x, lastCell.y);
            tilesDic[lastCell].SetAsDeselected(locationId == lastCell1);
            lastCell = Vector2Int.zero;
          }


          confirm.gameObject.SetActive(false);
        }
      }
      else
      {
        if (tileInfoPanelUIView.visibilityState == Undying.VisibilityState.Visiable)
        {
          tileInfoPanelUIView.Hide();
        }

        if (lastCell != Vector2Int.zero)
        {
          var lastCell1 = mapSystem.CurrentMap.GetCell(lastCell.x, lastCell.y);
          tilesDic[lastCell].SetAsDeselected(locationId == lastCell1);
          lastCell = Vector2Int.zero;
        }

        confirm.gameObject.SetActive(false);
      }

      // Passing true makes the camera tween instead of jumping when the cell is already inside the
      // camera bounds.
      SetCameraPos(cellPos, true);
    }

    /// <summary>
    /// Map rows run opposite to tilemap rows: map y 0 becomes tile row 24, and map y 24 becomes row
    /// 0.
    /// </summary>
    private Vector3Int MapPosToTilemapPos(Vector2Int input)
    {
      return new Vector3Int(input.x, 24 - input.y, 0);
    }

    private void OnFocus()
    {
      ListenInput();
    }

    private void OnLoseFocus()
    {
      UnListenInput();
    }

    /// <summary>
    /// Prepares the map each time the view opens. It hides the main camera, resets buttons and
    /// tips, finds the player's cell, builds the tiles once, paints every cell and marks dungeons
    /// and reachability. Resource info must be filled before SelectCell, and the route must be
    /// cleared and seeded with currentPos before the line and the car panel read it.
    /// </summary>
    private void OnShow()
    {
      _skip = false;
      curMigrateState = Migrate.none;
      mapRoot.SetActive(true);
      QTEService.QTEInActive();
      mainCamera = Camera.main;
      // The main camera is switched off while the tile map camera renders; both close methods
      // switch it back on.
      mainCamera.gameObject.SetActive(false);
      navigateInputing = false;
      confirm.GetComponent<ButtonController>().text = Language.GetTheTranslation("UI_Map_moveMethod_Walk");
      openStorage.gameObject.SetActive(true);
      navigateBtn.SetActive(true);
      closeMap.gameObject.SetActive(true);
      carInfoPanel.gameObject.SetActive(true);

      //需要在各个操作之前核定库存耐久值，地图上主要是对现有的。
      carInfoPanel.RefreshCarStorage();


      // The float cast avoids integer division. Example: 20 of 100 endurance gives 0.2, which is
      // not above 0.25, so the warning panel is shown.
      var curCarEndurance = PlayerCarService.GetCurrentEndurance();
      var totalEndurance = PlayerCarService.GetMaxEndurance();
      if ((float) curCarEndurance / totalEndurance > 0.25f)
      {
        LowEndurancePanel.gameObject.SetActive(false);
      }
      else
      {
        LowEndurancePanel.gameObject.SetActive(true);
      }

      var currentMap = mapSystem.CurrentMap;
      // MainPlayer 0 selects Anling; any other value selects Cody.
      var careCharacter = GameWorldBase.Instance.MainPlayer == 0
        ? (PlayerCharacter) GameWorldBase.Instance.anling
        : GameWorldBase.Instance.cody;
      // A level id containing "(" is a map-coordinate id of the form "(x,y)", as written when the
      // party stops at a dungeon. Otherwise the player's cell is found by scanning for the current
      // location id.
      if (careCharacter.CurrentLevelId.Contains("("))
      {
        currentPos = MapSystem.ParseMapPos(careCharacter.CurrentLevelId);
      }
      else
      {
        var locationId = GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId());
        for (int i = 0; i < currentMap.Width; i++)
        {
          for (int j = 0; j < currentMap.Height; j++)
          {
            if (currentMap.GetCell(i, j) == locationId)
            {
              currentPos = new Vector2Int(i, j);
              // break leaves only the inner loop, so if the id appears more than once, the match
              // in the highest column wins.
              break;
            }
          }
        }
      }

      // Tile views are created only on the first show; later shows just repaint them.
      if (tilesDic.Count == 0)
      {
        for (int i = 0; i < currentMap.Width; i++)
        {
          for (int j = 0; j < currentMap.Height; j++)
          {
            var pos = new Vector2Int(i, j);
            var tilePos = MapPosToTilemapPos(pos);
            var tmpPos = new Vector3Int(tilePos.x, tilePos.y, 0);
            var tile = Instantiate(tilePrefab, tilemap.transform);
            tile.name = pos.ToString();
            tile.transform.localPosition = tilemap.GetCellCenterLocal(tmpPos);
            tilesDic[pos] = tile.GetComponent<MapTileView>();
            tilesDic[pos].Pos = pos;
            tilesDic[pos].map = this;
          }
        }
      }

      playerPosMarker.transform.localPosition = tilesDic[currentPos].transform.localPosition;
      foreach (var kvp in tilesDic)
      {
        var pos = kvp.Key;
        var mapTileView = kvp.Value;
        var tilePos = MapPosToTilemapPos(pos);
        var tmpPos = new Vector3Int(tilePos.x, tilePos.y, 0);
        var cell = currentMap.GetCell(pos.x, pos.y);
        // An empty cell gets the dungeon tile when a dungeon exists there, otherwise the empty
        // tile.
        if (string.IsNullOrEmpty(cell))
        {
          var hasDungeonAtPos = CheckHasDungeon(pos.x, pos.y);
          tilemap.SetTile(tmpPos, hasDungeonAtPos ? dungenTile : emptyTile);
          mapTileView.SetAsEmpty();
        }
        else if (cell.StartsWith("Location_"))
        {
          var locationId = cell;
          if (GameWorldBase.Instance.hasUnlockedLocations.Contains(locationId))
          {
            tilemap.SetTile(tmpPos, locationTile);
            // Only the first plant resource found sets the resource icon, using its red-dot mark.
            var resourceStatisticsInfos = levelSystem.CalculateLocationResourceStatisticsInfos(locationId)
              .Where(x => x.HaveResource).ToArray();

            mapTileView.SetAsLocation(locationId, currentPos == pos);
            foreach (var resourceStatisticsInfo in resourceStatisticsInfos)
            {
              if (resourceStatisticsInfo.ResourceType == ResourceType.Plant)
              {
                mapTileView.SetResourcesIcon(resourceStatisticsInfo.WithRedPointMark);
                break;
              }
            }
          }
          else
          {
            tilemap.SetTile(tmpPos, emptyTile);
            mapTileView.SetAsEmpty();
          }
        }
        else
        {
          tilemap.SetTile(tmpPos, emptyTile);
          mapTileView.SetAsEmpty();
        }
      }

      // The dungeon pass uses the full move range, not the smaller free range. Every index in the
      // square must stay within the grid, because tilesDic has no key outside it.
      var basePos = new Vector2Int(12, 12);
      var range = PlayerCarService.GetMoveRange();
      for (var i = basePos.x - range; i <= basePos.x + range; i++)
      {
        for (int j = basePos.y - range; j <= basePos.y + range; j++)
        {
          var isHasDungeon = CheckHasDungeon(i, j);
          if (isHasDungeon)
          {
            tilesDic[new Vector2Int(i, j)].SetAsDungeon();
          }
        }
      }


      // The camera snaps here without a tween. SelectCell then starts its own move from this
      // position.
      SetCameraPos(currentPos);
      CalculateLocationResourceInfo(currentMap);
      SelectCell(currentPos);
      CleatPath();
      AddNode(currentPos);
      UpdateLineRenderer();
      ResfrshCarInfo();


      tileInfoPanel.Show();
      carInfoPanel.Show();
      var vectorPos = Vector2Int.zero;
      freeMoveRangeFlash.SetFloat("TimeOffset", 0f);
      // Example with free range 1 and move range 3: cell (14,12) uses the normal flash material
      // but has CanArrived true. Cell (16,12) has CanArrived false.
      for (int i = 0; i < 25; i++)
      {
        for (int j = 0; j < 25; j++)
        {
          vectorPos.x = i;
          vectorPos.y = j;
          var moveRange = PlayerCarService.GetFreeMoveRange();
          if (Mathf.Abs(i - 12) <= moveRange && Mathf.Abs(j - 12) <= moveRange)
          {
            tilesDic[vectorPos].SetMaterial(freeMoveRangeFlash);
          }
          else
          {
            tilesDic[vectorPos].SetMaterial(flash);
          }


          if (i < basePos.x - range || i > basePos.x + range || j < basePos.y - range || j > basePos.y + range)
          {
            tilesDic[vectorPos].CanArrived = false;
          }
          else
          {
            tilesDic[vectorPos].CanArrived = true;
          }
        }
      }

      // The unlocked count is capped at the number of locations in the database so the label never
      // shows more than the total.
      var measureUnlocked = GameWorldBase.Instance.hasUnlockedLocations.Count;
      var allLocationCount = mapSystem.LocationDatabase.Locations.Count;
      measureUnlocked = Mathf.Clamp(measureUnlocked, 0, allLocationCount);
      UnlockMapCount.text = string.Format(Language.GetTheTranslation("UI/Map/UnlockCount"), measureUnlocked,
        allLocationCount);
    }


    /// <summary>
    /// Refreshes the car panel with team slot usage, the route's gasoline cost, current gasoline (0
    /// in view mode), endurance and maximum endurance, and the route time in hours.
    /// </summary>
    private void ResfrshCarInfo()
    {
      var _teamValidSlotCount = InventoryService.GetTeamNonEmptySlotCount();
      var _teamSlotCount = InventoryService.GetTeamSlotCount();
      var _gasolineEnough = 0;
      var _carGasoline = 0;
      var _enduranceEnough = 0;
      if (!isViewMode)
      {
        _carGasoline = mapSystem.GetCarCurrentGasoline();
      }

      var _carEndurance = mapSystem.GetCarCurrentEndurance();
      var _carMaxEndurance = PlayerCarService.GetMaxEndurance();
      var costLen = GetCostLength();
      var timeCost = CalculateTimeCost() / 3600f;
      var moveRange = PlayerCarService.GetFreeMoveRange();
      if (mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y) != "Location_Home")
      {
        if (costLen > 0)
        {
          mapSystem.CalculateGasolineAndEnduranceEnough(_carGasoline, _carEndurance, costLen, out _gasolineEnough,
            out _enduranceEnough);
        }
      }

      carInfoPanel.Refresh(_teamValidSlotCount, _teamSlotCount, _gasolineEnough, _carGasoline, _carEndurance,
        _carMaxEndurance, timeCost);
    }


    /// <summary>
    /// Rebuilds the resource cache for every location cell. Dictionary.Add throws on a repeated id,
    /// so each location id must occupy a single cell.
    /// </summary>
    private void CalculateLocationResourceInfo(MapGenerator.MapGrid currentMap)
    {
      locationResourceInfoDic.Clear();
      foreach (var kvp in tilesDic)
      {
        var pos = kvp.Key;
        var cell = currentMap.GetCell(pos.x, pos.y);
        if (!string.IsNullOrEmpty(cell) && cell.StartsWith("Location_"))
        {
          var locationId = cell;
          locationResourceInfoDic.Add(locationId, levelSystem.CalculateLocationResourceStatisticsInfos(locationId)
            .Where(x => x.HaveResource).ToArray());
        }
      }
    }

    private static bool CheckHasDungeon(int i, int j)
    {
      return GameWorldBase.Instance.CheckHasDungeon(i, j);
    }

    /// <summary>
    /// Enables input once the view is fully visible. A stored travel, outside view mode, resumes
    /// along its own path after a 0.3 s delay. The travel is dropped instead if its remaining time
    /// would pass the mad time or the car has been downgraded. The dungeon dialog's not-escape
    /// action also calls this method to resume.
    /// </summary>
    private void OnVisible()
    {
      OnFocus();
      InputEnable = true;
      var travel = GameWorldBase.Instance.Travel;
      if (travel != null && !isViewMode)
      {
        if (CheckWillNightMad(travel.GetRemainTime()))
        {
          GameWorldBase.Instance.SetTravel(null);
          return;
        }
        if (travel.HasDownGraded)
        {
          GameWorldBase.Instance.SetTravel(null);
          return;
        }

        _determinedPathNodes.Clear();
        _tempPathNodes.Clear();
        _determinedPathNodes.AddRange(travel.Path);
        UpdateLineRenderer();
        _moveCoroutine = StartCoroutine(MoveAlignPath(travel, true));
      }
      else
      {
        playerPosMarker.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Clearing _moveCoroutine makes the next submit act as a normal submit instead of a skip.
    /// </summary>
    private void OnHide()
    {
      mapRoot.SetActive(false);
      carInfoPanel.gameObject.SetActive(false);
      OnLoseFocus();
      _moveCoroutine = null;
    }

    /// <summary>
    /// Hides both panels instantly once the view is fully hidden.
    /// </summary>
    private void OnHidden()
    {
      tileInfoPanel.GetComponent<UIView>().InstantHide(true);
      carInfoPanel.GetComponent<UIView>().InstantHide(true);
    }


    /// <summary>
    /// Pairs with UnListenInput, which undoes each subscription and enable. The AI wheel direction
    /// action is disabled while the map owns input.
    /// </summary>
    private void ListenInput()
    {
      openStorage.onClick.AddListener(OnStorage);
      showCar.onClick.AddListener(OnShowCarInfo);
      confirm.onClick.AddListener(OnSubmitInput);
      closeMap.onClick.AddListener(OnCancelInput);
      UISystem.CancelEvent += OnCancelInput;
      NavigationAction.action.started += OnNavigateInputStart;
      NavigationAction.action.canceled += OnNavigateInputEnd;
      NavigationAction.action.performed += OnNavigateInputPerformed;
      UISystem.SubmitEvent += OnSubmitInput;
      StorageAction.action.performed += OnStorage;
      DragMapAction.action.started += StartDragMap;
      DragMapAction.action.canceled += EndDragMap;
      ScrollMapAction.action.started += StartScroll;
      ScrollMapAction.action.canceled += EndScroll;
      MouseDragMapAction.action.started += StartDragMap;
      MouseDragMapAction.action.canceled += EndDragMap;

      MouseDragMapAction.action.Enable();
      DragMapAction.action.Enable();
      ScrollMapAction.action.Enable();
      StorageAction.action.Enable();
      ShowCarAction.action.Enable();
      zoomAction.action.Enable();
      NavigationAction.action.Enable();
      InputService.PlayerInput.UI.AIWheelDirection.Disable();
    }

    /// <summary>
    /// RemoveAllListeners clears every listener on these buttons, not only the ones ListenInput
    /// added.
    /// </summary>
    private void UnListenInput()
    {
      openStorage.onClick.RemoveAllListeners();
      showCar.onClick.RemoveAllListeners();
      confirm.onClick.RemoveAllListeners();
      closeMap.onClick.RemoveAllListeners();
      UISystem.CancelEvent -= OnCancelInput;
      NavigationAction.action.started -= OnNavigateInputStart;
      NavigationAction.action.canceled -= OnNavigateInputEnd;
      NavigationAction.action.performed -= OnNavigateInputPerformed;
      UISystem.SubmitEvent -= OnSubmitInput;
      StorageAction.action.performed -= OnStorage;
      DragMapAction.action.started -= StartDragMap;
      DragMapAction.action.canceled -= EndDragMap;
      ScrollMapAction.action.started -= StartScroll;
      ScrollMapAction.action.canceled -= EndScroll;
      MouseDragMapAction.action.started -= StartDragMap;
      MouseDragMapAction.action.canceled -= EndDragMap;

      MouseDragMapAction.action.Disable();
      DragMapAction.action.Disable();
      ScrollMapAction.action.Disable();
      StorageAction.action.Disable();
      ShowCarAction.action.Disable();
      zoomAction.action.Disable();
      NavigationAction.action.Disable();

      InputService.PlayerInput.UI.AIWheelDirection.Enable();
    }


    //旅行的判定。
    private void ShowPopup(float timeCost)
    {
      // Builds the confirmation popup with the time in hours to one decimal, the endurance and
      // gasoline cost, and team slots. Its OK action sets the spawn point in story mode, hides the
      // panels and offers the destination to each handler in order, stopping at the first that
      // accepts. Input stays detached until the popup has finished hiding.
      var popup = UIPopup.Get("MoveConfirmPopup")
        .SetParent(GetComponent<RectTransform>());

      var _teamValidSlotCount = InventoryService.GetTeamNonEmptySlotCount();
      var _teamSlotCount = InventoryService.GetTeamSlotCount();
      var _gasolineEnough = 0;
      var _carGasoline = mapSystem.GetCarCurrentGasoline();
      var _enduranceEnough = 0;
      var _carEndurance = mapSystem.GetCarCurrentEndurance();
      var costLen = GetCostLength();
      // This value is timeCost / 3600, so it is in hours; 5400 s shows as "1.5".
      var costMinute = timeCost / 3600f;
      var moveRange = PlayerCarService.GetFreeMoveRange();
      if (mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y) != "Location_Home")
      {
        if (costLen > 0)
        {
          mapSystem.CalculateGasolineAndEnduranceEnough(_carGasoline, _carEndurance, costLen, out _gasolineEnough,
            out _enduranceEnough);
        }
      }


      var teamSlotInfo = _teamValidSlotCount + "/" + _teamSlotCount;
      var enduranceCost = _enduranceEnough.ToString();
      var gasolineCost = _gasolineEnough.ToString();
      string locationName = string.Empty;
      switch (_selection.cellType)
      {
        case CellType.Location:
          locationName = LanguageService.GetTranslation(GameLocationService
            .GetLocationDefineByLocationId(mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y))
            .nameTerm);
          break;
        case CellType.Dungeon:
          // A dungeon cell's raw map string is used as the displayed name.
          locationName = mapSystem.CurrentMap.GetCell(_selection.pos.x, _selection.pos.y);
          break;
      }

      popup.GetComponent<MoveConfirmPopup>()
        .SetConfirmData(costMinute.ToString("f1"), enduranceCost, gasolineCost,
          teamSlotInfo);
      popup.GetComponent<MoveConfirmPopup>()
        .SetOKAction(() =>
        {
          if (GameWorldBase.Instance is StoryModeGameWorld)
          {
            var fromSpawnPointId = "WorldMap";
            if (_worldMapPoint != null)
            {
              fromSpawnPointId = _worldMapPoint.SpawnPointId;
            }

            foreach (var character in LevelSystem.GetTravelCharacters())
            {
              character.spawnPointId = fromSpawnPointId;
            }
          }

          var key = _determinedPathNodes.Last();
          var cell1 = mapSystem.CurrentMap.GetCell(key.x, key.y);

          tileInfoPanel.Hide();
          carInfoPanel.Hide();
          if (lastLocation != Vector2Int.zero) tilesDic[lastLocation].HideConsumeInfo();
          foreach (var handler in _travelHandlers)
          {
            // A zero time cost, as for home or the empty-bag buff, tells the handler not to charge
            // time per step.
            if (handler.TryHandle(cell1, timeCost != 0f, () =>
            {
              StartCoroutine(DelayHide());
            }))
            {
              return;
            }
          }
        })
        .SetPathLength(_determinedPathNodes.Count - 1, locationName);
      OnLoseFocus();
      // OnFocus reattaches input only after the popup is fully hidden, whether it was confirmed or
      // dismissed.
      popup.OnHiddenCallback.AddListener(OnFocus);
      popup.Show(true);
    }

    //延迟关闭
    IEnumerator DelayHide()
    {
      while (GameStateService.CurrentGameState != GameState.Playing)
      {
        yield return null;
      }

      Close();
    }


    //清理路径数据
    private void CleatPath()
    {
      _determinedPathNodes.Clear();
      UpdateLineRenderer();
    }

    /// <summary>
    /// Adds every cell of the current map to the world's passed set; UIService.PassAllCellImpl
    /// points here.
    /// </summary>
    public void PassAll()
    {
      for (int i = 0; i < mapSystem.CurrentMap.Width; i++)
      {
        for (int j = 0; j < mapSystem.CurrentMap.Height; j++)
        {
          GameWorldBase.Instance.passedLocation.Add(new Vector2Int(i, j));
        }
      }
    }

    //添加一个路径节点数据
    private void AddNode(Vector2Int nodePos)
    {
      _determinedPathNodes.Add(nodePos);
    }


    //通过核心路径节点数据，刷新显示的路径
    private void UpdateLineRenderer()
    {
      var nodeCount = _determinedPathNodes.Count + _tempPathNodes.Count;
      for (var i = 0; i < _determinedPathNodes.Count; i++)
      {
        _linePositions[i] = tilemap.GetCellCenterLocal(MapPosToTilemapPos(_determinedPathNodes[i]));
      }

      int lastIndex = _determinedPathNodes.Count;
      for (int i = 0; i < _tempPathNodes.Count; i++)
      {
        _linePositions[lastIndex + i] = tilemap.GetCellCenterLocal(MapPosToTilemapPos(_tempPathNodes[i]));
      }

      mapPathView.Refresh(_linePositions, nodeCount, _selection, tilesDic);
    }

    // 优先消耗汽油，汽油不足时再消耗耐久值
    private bool TryCostOneUnitGasolineOrEndurance()
    {
      // 先判断汽油够不够。
      if (mapSystem.GetCarCurrentGasoline() >= mapSystem.GetGasolineCostPerUnit())
      {
        mapSystem.CostCarGasoline(mapSystem.GetGasolineCostPerUnit());
        return true;
      }

      if (mapSystem.GetCarCurrentEndurance() >=
          mapSystem.GetEnduranceCostPerUnit())
      {
        if (GameWorldBase.Instance.Travel.HasDownGraded == false)
        {
          mapSystem.CostCarEndurance(mapSystem.GetEnduranceCostPerUnit());
        }

        return true;
      }


      return false;
    }

    /// <summary>
    /// Charges the base travel endurance only when the car holds at least that much, and reports
    /// whether it did.
    /// </summary>
    private bool TryCostBaseEndurance()
    {
      var enduranceCost = mapSystem.GetTravelCostBaseEndurance();
      if (mapSystem.GetCarCurrentEndurance() >= enduranceCost)
      {
        mapSystem.CostCarEndurance(enduranceCost);
        return true;
      }


      return false;
    }

    /// <summary>
    /// Walks the travel one node per MoveNext. For each node it charges fuel outside the free
    /// square, passes game time, records the cell as passed and checks distance achievements. It
    /// then moves the marker at 1/passDuration units per second in unscaled time. A dungeon node
    /// stops the walk with the dungeon dialog, and a final location node loads that location.
    /// </summary>
    private IEnumerator MoveAlignPath(TravelEnumerator travel, bool isDelay = false)
    {
      Debug.Log("Move Start");
      // Input is locked and the confirm button becomes Skip. OnSubmitInput sees _moveCoroutine set
      // and turns a press into a skip.
      InputEnable = false;
      confirm.GetComponent<ButtonController>().text = Language.GetTheTranslation("UI_Button_Skip");
      openStorage.gameObject.SetActive(false);
      navigateBtn.SetActive(false);
      playerPosMarker.gameObject.SetActive(true);
      CameraLockOnCharacter(playerPosMarker.transform.localPosition);
      if (isDelay)
      {
        // On resume, the short pause lets the view finish appearing before the marker moves.
        yield return new WaitForSecondsRealtime(0.3f);
      }

      SoundService.PlaySFX2D("event:/SFX/UI/StartToMove");
      if (closeMap.gameObject.activeSelf)
      {
        closeMap.gameObject.SetActive(false);
      }

      // The marker animation starts from the player's own tile.
      var lastTravelPosPos = tilesDic[currentPos].transform.localPosition;
      var stoppedAtDungeon = false;
      do
      {
        if (!travel.MoveNext())
        {
          break;
        }

        var mapPos = travel.Current.Pos;
        //判断移动范围，如果不在免费范围内哪么移动的的时候就消耗,且优先消耗汽油。汽油消耗完了再消耗耐久
        int moveRange = PlayerCarService.GetFreeMoveRange();
        if (Mathf.Abs(mapPos.x - 12) > moveRange ||
            Mathf.Abs(mapPos.y - 12) > moveRange)
        {
          TryCostOneUnitGasolineOrEndurance();
        }

        //旅行消耗的时间
        TimeService.PassTime((uint) (travel.travelCostTimePerUnitDistance * 60));
        if (!GameWorldBase.Instance.passedLocation.Contains(mapPos))
        {
          GameWorldBase.Instance.passedLocation.Add(mapPos);
        }

        //到达迁移点，触发成就检查
        OnTravelDistanceArrive(travel.CurrentIndex);

        var targetPos = tilesDic[mapPos].transform.localPosition;
        var deltaVector3 = new Vector3(0, 0.15f, 0);
        while (true)
        {
          var absX = Mathf.Abs(targetPos.x - lastTravelPosPos.x);
          var absY = Mathf.Abs(targetPos.y - lastTravelPosPos.y);
          if ((absX <= 0.01f && absY <= 0.01f) || _skip==true) break;
          // Example: passDuration 0.5 gives a speed of 2 units per second.
          var speed = 1f / passDuration;
          // A zero delta while the application is unfocused pauses the marker without ending the
          // step.
          var deltaTime = Application.isFocused ? Time.unscaledDeltaTime : 0;
          lastTravelPosPos = Vector3.MoveTowards(lastTravelPosPos, targetPos, deltaTime * speed);
          playerPosMarker.transform.localPosition = lastTravelPosPos + deltaVector3;
          
          CameraLockOnCharacter(lastTravelPosPos);
          yield return 0;
        }

        if (travel.Current is DungeonNode)
        {
          var dungeon = GameWorldBase.Instance.dungeons.First(x => x.mapPos == mapPos);
          var dungeonId = dungeon.dungeonId;
          var belongTo = dungeon.belongTo;
          var locationMapPosLocationView =
            GameLocationService.GetPositionByLocationId(belongTo);
          var locationMapPos = Vector2Int.zero;
          if (locationMapPosLocationView != null)
          {
            locationMapPos = (Vector2Int) locationMapPosLocationView;
          }
          else
          {
            Debug.LogError($"没有获取到Dungeon的LocationId");
          }

          var dungeonMapPos = tilesDic[travel.Current.Pos].transform.localPosition;
          playerPosMarker.transform.localPosition = dungeonMapPos + new Vector3(0, 0.15f, 0);
          CameraLockOnCharacter(playerPosMarker.transform.localPosition);
          

          // Chebyshev distance, the larger of the axis gaps. Example: a location at (10,10) and a
          // dungeon at (13,11) are 3 apart. distanceToHome measures the same way from (12,12).
          var distance = Mathf.Max(Mathf.Abs(locationMapPos.x - mapPos.x),
            Mathf.Abs(locationMapPos.y - mapPos.y));
          var distanceToHome = Mathf.Max(Mathf.Abs(12 - mapPos.x), Mathf.Abs(12 - mapPos.y));
          var day = TimeService.GetCurrentDay();
          // Input is detached while the dungeon dialog decides. OnVisible, reached through
          // handleNotEscape, attaches it again.
          UnListenInput();
          var escapeSuccessRate = DungeonService.CalculateEscapeSuccessRate(belongTo, distance, dungeonId,
            distanceToHome, day);
          var randomValue = Random.Range(0f, 1f);
          // The roll succeeds only when it is below the computed rate, so escapeSuccessRate is
          // the chance of escaping.
          var canEscape = randomValue < escapeSuccessRate;
          SingletonData.DungeonDatabase.GetDungeonLevelConfig(dungeonId, out var levelConfig);
          DungeonEventBase dungeonEvent = null;
          if (levelConfig != null && levelConfig.Events.Count > 0)
          {
            dungeonEvent = levelConfig.Events.RandomElement();
          }

          var isEvent = dungeonEvent != null;
          // Any rolled dungeon event forces entry regardless of the escape roll.
          if (isEvent)
          {
            canEscape = false;
          }

          string content;
          if (!isEvent)
          {
            content = canEscape
              ? string.Format(DungeonService.GetCanEscapeText(), DungeonService.GetDungeonDescriptionText(dungeonId))
              : string.Format(DungeonService.GetCantEscapeText(), DungeonService.GetDungeonDescriptionText(dungeonId),
                DungeonService.GetRandomCantEscapeReason());
          }
          else
          {
            content = string.Format(LanguageService.GetTranslation("UI/WorldMap/PassDG/Event/Unescapable"),
              LanguageService.GetTranslation(dungeonEvent.DescriptionTerm));
          }

          // Stores the "(x,y)" level id that OnShow later parses to place the player on this cell.
          System.Action goToDungeon = () =>
          {
            LevelSystem.UpdateCharactersLevelIdAndSpawnPoint(LevelSystem.GetTravelCharacters(),
              $"({mapPos.x},{mapPos.y})",
              string.Empty);
            LevelService.GotoDungeon(dungeonId, dungeonEvent);
            _moveCoroutine = null;
          };
          // Resumes the stored travel by going through OnVisible, which restarts MoveAlignPath
          // after its delay.
          System.Action handleNotEscape = () =>
          {
            _moveCoroutine = null;
            OnVisible();
          };

          if (GameWorldBase.Instance.Travel.HasReachFinalNode())
          {
            LevelSystem.UpdateCharactersLevelIdAndSpawnPoint(LevelSystem.GetTravelCharacters(),
              $"({mapPos.x},{mapPos.y})",
              string.Empty);
          }

          GameUI.Instance.Dialog
            .Show("DungeonTip")
            .SendData(new object[] { content, goToDungeon, handleNotEscape, canEscape });

          // Stopping at a dungeon skips the arrival rewards and the distance tally below. The
          // travel stays stored unless this was its final node.
          stoppedAtDungeon = true;
          break;
        }

        if (travel.Current is LocationNode)
        {
          if (GameWorldBase.Instance.Travel.HasReachFinalNode())
          {
            var endPos = tilesDic[travel.Current.Pos].transform.localPosition;
            playerPosMarker.transform.localPosition = endPos + new Vector3(0, 0.15f, 0);
            CameraLockOnCharacter(playerPosMarker.transform.localPosition);
            var locationId = mapSystem.CurrentMap.GetCell(travel.Current.Pos.x, travel.Current.Pos.y);

            GotoLocation(locationId, LevelService.GetCurrentLevelId(), "SpawnPoint_1");
          }
        }

        yield return null;
      } while (travel.Current != null);

      if (!stoppedAtDungeon)
      {
        playerPosMarker.gameObject.SetActive(false);
        // Cody's HP recovery and travel experience apply only when the walk did not stop at a
        // dungeon.
        if (GameWorldBase.Instance.Travel.travelCharacters.Contains(MemberType.Cody))
        {
          CodyService.AddAttributeValue("Hp", CodyService.TravelRecoverHp);
          if (CodyService.CanGetExpFromTravel)
          {
            CodyService.AddSurvivalExpFromTravel();
          }
        }

        // Path length minus one counts steps, not nodes.
        AddAccumulatedTravelDistance(travel.Path.Length - 1);
      }

      // An unfinished travel stays stored so OnVisible can resume it later.
      if (GameWorldBase.Instance.Travel != null && GameWorldBase.Instance.Travel.HasReachFinalNode())
      {
        GameWorldBase.Instance.Travel.HasDownGraded = false;
        GameWorldBase.Instance.SetTravel(null);
        SaveService.AutoSave();
      }
      
      Debug.Log("Move Done");
      _moveCoroutine = null;
      // The map closes only after play has resumed, for example after the destination level has
      // loaded.
      yield return DelayHide();
    }

    /// <summary>
    /// Converts a location id to its scene id and asks LevelService to load it from the world map.
    /// </summary>
    private void GotoLocation(string toLocationId, string fromLevelId, string fromSpawnPointId)
    {
      var locationId = GameLocationService.GetLocationDefineByLocationId(toLocationId).sceneId;
      LevelService.GoToLevelFromWorldMap(fromLevelId, fromSpawnPointId, locationId);
    }

    /// <summary>
    /// Loads the scene of the location the stored travel started from, with empty level and spawn
    /// ids. It does nothing when no travel is stored.
    /// </summary>
    internal static void ReturnToTravelOrigin()
    {
      if (GameWorldBase.Instance.Travel != null)
      {
        LevelService.GoToLevelFromWorldMap("", "",
          GameLocationService.GetLocationDefineByLocationId(GameWorldBase.Instance.Travel.fromLocationId).sceneId);
      }
    }

    /// <summary>
    /// Increments the total once per step and triggers the long-trip achievement each time.
    /// Example: a distance of 7 adds 7 and triggers 7 times.
    /// </summary>
    private void AddAccumulatedTravelDistance(int distance)
    {
      for (int i = 0; i < distance; i++)
      {
        GameWorldBase.Instance.accumulatedTravelDistance++;
        AchievementService.TriggerAchievement("Ach_Trip_5000KM");
      }
    }

    /// <summary>
    /// The thresholds are cumulative. At index 120 the 10, 50 and 100 achievements are triggered
    /// again on every later step.
    /// </summary>
    private void OnTravelDistanceArrive(int distance)
    {
      if (distance >= 10)
      {
        AchievementService.TriggerAchievement("Ach_Trip_10KM");
      }

      if (distance >= 50)
      {
        AchievementService.TriggerAchievement("Ach_Trip_50KM");
      }

      if (distance >= 100)
      {
        AchievementService.TriggerAchievement("Ach_Trip_100KM");
      }

      if (distance >= 150)
      {
        AchievementService.TriggerAchievement("Ach_Trip_150KM");
      }

      if (distance >= 200)
      {
        AchievementService.TriggerAchievement("Ach_Trip_200KM");
      }
    }

    /// <summary>
    /// Writes tilemap coordinates 0–24 directly, with no row flip.
    /// </summary>
    private void Fill()
    {
      for (int i = 0; i < 25; i++)
      {
        for (int j = 0; j < 25; j++)
        {
          tilemap.SetTile(new Vector3Int(i, j, 0), emptyTile);
        }
      }
    }

    /// <summary>
    /// The target is the cell center, pos + 0.5. If that lies on or outside the camera bounds, the
    /// camera tweens in unscaled time to the clamped point, with y mirrored as 25 minus y.
    /// Otherwise it moves to the cell's world center. Example: size 2.5, aspect 1.6 and zero
    /// margins give bounds x [4, 21]; cell (2,10) clamps to (4, 10.5) and goes to (4, 14.5).
    /// </summary>
    private void SetCameraPos(Vector2Int pos, bool isLerp = false)
    {
      float screenWidth = Screen.width;
      float screenHeight = Screen.height;
      float aspectRatio = screenWidth / screenHeight;

      float currentSize = tileMapCamera.orthographicSize;
      float boundaryX = (currentSize * aspectRatio - viewDeltaX);
      float boundaryY = (currentSize - viewDeltaY);

      float xMax = 25 - currentSize * aspectRatio + viewDeltaX;
      float yMax = 25 - currentSize + viewDeltaY;

      if (pos.x + 0.5f <= boundaryX || pos.x + 0.5f >= xMax || pos.y + 0.5f <= boundaryY || pos.y + 0.5f >= yMax)
      {
        var newPosX = Mathf.Clamp(pos.x + 0.5f, boundaryX, xMax);
        var newPosY = Mathf.Clamp(pos.y + 0.5f, boundaryY, yMax);

        tileMapCamera.transform.DOLocalMove(new Vector3(newPosX, 25 - newPosY, -10), 0.5f).SetUpdate(true);
        return;
      }

      var cellPos = tilemap.GetCellCenterWorld(new Vector3Int(pos.x, 24 - pos.y, 0));
      if (isLerp)
      {
        tileMapCamera.transform.DOMove(new Vector3(cellPos.x, cellPos.y, -10), 0.5f).SetUpdate(true);
      }
      else
      {
        tileMapCamera.transform.position = new Vector3(cellPos.x, cellPos.y, -10);
      }
    }

    /// <summary>
    /// Takes a local tile position rather than a map cell, so no row flip is applied. When pos +
    /// 0.5 is on or outside the bounds, the camera moves to the clamped point. Otherwise it centers
    /// exactly on pos without the 0.5 offset. It moves immediately, which suits per-frame following
    /// during the walk.
    /// </summary>
    private void CameraLockOnCharacter(Vector3 pos)
    {
      float screenWidth = Screen.width;
      float screenHeight = Screen.height;
      float aspectRatio = screenWidth / screenHeight;

      float currentSize = tileMapCamera.orthographicSize;
      float boundaryX = (currentSize * aspectRatio - viewDeltaX);
      float boundaryY = (currentSize - viewDeltaY);

      float xMax = 25 - currentSize * aspectRatio + viewDeltaX;
      float yMax = 25 - currentSize + viewDeltaY;

      if (pos.x + 0.5f <= boundaryX || pos.x + 0.5f >= xMax || pos.y + 0.5f <= boundaryY || pos.y + 0.5f >= yMax)
      {
        var newPosX = Mathf.Clamp(pos.x + 0.5f, boundaryX, xMax);
        var newPosY = Mathf.Clamp(pos.y + 0.5f, boundaryY, yMax);

        tileMapCamera.transform.localPosition = new Vector3(newPosX, newPosY, -10);
        return;
      }

      tileMapCamera.transform.localPosition =
        new Vector3(pos.x, pos.y, -10);
    }
  }
}
