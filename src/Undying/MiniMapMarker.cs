/*
 * Minimap marker drawn as a sprite Image that follows this object's position and Y rotation. Awake
 * caches the transform and an optional IMinimapActor owner. Once the game state reaches Playing, a
 * hidden Image is created under the minimap service's marker root and the marker registers. The
 * service then positions and shows it, while the appearance setters can recolor, resize or rename
 * it. OnDestroy unregisters and removes the Image.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying {
  public class MiniMapMarker : MonoBehaviour, IMiniMapMarker {

    [SerializeField] Undying.Service.MiniMapService miniMapService;

    [SerializeField] Sprite markerSprite;

    [SerializeField] Color                 markerColor = Color.white;

    [SerializeField] FloatConstant markerSize;

    /// <summary>
    /// Backing field for isImportant.
    /// </summary>
    bool             important;

    GameObject      _gameObjectCache;
    Transform       _transformCache;
    /// <summary>
    /// Null until CreateMarkerAsync runs, which is why the appearance methods check it first.
    /// </summary>
    Image           markerImage;
    RectTransform   markerImageTrans;
    GameObject      _markerGoCache;

    public Transform markerOutOfSight;

    public Vector3 Position {
      get { return _transformCache.position; }
    }

    public float EulerY {
      get { return _transformCache.eulerAngles.y; }
    }

    /// <summary>
    /// Requires the marker to exist. The service only receives this marker after CreateMarkerAsync
    /// has set _markerGoCache.
    /// </summary>
    public void SetMarkerActive(bool active) {
      if (_markerGoCache.activeSelf != active) {
        _markerGoCache.SetActive(active);
      }
    }

    public void SetLocalPosition(Vector3 position) {
      markerImageTrans.localPosition = position;
    }

    public void SetLocalRotation(Quaternion rotation) {
      markerImageTrans.localRotation = rotation;
    }

    /// <summary>
    /// Hidden while the object is inactive in the hierarchy, or while an owner reports its minimap
    /// proxy inactive. Without an owner, only activity matters.
    /// </summary>
    public bool ShouldShow {
      get {
        if (!_gameObjectCache.activeInHierarchy) {
          return false;
        }
        var owner = Owner;
        if (owner != null && !owner.MinimapProxyActive) {
          return false;
        }
        return true;
      }
    }

    public bool isImportant {
      get { return important; }
      set { important = value; }
    }

    public bool IgnoreDistance {
      get { return false; }
    }

    /// <summary>
    /// Set in Awake from a component on the same object, and null when there is none.
    /// </summary>
    public IMinimapActor Owner { get; private set; }

    public Transform MarkerOutOfSight {
      get { return markerOutOfSight; }
      set { markerOutOfSight = value; }
    }

    public Vector3 LocalPosition {
      get { return markerImageTrans.position; }
    }

    void Awake() {
      _gameObjectCache = this.gameObject;
      _transformCache  = GetComponent<Transform>();
      Owner            = GetComponent<IMinimapActor>();
    }

    void Start() {
      CreateMarkerAsync(_gameObjectCache.GetCancellationTokenOnDestroy()).Forget();
    }

    public void SetMarkerColor(Color color) {
      if (markerImage != null) {
        markerImage.color = color;
      }
    }

    /// <summary>
    /// Falls back to white before the Image exists.
    /// </summary>
    public Color GetMarkerColor() {
      if (markerImage != null) {
        return markerImage.color;
      }
      return Color.white;
    }

    public void SetMarkerSize(float size) {
      if (markerImage != null) {
        markerImage.rectTransform.sizeDelta = new Vector2(size, size);
      }
    }

    /// <summary>
    /// Renames nothing, including the out-of-sight marker, until the Image exists.
    /// </summary>
    public void SetName(string name) {
      if (markerImage != null) {
        markerImage.gameObject.name = name;
        if (markerOutOfSight != null) {
          markerOutOfSight.name = name;
        }
      }
    }

    void OnDestroy() {
      miniMapService.Unregister(this);
      Destroy(_markerGoCache);
    }

    /// <summary>
    /// SetParent keeps the world transform by default, so local position and scale are reset
    /// afterwards to place the Image at the root's origin at unit scale.
    /// </summary>
    async UniTaskVoid CreateMarkerAsync(CancellationToken token) {
      await UniTask.WaitUntil(() => GameStateService.CurrentGameState == GameState.Playing, cancellationToken: token);

      var go = new GameObject(gameObject.name);
      go.AddComponent<Image>();
      var markerRoot = miniMapService.GetMarkerRoot();
      go.transform.SetParent(markerRoot);
      markerImage = go.GetComponent<Image>();
      markerImage.sprite = markerSprite;
      markerImage.rectTransform.localPosition = Vector3.zero;
      markerImage.rectTransform.localScale = Vector3.one;
      // Without a FloatConstant the size defaults to 10 units square.
      var size = markerSize != null ? markerSize.Value : 10;
      markerImage.rectTransform.sizeDelta     = new Vector2(size, size);
      markerImage.color = markerColor;
      markerImage.gameObject.SetActive(false);
      markerImageTrans = go.GetComponent<RectTransform>();
      _markerGoCache   = go;
      // Registered last, so the service only ever sees a fully built, hidden marker.
      miniMapService.Register(this);
    }
  }
}
