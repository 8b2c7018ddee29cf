/*
 * A selectable tab option that swaps its base sprite and title colour when selected and passes
 * clicks and UI selection on to callbacks set by its owner.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undying
{
    public class UI_TagOption : MonoBehaviour, ISelectHandler
    {
        [SerializeField] Text text_title;
        [SerializeField] Image img_base;
        [SerializeField] Sprite sp_option;
        [SerializeField] Sprite sp_highLight;

        Action actionClick;
        Action actionSelect;
        string _arg;
        public CraftPlatformData _data;

        public void SetClickAction(Action actClick)
        {
            actionClick = actClick;
        }

        public void SetSlotSelectEvent(Action actSelect)
        {
            actionSelect = actSelect;
        }

        public void SetSelect(bool select)
        {
            img_base.sprite = select ? sp_highLight : sp_option;
            text_title.color = select ? Color.black : Color.white;
        }

        public void SetTitle(string content)
        {
            text_title.text = content;
        }

        public void Event_OnClick()
        {
            actionClick?.Invoke();
        }

        /// <summary>
        /// Fires when the EventSystem selects this object, so keyboard or gamepad navigation
        /// triggers the same callback as a pointer selection; nothing happens if no callback is
        /// set.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            actionSelect?.Invoke();
        }

        public string Arg
        {
            get => _arg;
            set => _arg = value;
        }
    }
}
