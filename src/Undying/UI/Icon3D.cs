/*
 * Keeps a world-space icon built from a main sprite, a default sprite and a 360 progress bar.
 * While enabled it is registered with Icon3DSystem, which rotates it relative to the camera;
 * FixedUpdate follows the transform given to Show plus an offset and copies progress from an
 * optional reader. Sprites are set directly or loaded by name from the InteractIcon sprite atlas,
 * with one load handle held at a time.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using SF;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Undying.UI
{
    public class Icon3D : MonoBehaviour
    {
        [SerializeField] private ProgressBar360 progressBar;
        [SerializeField] private SpriteRenderer _sprite;
        [SerializeField] private SpriteRenderer _defaultSprite;
        public bool isUpgradeIcon;
        private global::IProgressReader       progressReader;
        private Transform                     _bindTrans;
        private Vector3                       _offset;
        private AsyncOperationHandle<Sprite>  _handle;

        public Sprite Sprite
        {
            get => _sprite.sprite;
            set
            {
                // Assigns only when the sprite changes.
                if (value != _sprite.sprite)
                {
                    _sprite.sprite = value;
                }
            }
        }

        public float Alpha
        {
            get => _sprite.color.a;
            set {
                if (value != _sprite.color.a)
                {
                    var color = _sprite.color;
                    color.a       = value;
                    _sprite.color = color;
                    // A near-zero alpha disables the renderer instead of drawing it fully
                    // transparent; any other alpha re-enables it.
                    if (Mathf.Approximately(color.a, 0))
                    {
                        _sprite.enabled = false;
                    }
                    else
                    {
                        _sprite.enabled = true;
                    }
                }
            }
        }

        public float Progress
        {
            get => progressBar.progress;
            set => progressBar.progress = value;
        }

        public float DefaultSpriteAlpha
        {
            get => _defaultSprite.color.a;
            set
            {
                if (value != _defaultSprite.color.a)
                {
                    var color = _defaultSprite.color;
                    color.a                = value;
                    _defaultSprite.color = color;
                    if (Mathf.Approximately(color.a, 0))
                    {
                        _defaultSprite.enabled = false;
                    }
                    else
                    {
                        _defaultSprite.enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// True if either renderer is visible; Icon3DSystem rotates only visible icons unless
        /// isUpgradeIcon is set.
        /// </summary>
        public bool IsVisible => _defaultSprite.isVisible || _sprite.isVisible;
        
        public bool DefalutSpriteEnable { 
            get => _defaultSprite.gameObject.activeSelf;
            set => _defaultSprite.gameObject.SetActive(value);
        }

        private void Start()
        {
            // Starts at -1, the same value SetProgressReader uses when the reader is cleared.
            Progress = -1;
        }

        private void OnEnable()
        {
            Icon3DSystem.RegistIcon(this);
        }

        private void OnDisable()
        {
            Icon3DSystem.UnRegistIcon(this);
        }

        public static UniTask<Icon3D> CreateIcon3D(CancellationToken token, bool useNewIcon = false)
        {
            var level = LevelBase.Instance;
            string path;
            if(useNewIcon)
            {
                path = $"Assets/_GameAssets/Groups/UI/ui3d/UI3D_Icon/Icon3D_New.prefab";
            }
            else
            {
                path = $"Assets/_GameAssets/Groups/UI/ui3d/UI3D_Icon/Icon3D.prefab";
            }
            // The prefab is instantiated synchronously under the level's transform, so the
            // returned task is already complete.
            var icon = SAssetsManager.Instance.Instantiate(path, level.transform).GetComponent<Icon3D>();
            
            return UniTask.FromResult(icon);
        }

        public Icon3D SetScale(Vector2 localScale)
        {
            _sprite.transform.localScale = localScale;
            return this;
        }

        public void SetSprite(Sprite sprite)
        {
            if (sprite != null)
            {
                _sprite.sprite = sprite;
            }
        }

        public void SetSpriteByName(string name)
        {

            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            // The previous handle is released before the next load, so each icon holds at most one
            // sprite handle; a null or empty name keeps the current sprite.
            if (_handle.IsValid())
            {
                Addressables.Release(_handle);
            }
            var path = $"InteractIcon.spriteatlas[{name}]";
            _handle = SAssetsManager.Instance.LoadAsset<Sprite>(path);
            // WaitForCompletion blocks until the atlas sprite is loaded.
            var sprite = _handle.WaitForCompletion();
            _sprite.sprite          = sprite;
        }

        public Icon3D Show(Transform bindTrans = null,Vector3 offset = default)
        {
            // With a null bind transform FixedUpdate leaves the position alone; the offset is
            // added in world space.
            _bindTrans = bindTrans;
            _offset    = offset;
            return this;
        }

        public void SetProgressReader(IProgressReader reader)
        {
            progressReader = reader;
            // Clearing the reader also resets progress to -1; a non-null reader takes effect on
            // the next FixedUpdate.
            if (reader == null)
            {
                Progress = -1;
            }
        }

        private void FixedUpdate()
        {
            if (_sprite == null) return;
            if (_bindTrans != null)
            {
                transform.position = _bindTrans.position + _offset;
            }
            
            if (progressReader != null)
            {
                // The bar is written only when the reader's value differs.
                if (Progress != progressReader._Progress)
                {
                    Progress = progressReader._Progress;
                }
            }
        }

        void OnFadeOutDone()
        {
            progressBar.progress = -3;
        }

        public void SpecialSetting(bool useAnimation, Vector4 progressSize, Color progressColor)
        {
            // The progress size and color are applied only when useAnimation is false.
            if(!useAnimation)
            {
                progressBar.SpecialSetting(progressSize, progressColor);
            }
        }
    }
}
