/*
 * Draws a minimap centred on the player that pans and rotates every frame, and gives the
 * MiniMapService the hooks it uses to place markers. Awake hands the service delegates for the
 * marker parent, the texture setter, the current scale and the two corner positions. It also sets
 * static hooks for borrowing and returning out-of-sight icons from a local queue. Update then
 * recomputes the scale from the service's sight distance and pixel ratio. It sizes and offsets the
 * map image so the player sits at its anchor, and turns the rotation root with the camera's yaw.
 */
namespace Undying
{
    using System.Collections;
    using System.Collections.Generic;
    using Undying.GameCharacter;
    using Undying.Service;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Object = UnityEngine.Object;

    public class HUD_MiniMap : HUDBase, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points at this object, so
        /// destroying an older instance does not wipe a newer one.
        /// </summary>
        public static HUD_MiniMap Instance;
        [SerializeField]
        private GameObject root;
        [SerializeField]
        private Transform rotationRoot;
        [SerializeField]
        private MiniMapService miniMapService;
        [SerializeField]
        private RectTransform mapTransform;
        [SerializeField]
        private Image mapImage;
        [SerializeField]
        private Sprite markerSprite;
        [SerializeField]
        private Transform leftTop;
        [SerializeField]
        private Transform rightBottom;
        private float _mapScale;
        public void OnPointerEnter(PointerEventData data)
        {
            InputService.SetMouseHoverHud(true);
        }
        public void OnPointerExit(PointerEventData data)
        {
            InputService.SetMouseHoverHud(false);
        }

        public GameObject MapNode
        {
            get
            {
                return this.mapTransform.gameObject;
            }
        }
        private void Awake()
        {
            Instance = this;
            // The service calls back through these delegates. The two static hooks are shared by
            // every service, so the minimap that woke most recently owns them.
            this.miniMapService.GetMarkerRootImpl = this.GetMarkerRoot;
            this.miniMapService.SetMapTextureImpl = this.SetMapTexture;
            this.miniMapService.GetMapScaleImpl = this.GetMapScale;
            this.miniMapService.GetLeftTopImpl = this.GetLeftTop;
            this.miniMapService.GetRightBottomImpl = this.GetRightBottom;
            MiniMapService.GetIconOutOfSightImpl = this.GetIconOutOfSight;
            MiniMapService.ReturnIconOutOfSightImpl = this.ReturnIconOutOfSight;
        }
        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void OnDisable()
        {
            // Clears the hover flag when the HUD is disabled, because no pointer-exit event
            // arrives then and the flag would stay set.
            InputService.SetMouseHoverHud(false);
        }

        public void OnClick()
        {
            // The map dialog opens only when the bag-open check passes, and it is told that it was
            // opened from the minimap.
            if (UIService.CheckCanOpenBag())
            {
                GameUI.Instance.Dialog.Show("Dialog_2MapControl").SendData(UIMapControlType.MiniMap);
            }
        }
        private void Update()
        {
            if (CameraGameSystem.Instance == null || CameraGameSystem.Instance.MainCamera == null)
            {
                return;
            }
            // The whole minimap root is shown only while the static scale hook is set. Otherwise
            // it is hidden and nothing else is updated this frame.
            if (MiniMapService.GetMiniMapScaleImpl == null)
            {
                if (this.root.activeSelf)
                {
                    this.root.SetActive(false);
                }
                return;
            }
            if (!this.root.activeSelf)
            {
                this.root.SetActive(true);
            }
            float sightDistanceInWorld = MiniMapService.MiniMapSightDistance;
            float worldDistanceToPixel = this.miniMapService.GetWorldDistanceToPixel();
            // Chosen so the full sight diameter always measures 381.78 UI units. With a sight
            // distance of 50 and 2 pixels per world unit, this is 381.78 / 200 = 1.9089, which
            // makes the 1024-pixel map 1954.7 units wide.
            this._mapScale = 381.78f / (2 * sightDistanceInWorld * worldDistanceToPixel);
            float size = 1024 * this._mapScale;
            this.mapTransform.sizeDelta = new Vector2(size, size);
            // The player's x/z offset from the minimap origin, in texture pixels. Negating and
            // scaling it moves the map so that this point lands on the map node's anchor.
            Vector2 playerPos = GetPosOfCharacterRelativeToMinimap() * worldDistanceToPixel;
            this.mapTransform.anchoredPosition = (-playerPos) * this._mapScale;
            float angleY = CameraGameSystem.Instance.MainCamera.transform.eulerAngles.y;
            // Rotating around z by the camera's yaw keeps the map turned with the view.
            this.rotationRoot.rotation = Quaternion.Euler(0, 0, angleY);
        }
        private Transform GetMarkerRoot()
        {
            return this.mapTransform;
        }
        private void SetMapTexture(Sprite sprite)
        {
            this.mapImage.sprite = sprite;
        }
        private Vector3 GetRightBottom()
        {
            return this.rightBottom.position;
        }
        private Vector3 GetLeftTop()
        {
            return this.leftTop.position;
        }
        private float GetMapScale()
        {
            // Returns the scale from the last Update that got past the early returns, or 0 before
            // any such Update.
            return this._mapScale;
        }

        private Vector2 GetPosOfCharacterRelativeToMinimap()
        {
            IMainPlayer characterInSight = CharacterService.GetMainPlayer();
            if (characterInSight == null)
            {
                // Without a main player, the map is centred on the minimap origin.
                return Vector2.zero;
            }
            Vector3 playerPos = characterInSight.Position;
            Vector3 originPos = this.miniMapService.GetMinimapOriginPos();
            Vector3 deltaPosition = playerPos - originPos;
            return new Vector2(deltaPosition.x, deltaPosition.z);
        }

        // 从icon队列中取一个处于视距外的位置标志物图标
        private Transform GetIconOutOfSight()
        {
            // An empty queue creates a new marker icon under the map, at 0.6 scale and named after
            // this object. Dequeued icons come back inactive, as ReturnIconOutOfSight left them.
            if (this.iconsOutOfSight.Count == 0)
            {
                GameObject go = new GameObject(this.gameObject.name);
                go.AddComponent<Image>();
                go.transform.SetParent(this.mapTransform);
                Image image = go.GetComponent<Image>();
                image.sprite = this.markerSprite;
                image.rectTransform.localPosition = Vector3.zero;
                image.rectTransform.localScale = Vector3.one * 0.6f;
                return go.transform;
            }
            return this.iconsOutOfSight.Dequeue();
        }

        // 将处于视距外的icon队列归还
        private void ReturnIconOutOfSight(Transform icon)
        {
            // Returned icons stay parented under the map while they wait in the queue.
            this.iconsOutOfSight.Enqueue(icon);
            icon.gameObject.SetActive(false);
        }

        // 处于视距外的图标队列
        private Queue<Transform> iconsOutOfSight = new Queue<Transform>();
    }
}
