/*
 * Displays the current weapon's icon, endurance, ammo icon and count, and reload fill. A null
 * weapon sprite deactivates the whole object, and re-enabling it resets the animator to "Normal".
 * Endurance and counts turn red at low values. Whether the bullet text shows depends on which
 * count setter ran last.
 */
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;
using Undying.Item;

namespace Undying
{
    public class WeaponController : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Text endurance;
        [SerializeField] private Image iconBullet;
        [SerializeField] private Text textBullet;
        [SerializeField] private Image codyReload;
        [SerializeField] private Animator animator;

        private MemberType _mem;
        private ItemInfo _currentItem;

        private void OnEnable()
        {
            animator.Play("Normal");
            // Updating with zero time applies the Normal state at once on enable, instead of
            // waiting for the next frame.
            animator.Update(0);
            animator.Update(0);
        }

        public void SetWeaponIcon(Sprite sprite)
        {
            if (sprite == null)
            {
                if (gameObject.activeSelf)
                {
                    // Deactivating this object also hides the endurance, bullet and reload
                    // elements under it.
                    gameObject.SetActive(false);
                }

                return;
            }

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            icon.sprite = sprite;
        }

        public void SetWeaponEndurance(int current, int max)
        {
            // -1 means the weapon has no endurance, so the text is blanked and reset to white.
            if (current == -1)
            {
                endurance.color = Color.white;
                endurance.text = "";
                return;
            }
            // 5/20 shows red and 6/20 shows white. Any value at or below 5 counts as low.
            endurance.color = current <= 5 ? Color.red : Color.white;
            endurance.text = $"{current}/{max}";
        }

        public void SetCooldown(float normalizedCooldown)
        {
            // Image.fillAmount is clamped to the range 0 to 1, so values outside it show as empty
            // or full.
            codyReload.fillAmount = normalizedCooldown;
        }

        public void SetBulletIcon(Sprite sprite)
        {
            if (sprite == null)
            {
                if (iconBullet.gameObject.activeSelf)
                {
                    iconBullet.gameObject.SetActive(false);
                }

                return;
            }

            if (!iconBullet.gameObject.activeSelf)
            {
                iconBullet.gameObject.SetActive(true);
            }

            iconBullet.sprite = sprite;
        }

        public void SetBulletCountEmpty()
        {
            textBullet.text = "";
            textBullet.gameObject.SetActive(false);
        }

        public void SetGunBulletCount(int value, int maxValue)
        {
            // An empty magazine shows red, for example "0/6", and the text is always made visible.
            textBullet.color = value == 0 ? Color.red : Color.white;
            textBullet.text = $"{value}/{maxValue}";
            textBullet.gameObject.SetActive(true);
        }

        public void SetSlingShotBulletCount(int value)
        {
            textBullet.color = value == 0 ? Color.red : Color.white;
            textBullet.text = $"{value}";
            // Slingshot ammo shows a bare count and hides the text when the count is zero.
            textBullet.gameObject.SetActive(value != 0);
        }

        public void PlayLowEnduranceAnimation()
        {
            animator.Play("LowEndurance");
        }
    }
}
