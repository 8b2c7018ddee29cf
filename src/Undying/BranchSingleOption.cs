/*
 * Drives one selectable branch option in a dialogue choice list. It shows text and an optional
 * atlas icon, and switches between a collapsed normal state and an expanded highlighted state. It
 * also holds an index and a callback for the caller, and reaches neighbouring options through the
 * Toggle's navigation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class BranchSingleOption : MonoBehaviour
    {
        
        [SerializeField]
        private RectTransform rectTrans;
        [SerializeField]
        private Text mainText;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text subText;
        [SerializeField]
        private Transform subRoot;
        [SerializeField]
        private Toggle toggle;

        [SerializeField]
        private Color normalColor;
        
        [SerializeField]
        private Color hightLightColor;

        private int index;

        private string title;

        private UnityEngine.Events.UnityAction callBack;

        private void Awake()
        {
            // Replaces the serialized toggle with the Toggle on this GameObject, so one must be
            // attached before isOn, SetOn, GetDown or GetUp are used.
            toggle = GetComponent<Toggle>();
        }

        public void SetIndex(int _index)
        {
            index = _index;
        }

        public void SetText(string content)
        {
            mainText.text = content;
            subText.text = content;
            // Starts collapsed, and only SetOn(true) shows the sub text again.
            subRoot.gameObject.SetActive(false);
        }

        public bool isOn => toggle.isOn;

        public void SetOn(bool enable)
        {
            toggle.isOn = enable;
            subRoot.gameObject.SetActive(enable);
            // On gives highlight colour and a 200 by 80 size, while off gives normal colour and
            // 200 by 40.
            mainText.color = enable ? hightLightColor : normalColor;
            var _ = rectTrans.rect;
            rectTrans.sizeDelta = new Vector2(200, enable ? 80 : 40);
        }

        public void SetCallBack(string _title,UnityEngine.Events.UnityAction _callBack)
        {
            title = _title;
            callBack = _callBack;
        }

        public void CallCallBack()
        {
            // SetCallBack must run first, because a null callBack makes Invoke throw.
            callBack.Invoke();
        }

        public void SetIcon(string iconId = null)
        {
            // A null or empty iconId hides the icon instead of loading.
            if(!string.IsNullOrEmpty(iconId))
            {
                // The id is appended to the sprite name, so iconId "3" gives
                // sprite_YarnConversation_BranchOption_3 inside the atlas.
                var path = $"Dialog_YarnConversation/Dialog_YarnConversation.spriteatlas[sprite_YarnConversation_BranchOption_{iconId}]";
                var sprite = SF.PureSingleton<SF.SAssetsManager>.Instance.LoadAsset<Sprite>(path).WaitForCompletion();
                icon.sprite = sprite;
                icon.gameObject.SetActive(true);
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
        }

        public BranchSingleOption GetDown
        {
            get
            {
                var down = toggle.FindSelectableOnDown();
                // Returns null when navigation finds nothing or the neighbour is inactive, and
                // also when it lacks this component.
                if (down != null && down.isActiveAndEnabled)
                {
                    return down.GetComponent<BranchSingleOption>();
                }

                return null;
            }
        }

        public BranchSingleOption GetUp
        {
            get
            {
                var up = toggle.FindSelectableOnUp();
                if (up != null && up.isActiveAndEnabled)
                {
                    return up.GetComponent<BranchSingleOption>();
                }

                return null;
            }
        }

        /// <summary>
        /// Stays 0 until SetIndex is called.
        /// </summary>
        public int GetIndex => index;
    }
}
