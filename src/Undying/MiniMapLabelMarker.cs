/*
 * Minimap marker that shows a translated text label. Once the game state reaches Playing, it
 * instantiates the label prefab under the minimap service's marker root, hidden, and registers
 * with the service. From then on the service places and shows it through the setters. Its angle,
 * visibility and owner are fixed values rather than read from the object.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying {
  public class MiniMapLabelMarker : MonoBehaviour, IMiniMapMarker {
    [SerializeField] Undying.Service.MiniMapService miniMapService;

    [SerializeField] GameObject markerPrefab;

    [SerializeField] string term;

    GameObject _gameObjectCache;
    Transform _transformCache;
    Text _markerText;
    GameObject _markerGoCache;
    RectTransform _markerTransCache;

    public Transform markerOutOfSight;

    public Vector3 Position {
      get { return _transformCache.position; }
    }

    /// <summary>
    /// Uses the default camera angle rather than this object's rotation, so the label's angle never
    /// follows the object.
    /// </summary>
    public float EulerY {
      get { return MiniMapService.DefaultVCamRotateAngle; }
    }

    /// <summary>
    /// Like the other marker setters, this is valid only after CreateMarkerAsync has built the
    /// marker. Before that the cached objects are null, and the service is not given this marker
    /// until then.
    /// </summary>
    public void SetMarkerActive(bool active) {
      if (_markerGoCache.activeSelf != active) {
        _markerGoCache.SetActive(active);
      }
    }

    public void SetLocalPosition(Vector3 position) {
      _markerTransCache.localPosition = position;
    }

    public void SetLocalRotation(Quaternion rotation) {
      _markerTransCache.localRotation = rotation;
    }

    public bool isImportant { get; set; }

    public bool ShouldShow {
      get { return false; }
    }

    public bool IgnoreDistance {
      get { return true; }
    }

    public IMinimapActor Owner {
      get { return null; }
    }

    public Transform MarkerOutOfSight {
      get { return markerOutOfSight; }
      set { markerOutOfSight = value; }
    }

    public Vector3 LocalPosition {
      get { return _markerTransCache.position; }
    }

    void Awake() {
      _gameObjectCache = this.gameObject;
      _transformCache  = GetComponent<Transform>();
    }

    void Start() {
      CreateMarkerAsync(_gameObjectCache.GetCancellationTokenOnDestroy()).Forget();
    }

    /// <summary>
    /// Unregisters from the service before destroying the label it created.
    /// </summary>
    void OnDestroy() {
      miniMapService.Unregister(this);
      Destroy(_markerGoCache);
    }

    /// <summary>
    /// Waits until the game is Playing. The token cancels the wait if this object is destroyed
    /// first. The label starts hidden, and registration comes last so the service only ever sees a
    /// fully built marker.
    /// </summary>
    async UniTaskVoid CreateMarkerAsync(CancellationToken token) {
      await UniTask.WaitUntil(() => GameStateService.CurrentGameState == GameState.Playing, cancellationToken: token);

      var markerRoot = miniMapService.GetMarkerRoot();
      var go         = Instantiate(markerPrefab, markerRoot);
      go.AddComponent<MarkerUI>().SetMarker(this);
      go.name = gameObject.name;
      _markerText = go.GetComponent<Text>();
      _markerText.text = LanguageService.GetTranslation(term);
      go.gameObject.SetActive(false);

      _markerGoCache   = go;
      _markerTransCache = go.GetComponent<RectTransform>();
      miniMapService.Register(this);
    }
    /// <summary>
    /// Translates on every read, so it follows language changes, unlike the label text, which is
    /// set once.
    /// </summary>
    public string Content {
      get {return LanguageService.GetTranslation(term);}
    }
  }
}
