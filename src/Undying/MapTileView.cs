/*
 * Presents one map grid cell: a location icon with its name and visited state, a dungeon marker, a
 * resource icon, a selection highlight and a panel of travel costs. Callers switch its look with
 * the SetAs methods, and clicks are sent to the Dialog_Map2 in map together with the tile's grid
 * position. Each frame the name canvas is rescaled from the map camera's zoom. ShowConsumeInfo
 * lays out the cost labels around the tile according to the direction of travel.
 */
using System.Threading.Tasks;
using SF;
using UnityEngine;
using UnityEngine.EventSystems;
using Undying.Service;

namespace Undying
{
    public class MapTileView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private SpriteRenderer iconSpriteRenderer;

        [SerializeField] private SpriteRenderer dungeonSpriteRenderer;

        [SerializeField]
        private LocationNameText locationNameText;

        [SerializeField]
        private GameObject isCurrentLocationMark;

        [SerializeField]
        private GameObject HaveNotBeenMark;

        [SerializeField]
        private Canvas _canvas;
        
        [SerializeField]
        private Transform fill;

        [SerializeField]
        private Transform fillWithAnimate;

        [SerializeField]
        public SpriteRenderer fillImage;

        [SerializeField]
        private SpriteRenderer highlight;

        [SerializeField]
        private Transform passedMark;

        [SerializeField]
        private GameObject consumeInfo;

        [SerializeField]
        private LocationResourceItem harvestItem;

        [SerializeField]
        private MapConsumeInfo consumeTime;

        [SerializeField]
        private MapConsumeInfo consumeGasoline;

        [SerializeField]
        private MapConsumeInfo consumeEnduance;

        /// <summary>
        /// Grid coordinates of this tile, passed to the map on click.
        /// </summary>
        public Vector2Int Pos;
        private bool canArrived;
        /// <summary>
        /// Setting it also shows or hides the animated fill, so assign through the property.
        /// </summary>
        public bool CanArrived
        {
            get
            {
                return canArrived;
            }
            set
            {
                canArrived = value;
                if(canArrived)
                {
                    fillWithAnimate.gameObject.SetActive(true);
                }
                else
                {
                    fillWithAnimate.gameObject.SetActive(false);
                }
            }
        }
        public Dialog_Map2 map; 

        void Update()
        {
            // Canvas scale grows linearly with zoom: orthographic size 3 gives scale 1, and size 7
            // gives 2.
            float size = (map.GetCamera().orthographicSize - 3f)/4f + 1f;
            _canvas.transform.localScale = new Vector3(size, size, size);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            map.OnPointerClick(Pos);
        }

        /// <summary>
        /// Shows the harvest icon; SetAsLocation and SetAsDungeon both hide it, so call this after
        /// them.
        /// </summary>
        public void SetResourcesIcon(bool redPoint)
        {
            harvestItem.gameObject.SetActive(true);
            harvestItem.SetRedPointMark(redPoint);
        }

        public void SetAsLocation(string locationId, bool isCurrentLocation)
        {

            iconSpriteRenderer.gameObject.SetActive(true);
            // Strips the Location_ prefix to get the sprite's name in the atlas. The load is
            // skipped when the current sprite's name is already that name followed by (Clone), and
            // otherwise blocks until the asset is ready.
            var locName = locationId.Replace("Location_", string.Empty);
            if (iconSpriteRenderer.sprite == null || iconSpriteRenderer.sprite.name != locName + "(Clone)")
            {
                var sprite = SF.SAssetsManager.Instance.LoadAsset<Sprite>($"LocationIcons/LocationIcons.spriteatlas[{locName}]").WaitForCompletion();
                iconSpriteRenderer.sprite = sprite;
            }

            // The current location hides its name canvas and shows the mark and highlight instead.
            _canvas.gameObject.SetActive(!isCurrentLocation);
            isCurrentLocationMark.SetActive(isCurrentLocation);

            dungeonSpriteRenderer.gameObject.SetActive(false);

            locationNameText.Setup(locationId);
            highlight.gameObject.SetActive(isCurrentLocation);

            HaveNotBeenMark.SetActive(!WorldService.CheckHaveBeenToLocation(locationId));

            // Layout: other locations sit 0.199 units lower at normal size, while the current one
            // is centered and enlarged to 1.3.
            if (!isCurrentLocation)
            {
                iconSpriteRenderer.transform.localPosition = new Vector3(0, -.199f, 0);
                iconSpriteRenderer.transform.localScale = Vector3.one;
            }
            else
            {
                iconSpriteRenderer.transform.localPosition = Vector3.zero;
                iconSpriteRenderer.transform.localScale = new Vector3(1.3f, 1.3f, 1);
            }

            harvestItem.gameObject.SetActive(false);
            harvestItem.SetRedPointMark(false);

        }

