/*
 * Shows a 3D durability bar for the object it sits on. It hooks into an IDurableSource, either
 * found on the same object in Awake or passed to RegisterDurableSource, and subscribes to that
 * source's value-change and manual-show events. The bar prefab is spawned lazily on the first
 * value change or manual-show request and is configured from the serialized fields. When autoSync
 * is on, FixedUpdate polls the source's dirty flag, pushes the current value and clears the flag.
 * SetValue hides the bar for negative values and shows it otherwise.
 */
using SF;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class DurableIndicator : MonoBehaviour
    {
        [SerializeField] private Vector3 offset;
        [SerializeField] private Vector3 scale;
        [SerializeField] private float showSpeed;
        [SerializeField] private float deltaSpeed;
        [SerializeField] private DurableSliderShowType sliderShowType;
        [SerializeField] private float showDistance;
        [SerializeField] private bool showWhileChange = true;
        [SerializeField] private float timeWhileChange = 3f;

        /// <summary>
        /// When on, FixedUpdate pushes the source's value whenever its dirty flag is set, and a
        /// newly spawned bar starts from the source's value; when off, the bar starts from
        /// cacheValue and values arrive only through explicit calls.
        /// </summary>
        [FormerlySerializedAs("autoSyncDurableSourceAfterSliderSpawn")] [SerializeField]
        private bool autoSync = true;

        private DurableSlider slider;

        private IDurableSource durableSource;
        private bool _inited;

        /// <summary>
        /// Last value given to SetValue or SetValueNoAnim; seeds a newly spawned bar when autoSync
        /// is off.
        /// </summary>
        private float cacheValue;

        private void Awake()
        {
            durableSource = GetComponent<IDurableSource>();
            if (durableSource == null)
            {
                return;
            }

            durableSource.OnDurableValueChange += OnValueChange;
            durableSource.OnManualShowDurable += OnManualShow;
        }

        /// <summary>
        /// Lets a source on another object drive this bar; it subscribes to the same two events
        /// that Awake uses.
        /// </summary>
        public void RegisterDurableSource(IDurableSource source)
        {
            durableSource = source;
            if (durableSource == null)
            {
                return;
            }

            durableSource.OnDurableValueChange += OnValueChange;
            durableSource.OnManualShowDurable += OnManualShow;
        }

        /// <summary>
        /// 特殊处理：在外部DurableSource更新耐久数值时，如果本脚本设置为autoSync，则自动同步到血条上。
        /// 如果不设置autoSync，需要在外部处理手动显示：
        /// 在指定位置调用 OnManualShow SetValue
        /// 在对应位置 手动调用OnValueChange 进行显示
        /// </summary>
        private void FixedUpdate()
        {
            if (!autoSync || durableSource == null)
            {
                return;
            }

            if (durableSource.DurableValueDirty == false)
            {
                return;
            }

            // The flag is cleared only after the push, so each marked change is shown once instead
            // of on every physics step.
            OnValueChange();
            durableSource.DurableValueDirty = false;
        }


        private void SpawnSlider()
        {
            // Set before spawning so that later OnValueChange or OnManualShow calls don't create a
            // second bar.
            _inited = true;
            var path = "Assets/_GameAssets/Groups/UI/UI3D_DurableSlider/DurableSlider.prefab";
            var sliderObject = SAssetsManager.Instance.Instantiate(path, transform);
            // May be null, in which case the slider never switches to its enemy animations.
            var controller = GetComponent<NPCController>();

            sliderObject.transform.position = transform.position + offset;
            slider = sliderObject.GetComponent<DurableSlider>();
            slider.Scale = scale;
            slider.ShowSpeed = showSpeed;
            slider.ShowDistance = showDistance;
            slider.DeltaSpeed = deltaSpeed;
            slider.ShowType = sliderShowType;
            slider.ShowWhileChange = showWhileChange;
            slider.TimeWhileChange = timeWhileChange;
            slider.CharacterController = controller;
            if (durableSource != null)
            {
                // Seeds the bar without the drain animation, so a freshly spawned bar starts at
                // the current value instead of animating down from its initial fill.
                SetValueNoAnim(autoSync ? durableSource.DurableValue : cacheValue);
            }
        }

        private void OnValueChange()
        {
            if (!_inited)
            {
                SpawnSlider();
            }

            // The source value is cast to float here; the slider clamps it to 0..1.
            SetValue((float)durableSource.DurableValue);
        }

        public void SetValue(float value)
        {
            // SetValue can be called before any source event has fired, so it spawns the bar
            // itself if none exists.
            if (slider == null)
            {
                SpawnSlider();
            }

            cacheValue = value;
            if (slider != null)
            {
                // A negative value hides the bar instead of showing it empty. For example, -1
                // deactivates it, while 0 keeps it active with an empty fill.
                if (value >= 0f)
                {
                    if (slider.gameObject.activeSelf == false)
                    {
                        slider.gameObject.SetActive(true);
                    }

                    slider.SetValue(cacheValue);
                }
                else
                {
                    if (slider.gameObject.activeSelf)
                    {
                        slider.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Jumps the fill straight to the value with no animation. Unlike SetValue, it never spawns
        /// the bar or changes its active state. If no bar exists yet, it only caches the value.
        /// </summary>
        public void SetValueNoAnim(float value)
        {
            cacheValue = value;
            if (slider != null)
            {
                slider.SetValue(cacheValue, false);
            }
        }

        public void OnManualShow(bool enable)
        {
            if (!_inited)
            {
                SpawnSlider();
            }

            // This only affects visibility when the slider's ShowType is Manual and its change
            // timer has run out.
            slider.ManualShow = enable;
        }
    }
}
