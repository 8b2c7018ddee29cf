/*
 * Fades a SpriteRenderer's alpha toward 1 while active and toward 0 while inactive, at fadeSpeed
 * alpha units per second. Once faded out, it deactivates its own GameObject, which stops Update.
 * SetActive(true) reactivates it so the fade-in can run. Alpha starts at 0, so the first
 * appearance fades in.
 */
using UnityEngine;

namespace Undying
{
    public class FadeIcon : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer icon;
        
        // 淡入淡出的速度
        [SerializeField] 
        private float fadeSpeed = 1f;

        // 当前透明度
        private float _currentAlpha;

        // 是否激活
        private bool _active = true;

        private void Update()
        {
            // 更新透明度，接近目标透明度
            float targetAlpha = _active ? 1f : 0f;
            // Movement stops once alpha is within 0.01 of the target, so a finished fade-in may
            // rest just below 1.
            if (Mathf.Abs(_currentAlpha - targetAlpha) > 0.01f)
            {
                _currentAlpha = Mathf.MoveTowards(_currentAlpha, targetAlpha, Time.deltaTime * fadeSpeed);
            }

            // 更新图标的透明度
            if (icon != null)
            {
                Color color = icon.color;
                color.a = _currentAlpha; // 设置透明度
                icon.color = color; // 应用到图标颜色
            }

            // 如果透明度为0且没有激活，则将图标设置为隐藏状态
            if (!_active && Mathf.Abs(_currentAlpha - targetAlpha) < 0.01f)
            {
                // Deactivating here ends Update calls. Only SetActive(true) can wake the icon
                // again.
                gameObject.SetActive(false); // 渐隐完成后停用图标
            }
        }

        // 设置激活或停用图标的方法
        public void SetActive(bool active)
        {
            _active = active;

            if (active && !gameObject.activeSelf)
            {
                gameObject.SetActive(true); // 开始渐现时激活图标
            }
        }
    }
}
