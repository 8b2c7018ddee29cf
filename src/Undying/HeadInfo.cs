/*
 * Shows a marker sprite in the world that follows a bound transform at an offset and turns to face
 * the main camera each frame. It hides its own GameObject once its timer runs out. Instances come
 * either from the global pool under the key "HeadInfo" or from the Addressables prefab, which is
 * loaded synchronously. Show has to be called before the marker tracks anything. A disappearTime
 * of zero or less keeps the marker up until something else deactivates it.
 */
using SF;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    public class HeadInfo : MonoBehaviour
    {
        public enum HeadInfoType
        {
            question_mark,
            exclamatory_mark,
            /// <summary>
            /// Alias that shares value 0 with question_mark, so both names compare equal.
            /// </summary>
            QuestionMark = question_mark
        }

        [SerializeField]
        private Sprite questionMark;

        [SerializeField]
        private Sprite exclamatoryMark;

        protected STimer _timer = new STimer();

        public SpriteRenderer _sprite;

        private Transform _bindTrans;

        private float _disappearTime;

        private Vector3 _offset;

        public Sprite QuestionMark => questionMark;

        public Sprite ExclamatoryMark => exclamatoryMark;

        private static HeadInfo CreateHeadInfo()
        {
            // WaitForCompletion blocks the calling thread until the prefab is instantiated, then
            // the HeadInfo component is taken from it.
            return Addressables.InstantiateAsync(PrefabFactoryConfig.Instance.headInfo).WaitForCompletion()
                .GetComponent<HeadInfo>();
        }

        public static HeadInfo GetHeadInfoFromPool()
        {
            return GlobalGameObjectPool.Instance.Pool.Obtain("HeadInfo").GetComponent<HeadInfo>();
        }

        private void OnDestroy()
        {
            Debug.Log("OnDestroy");
        }

        public void Show(Sprite sprite, float disappearTime, Transform bindTrans, Vector3 offset)
        {
            _disappearTime = disappearTime;
            _timer.Restart(disappearTime);
            _sprite.sprite = sprite;
            _bindTrans = bindTrans;
            _offset = offset;
            // Only this overload swaps the sprite and resets its scale to 0.2. The overload below
            // keeps the current sprite and scale.
            _sprite.transform.localScale = new Vector2(0.2f, 0.2f);
        }

        public void Show(float disappearTime, Transform bindTrans, Vector3 offset)
        {
            _disappearTime = disappearTime;
            _timer.Restart(disappearTime);
            _bindTrans = bindTrans;
            _offset = offset;
        }

        protected virtual void Update()
        {
            if (_bindTrans != null)
            {
                base.transform.position = _bindTrans.position + _offset;
                if (Camera.main != null)
                {
                    // LookAt points the marker's forward axis at the camera, so it stays facing
                    // the view wherever the bound target moves.
                    base.transform.LookAt(Camera.main.transform);
                }
            }

            // The disappearTime check keeps the timer from hiding markers shown with a
            // non-positive time.
            if (_disappearTime > 0f && _timer.OverTime())
            {
                base.gameObject.SetActive(value: false);
            }
        }
    }
}
