/*
 * Shows a floating 3D icon over an interactable object and fades it by the main player's
 * horizontal distance. Start picks indoor or outdoor distance bands, from inspector fields or
 * built-in defaults, caches the object's IInteractTarget and starts creating the Icon3D
 * asynchronously. Until that finishes, Icon3d is null and FixedUpdate and Enable skip it.
 * SpawnIcon parents and places the icon, hooks up an optional progress reader and then loads the
 * sprite through Addressables. The load handle is kept so it can be released when a new sprite is
 * loaded or the object is destroyed. FixedUpdate forces the icon hidden or fully shown in special
 * cases and otherwise eases its alpha per distance band.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using System.Threading;

namespace Undying.Interaction
{
    public class InteractTargetIcon : MonoBehaviour,IInteractTargetIcon
    {
        [SerializeField] private Transform parent;
        [SerializeField] private string iconName;
        [SerializeField] private Vector3 offset = Vector3.zero;
        [SerializeField] private Vector3 IndividualHighOffset = Vector3.zero;
        /// <summary>
        /// Added to IndividualHighOffset to place the raised children one unit above the icon root;
        /// for example, an IndividualHighOffset of (0, 0.5, 0) puts them at (0, 1.5, 0).
        /// </summary>
        private Vector3 baseHighOffset = new Vector3(0, 1, 0);

        public string IconName
        {
            get { return iconName; }
        }

        private bool _enable = true;

        /// <summary>
        /// Setting this before the icon has spawned only stores the value; SpawnIcon applies it to
        /// the icon's active state once the icon exists.
        /// </summary>
        public bool Enable
        {
            get { return _enable; }
            set
            {
                _enable = value;
                if (Icon3d == null) return;
                Icon3d.gameObject.SetActive(value);
            }
        }

        //最近距离
        [SerializeField] private float _alphaSpeedClose;
        [SerializeField] private float _nearDistance;
        [SerializeField] private float _closeDistance;

       
        private float _closeDistanceDefault = 1.2f;

        //中等距离，保持显示
        private float _midDistanceDefault = 1.2f;
        [SerializeField] private float _midDistance;

        //较远距离，淡出
        private float _farDistanceDefault = 10f;
        //超过此距离，消失
        [SerializeField] private float _farDistance;


        //室内的特殊距离
        [SerializeField] private float _nearDistanceIndoor;
        private float _closeDistanceIndoorDefault = 1f;
        [SerializeField] private float _closeDistanceIndoor;
        private float _midDistanceIndoorDefault = 1f;
        [SerializeField] private float _midDistanceIndoor;
        private float _farDistanceIndoorDefault = 8f;
        //超过此距离，消失
        [SerializeField] private float _farDistanceIndoor;




        /// <summary>
        /// When false, Start ignores the serialized fields for near, close, mid and far and uses
        /// the private defaults instead.
        /// </summary>
        [SerializeField] private bool useInspectorDistance = false;

        private float _nearDistanceDefault;
        private float _nearDistanceIndoorDefault;


        /// <summary>
        /// Only HideMode.DistanceToIcon lets FixedUpdate reach the distance fading; any other mode
        /// leaves the alpha as the earlier checks left it.
        /// </summary>
        [SerializeField] private HideMode hideMode;
        /// <summary>
        /// Selects the alternate Icon3D layout with five positioned children, and makes FixedUpdate
        /// hold the alpha near full instead of fading it by distance.
        /// </summary>
        [SerializeField] private bool useNewIcon;



        //特别设定，熊陷阱专用
        [Header("特别设定,熊陷阱专用")]
        [SerializeField] private bool useAnimation = true;
        /// <summary>
        /// Passed unchanged to Icon3D.SpecialSetting together with useAnimation and progressColor.
        /// </summary>
        [SerializeField] private Vector4 progressSize = new Vector4(0.6f, 0.6f, 0.5f, 0f);
        [SerializeField] private Color progressColor = Color.red;



        #region private

        //大世界是室内/室外场景
        private bool isInDoor;
        //各距离
        private float near, close, mid, far;

        //far到mid之间的距离
        float disBetweenFarAndMid;

        private Icon3D icon3d;
        public Icon3D Icon3d
        {
            get => icon3d;
            set => icon3d = value;
        }

        #endregion

        public void SetIcon(string newIconName)
        {
            SetIconNameAsync(newIconName, gameObject.GetCancellationTokenOnDestroy()).Forget();
        }

        /// <summary>
        /// Stores the name even when no icon exists yet, so SpawnIcon can load it later. The token
        /// keeps a sprite from being applied after this object is destroyed.
        /// </summary>
        async UniTask SetIconNameAsync(string newIconName, CancellationToken token)
        {
            iconName = newIconName;
            if (Icon3d != null)
            {
                var sprite = await LoadArtSpriteUIAsync(newIconName);
                if (token.IsCancellationRequested) return;
                Icon3d.SetSprite(sprite);
            }

        }

        /// <summary>
        /// Callers must wait until the icon has spawned, since both accessors go straight to
        /// Icon3d.
        /// </summary>
        public float Alpha
        {
            get
            {
                return Icon3d.Alpha;
            }
            set
            {
                Icon3d.Alpha = value;
            }
        }

        void Start()
        {
            //判断大世界是室内还是室外，距离判断的数据不同
            isInDoor = LevelService.CurrentLevelIsInDoorLevel;
            if (isInDoor)
            {
                if (useInspectorDistance)
                {
                    near = _nearDistanceIndoor;
                    close = _closeDistanceIndoor;
                    mid = _midDistanceIndoor;
                    far = _farDistanceIndoor;
                }
                else
                {
                    near = _nearDistanceIndoorDefault;
                    close = _closeDistanceIndoorDefault;
                    mid = _midDistanceIndoorDefault;
                    far = _farDistanceIndoorDefault;
                }

                disBetweenFarAndMid = _farDistanceIndoor - _midDistanceIndoor;
            }
            else
            {
                if (useInspectorDistance)
                {
                    near = _nearDistance;
                    close = _closeDistance;
                    mid = _midDistance;
                    far = _farDistance;

                }
                else
                {
                    near = _nearDistanceDefault;
                    close = _closeDistanceDefault;
                    mid = _midDistanceDefault;
                    far = _farDistanceDefault;
                }
                disBetweenFarAndMid = _farDistance - _midDistance;
            }
            // Cached once here. FixedUpdate hides the icon while this target reports itself
            // unavailable and treats a missing target as available.
            interactTarget = GetComponent<IInteractTarget>();
            SpawnIcon(gameObject.GetCancellationTokenOnDestroy()).Forget();
        }




        private IInteractTarget interactTarget;
        //记录好资源，用于删除
        private AsyncOperationHandle<Sprite> _handle;

        /// <summary>
        /// Releases only the handle from the latest load; earlier handles are released in
        /// LoadArtSpriteUIAsync before being replaced.
        /// </summary>
        void OnDestroy()
        {
            if (_handle.IsValid())
            {
                Addressables.Release(_handle);
            }

        }

        async UniTaskVoid SpawnIcon(CancellationToken token)
        {
            //生成GameObject
            Icon3d = await Icon3D.CreateIcon3D(token, useNewIcon);
            // Falls back to this object's transform when no parent is set.
            Icon3d.transform.SetParentAndReset(parent != null ? parent : transform);
            // Applies any Enable value that was set while the icon was still being created.
            Icon3d.gameObject.SetActive(_enable);

            //设置GameObject外观
            Vector3 scale = new Vector3(0.5f, 0.5f, 0.5f);
            Icon3d.Show(null, default).SetScale(scale);
            // Starts invisible; FixedUpdate fades it in from here.
            Icon3d.Alpha = 0;
            //如果useNewIcon的是Icon_fake后缀的才localposition
            var icon3dTrans = Icon3d.transform;
            // The two layouts differ in which child gets the flat offset: child 2 of five in the
            // new layout and child 0 of three in the old one. The remaining children are raised by
            // the height offset.
            if (useNewIcon)
            {

                icon3dTrans.GetChild(0).transform.localPosition = baseHighOffset + IndividualHighOffset;
                icon3dTrans.GetChild(1).transform.localPosition = baseHighOffset + IndividualHighOffset;
                icon3dTrans.GetChild(2).transform.localPosition = offset;
                icon3dTrans.GetChild(3).transform.localPosition = baseHighOffset + IndividualHighOffset;
                icon3dTrans.GetChild(4).transform.localPosition = baseHighOffset + IndividualHighOffset;

            }
            else
            {
                icon3dTrans.GetChild(0).transform.localPosition = offset;
                icon3dTrans.GetChild(1).transform.localPosition = baseHighOffset + IndividualHighOffset;
                icon3dTrans.GetChild(2).transform.localPosition = baseHighOffset + IndividualHighOffset;
            }

            // A progress reader on the same object, if present, lets the icon show progress.
            if (TryGetComponent<IProgressReader>(out var reader))
            {
                Icon3d.SetProgressReader(reader);
            }
            Icon3d.SpecialSetting(useAnimation, progressSize, progressColor);
            //设置图标图片
            await SetIconNameAsync(IconName, token);
        }


        //外部需要直接获取Icon3d，所以暴露出来
        public Icon3D GetIcon3D()
        {
            return Icon3d;
        }

        void FixedUpdate()
        {
            // Nothing runs until SpawnIcon has assigned the icon.
            if (Icon3d == null) return;
            var player = CharacterService.GetMainPlayer();
            //玩家数据是否丢失，或者玩家愤怒中
            if (player == null || (player is IAnling { IsMad: true }))
            {
                Icon3d.Alpha = 0f;
                Icon3d.DefaultSpriteAlpha = 0f;
                return;
            }


            // The new icon ignores Enable, target availability and distance and is only kept near
            // full alpha; for example, 0.95 is left alone while 0.85 is reset to 1.
            if (useNewIcon)
            {
                //Icon3d caclTick 时会存在透明度波动，所以这里100%透明度时才有效
                if (Mathf.Abs(Icon3d.Alpha - 1f) > 0.1f)
                {
                    Icon3d.Alpha = 1;
                }

                return;
            }

            //强制关闭icon
            if (!Enable)
            {
                Icon3d.Alpha = 0f;
                Icon3d.DefaultSpriteAlpha = 0f;
                return;
            }

            var target = interactTarget;
            //IInteractTarget功能配置是否存在
            if (target != null && !target.Available)
            {
                Icon3d.Alpha = 0f;
                Icon3d.DefaultSpriteAlpha = 0f;
                return;
            }

            if (hideMode != HideMode.DistanceToIcon)
            {
                return;
            }

            var distance = CalculatePlayerDistance(player);
            //资源类型，可拾取
            mid = _midDistanceDefault;
            // mid and far are recomputed every tick from the player's interact-find distance,
            // replacing the values Start chose for them, while near and close still come from
            // Start. For example, a find distance of 2 gives mid 2 and far 3.
            mid = player.GetInteractTargetFoundDistance();
            far = mid + 1;
            // Bands are tested in order. With near 0.5, close 1.2, mid 2 and far 3, a distance of
            // 1 eases alpha toward 1 and 1.5 eases it toward 0. A distance of 2.5 sets
            // DefaultSpriteAlpha to Lerp(1, 0, 0.5 / 1) = 0.5 while alpha eases toward 0.
            if (distance < near)
            {
                Icon3d.DefaultSpriteAlpha = 1;
                // Lerping by deltaTime times _alphaSpeedClose closes a fraction of the remaining
                // gap each tick instead of jumping; a speed of zero leaves the alpha unchanged.
                Icon3d.Alpha = Mathf.Lerp(Icon3d.Alpha, 0f, Time.deltaTime * _alphaSpeedClose);
            }
            else if (distance < close)
            {
                Icon3d.DefaultSpriteAlpha = 1;
                Icon3d.Alpha = Mathf.Lerp(Icon3d.Alpha, 1f, Time.deltaTime * _alphaSpeedClose);
            }
            else if (distance < mid)
            {
                Icon3d.DefaultSpriteAlpha = 1;
                Icon3d.Alpha = Mathf.Lerp(Icon3d.Alpha, 0, Time.deltaTime * _alphaSpeedClose);
            }
            else if (distance < far)
            {
                //距离/大世界室内室外情况下，分别有一个最终消失的距离，每个物品可以配置这个距离
                var fadeRange = far - mid;
                Icon3d.DefaultSpriteAlpha = Mathf.Lerp(1f, 0, (distance - mid) / fadeRange);
                Icon3d.Alpha = Mathf.Lerp(Icon3d.Alpha, 0f, Time.deltaTime * _alphaSpeedClose);
            }
            else
            {
                // Beyond far, both alphas are cut to zero at once rather than eased.
                Icon3d.DefaultSpriteAlpha = 0;
                Icon3d.Alpha = 0;
            }
        }

        float CalculatePlayerDistance(IPlayer player)
        {
            // A missing player yields a distance of 0, which falls into the nearest band.
            if (player == null) return 0f;
            //忽略Y轴差距计算水平距离
            Vector3 posOffset = player.Position - transform.position;
            posOffset.y = 0;
            return posOffset.magnitude;
        }

        async UniTask<Sprite> LoadArtSpriteUIAsync(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Releasing the previous handle first means this component holds at most one sprite
            // load at a time.
            if (_handle.IsValid())
            {
                Addressables.Release(_handle);
            }

            // The name is looked up as a sprite inside the InteractIcon atlas address.
            var fullName = "InteractIcon.spriteatlas[" + name + "]";
            _handle = Addressables.LoadAssetAsync<Sprite>(fullName);
            return await _handle.Task;
        }
    }
}