        /// <summary>
        /// Applies the same centered, enlarged layout with mark and highlight that SetAsLocation
        /// uses for the current location.
        /// </summary>
        public void SetAsSelected(bool isCurrentLocation)
        {
            _canvas.gameObject.SetActive(!iconSpriteRenderer.gameObject);
            isCurrentLocationMark.SetActive(true);
            highlight.gameObject.SetActive(true);
            iconSpriteRenderer.transform.localPosition = Vector3.zero;
            iconSpriteRenderer.transform.localScale = new Vector3(1.3f, 1.3f, 1);
        }

        /// <summary>
        /// Returns to the non-current layout; the name canvas comes back only if the tile shows a
        /// location icon, so empty tiles stay without one.
        /// </summary>
        public void SetAsDeselected(bool isCurrentLocation)
        {
            _canvas.gameObject.SetActive(iconSpriteRenderer.gameObject.activeSelf);
            isCurrentLocationMark.SetActive(false);
            highlight.gameObject.SetActive(false);
            iconSpriteRenderer.transform.localPosition = new Vector3(0, -.199f, 0);
            iconSpriteRenderer.transform.localScale = Vector3.one;
        }

        public void SetMaterial(Material material)
        {
            fillImage.material = material;
        }

        /// <summary>
        /// Hides location, dungeon and resource parts; the highlight, passed mark and fill are left
        /// as they are.
        /// </summary>
        public void SetAsEmpty()
        {
            iconSpriteRenderer.gameObject.SetActive(false);

            isCurrentLocationMark.SetActive(false);
            HaveNotBeenMark.SetActive(false);
            _canvas.gameObject.SetActive(false);

            dungeonSpriteRenderer.gameObject.SetActive(false);
            harvestItem.gameObject.SetActive(false);
            harvestItem.SetRedPointMark(false);
        }

        public void ShowPassedMark()
        {
            passedMark.gameObject.SetActive(true);
        }

        public bool CheckShowingDungeon()
        {
            return dungeonSpriteRenderer.gameObject.activeSelf;
        }

        /// <summary>
        /// Only turns the dungeon marker on and the harvest icon off; a location icon already shown
        /// stays visible.
        /// </summary>
        public void SetAsDungeon()
        {
            dungeonSpriteRenderer.gameObject.SetActive(true);
            harvestItem.gameObject.SetActive(false);
            harvestItem.SetRedPointMark(false);
        }

        /// <summary>
        /// Runs as async void, so callers continue at once while the three labels appear 200 ms
        /// apart.
        /// </summary>
        public async void ShowConsumeInfo(float time, int enduance, int gasoline, MapPathView.MovedDirection dir, float scale)
        {
            consumeInfo.SetActive(true);

            // Labels are placed by travel direction: gasoline on the side moved toward, time and
            // endurance on the two perpendicular sides. For example, moving right puts time above,
            // gasoline to the right and endurance below.
            switch (dir)
            {
                case MapPathView.MovedDirection.right:
                    consumeTime.transform.localPosition = Vector3.up;
                    consumeGasoline.transform.localPosition = Vector3.right;
                    consumeEnduance.transform.localPosition = Vector3.down;
                    break;
                case MapPathView.MovedDirection.left:
                    consumeTime.transform.localPosition = Vector3.up;
                    consumeGasoline.transform.localPosition = Vector3.left;
                    consumeEnduance.transform.localPosition = Vector3.down;
                    break;
                case MapPathView.MovedDirection.up:
                    consumeTime.transform.localPosition = Vector3.left;
                    consumeGasoline.transform.localPosition = Vector3.up;
                    consumeEnduance.transform.localPosition = Vector3.right;
                    break;
                case MapPathView.MovedDirection.down:
                    consumeTime.transform.localPosition = Vector3.left;
                    consumeGasoline.transform.localPosition = Vector3.down;
                    consumeEnduance.transform.localPosition = Vector3.right;
                    break;
            }
            // One decimal plus h, so a time of 2 reads 2.0h.
            var strTime = time.ToString("f1") + "h";
            consumeTime.SetText(strTime);
            consumeGasoline.SetText(gasoline.ToString());
            consumeEnduance.SetText(enduance.ToString());

            consumeTime.ShowConsume(scale);
            await Task.Delay(200);
            consumeGasoline.ShowConsume(scale);
            await Task.Delay(200);
            consumeEnduance.ShowConsume(scale);
        }
        
        /// <summary>
        /// Hides each label before deactivating the panel that holds them.
        /// </summary>
        public void HideConsumeInfo()
        {
            consumeTime.HideConsume();
                 consumeGasoline.HideConsume();
                 consumeEnduance.HideConsume();
            consumeInfo.SetActive(false);
        }
    }
}
