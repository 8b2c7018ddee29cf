/*
 * Drives one party member's HUD slot: head portrait, attribute bars, status icons and weapon
 * readout. SetupRoleController binds the slot to a transform, finds the head and rain images by
 * child name and the UIRoleAttribute on it, and replaces the inspector references. Setting the
 * member type shows the "Health" bar only for Cody. Attribute setters forward to attribute views
 * by string id. Weapon methods forward to the WeaponController, turning item ids into sprites
 * first.
 */
using System.Linq;
using Undying;
using UnityEngine;
using UnityEngine.UI;
using SF;
using Undying.Service;
using Undying.Item;

namespace Undying
{
    public class RoleController : MonoBehaviour
    {
        [SerializeField] private Image head;
        [SerializeField] private Image imageRain;
        [SerializeField] private RectTransform rectTrans;
        [SerializeField] private GameObject rainingIcon;
        [SerializeField] private GameObject poisoningIcon;

        /// <summary>
        /// The setter has a side effect: it toggles the Health view before storing the type, so
        /// attributes must already be set.
        /// </summary>
        private MemberType MemberType
        {
            get { return _memberType; }
            set
            {
                attributes.GetAttributeView("Health").gameObject.SetActive(value == MemberType.Cody);
                _memberType = value;
            }
        }

        private bool _isMainPlayer;
        [SerializeField] private UIRoleAttribute attributes;
        [SerializeField] private WeaponController weaponController;
        private MemberType _memberType;

        public void SetHeadSprite(Sprite sprite, bool flip)
        {
            head.sprite = sprite;
            // A negative x scale mirrors the portrait horizontally.
            head.transform.localScale = new Vector3(flip ? -1 : 1, 1, 1);
        }

        public Sprite GetHeadSprite()
        {
            return head.sprite;
        }

        public void SetHp(float value, float upperLimit)
        {
            // The ids "Hp", "Hunger", "Thirsty" and "Health" must match views on UIRoleAttribute.
            // Each setter passes the same id again as the fourth argument.
            attributes.GetAttributeView("Hp").SetValue(value, upperLimit,true,"Hp");
        }

        public void SetHunger(float value, float upperLimit)
        {
            attributes.GetAttributeView("Hunger").SetValue(value, upperLimit,true,"Hunger");
        }

        public void SetThirsty(float value, float upperLimit)
        {
            attributes.GetAttributeView("Thirsty").SetValue(value, upperLimit,true,"Thirsty");
        }
        public void SetHealth(float value, float upperLimit)
        {
            attributes.GetAttributeView("Health").SetValue(value, upperLimit, true, "Health");
        }
        public void SetIconState(HUD_RoleUI.IconState state)
        {
            // Values other than these three cases leave both icons as they are. Each case shows at
            // most one icon.
            switch (state)
            {
                case HUD_RoleUI.IconState.Normal:
                    poisoningIcon.SetActive(false);
                    rainingIcon.SetActive(false);
                    break;
                case HUD_RoleUI.IconState.Poisoning:
                    poisoningIcon.SetActive(true);
                    rainingIcon.SetActive(false);
                    break;
                case HUD_RoleUI.IconState.Raining:
                    poisoningIcon.SetActive(false);
                    rainingIcon.SetActive(true);
                    break;
            }
        }

        public void SetWeaponIcon(string itemId)
        {
            // A null or empty id passes a null sprite, which makes WeaponController hide the whole
            // weapon widget.
            if (string.IsNullOrEmpty(itemId))
            {
                weaponController.SetWeaponIcon(null);
                return;
            }

            var sprite = ItemService.GetItemIcon(itemId);
            weaponController.SetWeaponIcon(sprite);
        }

        public void SetWeaponEndurance(int current, int max)
        {
            weaponController.SetWeaponEndurance(current, max);
        }

        public void SetReloadCooldown(float normalizedCooldown)
        {
            weaponController.SetCooldown(normalizedCooldown);
        }

        public void SetBulletIcon(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                weaponController.SetBulletIcon(null);
                return;
            }

            Sprite sprite;
            // This one item id uses the "Icon_Oil" sprite instead of its own item icon.
            if (itemId == "Item_Material_Gasoline_T01")
            {
                sprite = ItemService.GetIcon("Icon_Oil");
            }
            else
            {
                sprite = ItemService.GetItemIcon(itemId);
            }

            weaponController.SetBulletIcon(sprite);
        }

        public void SetBulletCountEmpty()
        {
            weaponController.SetBulletCountEmpty();
        }

        public void SetMagazineInfo(int value, int maxValue)
        {
            weaponController.SetGunBulletCount(value, maxValue);
        }

        public void SetSlingShotBulletCount(int value)
        {
            weaponController.SetSlingShotBulletCount(value);
        }

        public void SetupRoleController(Transform trans, MemberType memberType, bool isMainPlayer)
        {
            rectTrans = (RectTransform)trans;
            // Children are found by name anywhere under the given transform.
            head = SUtils.FindTransformRecurse(trans, "Img_Head").GetComponent<Image>();
            imageRain = SUtils.FindTransformRecurse(trans, "RainyImg").GetComponent<Image>();
            attributes = rectTrans.GetComponent<UIRoleAttribute>();
            // Assigning through the property makes the Health view follow the new type. It has to
            // come after attributes is set on the line above.
            MemberType = memberType;
            _isMainPlayer = isMainPlayer;
            // The main role never shows the rain image.
            if (memberType == MemberType.MainRole)
            {
                imageRain.gameObject.SetActive(false);
            }
        }

        public void SetActive(bool active)
        {
            // SetActive is skipped when the object is already in the requested state.
            if (rectTrans.gameObject.activeSelf != active) rectTrans.gameObject.SetActive(active);
        }

        public void ShowRole(Sprite headImage)
        {
            head.sprite = headImage;
        }

        public void PlayLowEnduranceAnimation()
        {
            weaponController.PlayLowEnduranceAnimation();
        }

        /// <summary>
        /// Each of the four views is shown only if it is listed. Passing {"Hp","Hunger"} hides
        /// Thirsty and Health, which overrides the Cody-only Health rule until the member type is
        /// set again.
        /// </summary>
        public void SetActiveAttributeView(string[] attributeIds)
        {
            foreach (var attr in new string[] { "Hp", "Hunger", "Thirsty", "Health" })
            {
                attributes.GetAttributeView(attr).gameObject.SetActive(attributeIds.Contains(attr));
            }
        }
    }
}
