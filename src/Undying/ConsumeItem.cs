/*
 * A UI row that shows a consumable's sprite, name and count string. Each setter writes straight
 * into its serialized Image or Text reference, so all three must be assigned in the inspector.
 */
namespace Undying {
    using UnityEngine;
    using UnityEngine.UI;

    public class ConsumeItem : MonoBehaviour {
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Text countText;

        public void SetIcon(Sprite spr) {
            this.icon.sprite = spr;
        }

        public void SetName(string name) {
            this.nameText.text = name;
        }

        public void SetCountText(string countStr) {
            this.countText.text = countStr;
        }
    }
}
