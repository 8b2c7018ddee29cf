/*
 * Shows a floating 3D icon over an interaction point and fades it in and out as the point's state
 * changes. Start subscribes to the point's sight and focus events, creates an Icon3D
 * asynchronously, parents it to this object and loads its sprite. Each event recomputes a target
 * alpha, and Update eases the icon toward that target every frame while fading a default sprite
 * the opposite way. Until the icon exists, Update, SetIconActive and RefreshIconSprite return
 * without doing anything.
 */
using UnityEngine;
using Undying.UI;
using Vector3 = UnityEngine.Vector3;
using Transform = UnityEngine.Transform;
using Cysharp.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using SF;

namespace Undying.Interaction
{
    [RequireComponent(typeof(InteractionPointBase))]
    public class InteractionPointIcon : MonoBehaviour, IInteractionPointIcon
    {
        #region Fields

        [SerializeField]
        private float _alphaSpeedClose = 2.0f; // 渐隐渐现速度（每秒变化比例）

        [SerializeField]
        private Vector3 offset;

        [SerializeField]
        private Vector3 highOffset = new Vector3(0, 1.2f, 0);

        [SerializeField]
        private string iconName = null;

        private bool visible;

        /// <summary>
        /// Either 1 or 0. Only the Visible setter writes it, and Update reads it as the fade
        /// target.
        /// </summary>
        private float targeAlpha;

        private InteractionPointBase _interactionPoint;

        private Transform iconTrans;

        private Icon3D icon3d;

        #endregion

        #region Properties

        /// <summary>
        /// An empty or null name falls back to the default icon key. The setter reloads the sprite
        /// only when the value really changes.
        /// </summary>
        public string IconName
        {
            get
            {
                if (!string.IsNullOrEmpty(iconName))
                {
                    return iconName;
                }
                return "tips_icon_observe";
            }
            set
            {
                if (iconName != value)
                {
                    iconName = value;
                    RefreshIconSprite();
                }
            }
        }

        private bool Visible
        {
            get => visible;
            // Only the target changes here. The fade itself happens over several frames in Update.
            set
            {
                if (visible != value)
                {
                    visible = value;
                    targeAlpha = visible ? 1 : 0;
                }
            }
        }

        #endregion


        #region Methods

        // Start is called before the first frame update
        async void Start()
        {
            _interactionPoint = GetComponent<InteractionPointBase>();
            if (_interactionPoint)
            {
                // These handlers are attached before the await, so they can fire before icon3d
                // exists. In that case they only change Visible.
                _interactionPoint.OnEnterSight += RefreshIcon;
                _interactionPoint.OnExitSight += RefreshIcon;
                _interactionPoint.OnFocus += RefreshIcon;
                _interactionPoint.OnLoseFocus += RefreshIcon;
                icon3d = await Icon3D.CreateIcon3D(gameObject.GetCancellationTokenOnDestroy());
                var scale = new Vector3(0.5f, 0.5f, 0.5f);
                icon3d.Show().SetScale(scale);
                iconTrans = icon3d.transform;
                iconTrans.parent = transform;
                iconTrans.position = transform.position;
                // The Icon3D object needs at least two children: the first takes offset and the
                // second takes highOffset.
                iconTrans.GetChild(0).transform.localPosition = offset;
                iconTrans.GetChild(1).transform.localPosition = highOffset;
                // visible starts false, so this setter call sets the target to 1. Together with
                // Alpha = 1, the icon starts fully shown until the next sight or focus event
                // corrects it.
                Visible = true;
                icon3d.Alpha = 1;
                RefreshIconSprite();
            }
        }

        private void Update()
        {
            if (icon3d == null) return;
            if (!_interactionPoint.Available)
            {
                // An unavailable point fades the main icon out and the default sprite in. With
                // speed 2 at 60 fps, t is about 0.033, so each frame closes about 3.3% of the
                // remaining gap.
                icon3d.DefaultSpriteAlpha = Mathf.Lerp(icon3d.DefaultSpriteAlpha, 1f, Time.deltaTime * _alphaSpeedClose);
                icon3d.Alpha = Mathf.Lerp(icon3d.Alpha, 0f, Time.deltaTime * _alphaSpeedClose);
            }
            else
            {
                // The default sprite's alpha mirrors the target (1 - targeAlpha), so the two
                // sprites crossfade.
                icon3d.DefaultSpriteAlpha = Mathf.Lerp(icon3d.DefaultSpriteAlpha, 1f - targeAlpha, Time.deltaTime * _alphaSpeedClose);
                icon3d.Alpha = Mathf.Lerp(icon3d.Alpha, targeAlpha, Time.deltaTime * _alphaSpeedClose);
            }
        }

        private void RefreshIcon()
        {
            if (!_interactionPoint)
            {
                return;
            }
            bool inSight = _interactionPoint.InSight;
            bool isFocus = _interactionPoint.IsFocus;
            bool available = _interactionPoint.Available;
            // The icon is shown only while the point is in sight, not focused and available.
            Visible = inSight && !isFocus && available;
        }

        public Vector3 GetIconPosition()
        {
            // Returns the interaction point's own position, not the position of the offset icon.
            return transform.position;
        }

        public void SetIconActive(bool value)
        {
            if (icon3d == null) return;
            icon3d.gameObject.SetActive(value);
        }


        private void RefreshIconSprite()
        {
            if (icon3d == null) return;
            icon3d.Show(transform, offset);
            Sprite sprite = LoadArtSpriteUI(IconName);
            icon3d.SetSprite(sprite);
        }

        private static Sprite LoadArtSpriteUI(string name)
        {
            // Uses the Addressables sub-object key form "atlas[sprite]". WaitForCompletion blocks
            // until the sprite has loaded.
            string art = $"InteractIcon.spriteatlas[{name}]";
            var handle = PureSingleton<SAssetsManager>.Instance.LoadAsset<Sprite>(art);
            return handle.WaitForCompletion();
        }

        #endregion
    }
}
