/*
 * Displays one selectable symptom card with a normal and a highlighted variant, both filled from
 * the same SymptomIconInfo. The dialog drives it through SetHighLight, SetPick, SetInfo and
 * RegistryClickAction. Clicks call back with the index stored at registration.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    public class UISymptomSelectIcon : MonoBehaviour
    {
        [SerializeField] GameObject root_HighLight;
        [SerializeField] GameObject root_Normal;
        [SerializeField] Image image_highlight;
        [SerializeField] Image image_nomal;
        [SerializeField] Sprite[] sprite_highlight;
        [SerializeField] Sprite[] sprite_normal;

        [SerializeField] protected Text text_nameN;
        [SerializeField] protected Text text_timeN;
        [SerializeField] Text text_countN;
        [SerializeField] Text text_typeN;
        [SerializeField] protected Text text_nameH;
        [SerializeField] protected Text text_timeH;
        [SerializeField] Text text_countH;
        [SerializeField] Text text_typeH;
        [SerializeField] Image image_leftArrow, image_rightArrow;
        [SerializeField] protected Image image_IconN;
        [SerializeField] protected Image image_IconH;
        /// <summary>
        /// Set only through SetPick, and read by the dialog to choose the pick or unpick button
        /// label.
        /// </summary>
        public bool Picked;
        private Action<int> OnSelectEvent;
        private int _index;

        private SymptomIconInfo _info;
        public SymptomIconInfo GetSymptomInfo { get { return _info; } }
        public Sprite GetIconSprite { get { return image_IconN.sprite; } }

        /// <summary>
        /// The arrows appear only while highlighted; switching to normal always hides both of them.
        /// </summary>
        public void SetHighLight(bool highlight, AvailableSelectDirection dir = AvailableSelectDirection.None)
        {
            root_HighLight.SetActive(highlight);
            root_Normal.SetActive(!highlight);

            if (highlight)
            {
                switch (dir)
                {
                    case AvailableSelectDirection.None:
                        image_leftArrow.enabled = image_rightArrow.enabled = false;
                        break;
                    case AvailableSelectDirection.Left:
                        image_leftArrow.enabled = true;
                        image_rightArrow.enabled = false;
                        break;
                    case AvailableSelectDirection.Right:
                        image_leftArrow.enabled = false;
                        image_rightArrow.enabled = true;
                        break;
                    case AvailableSelectDirection.Both:
                        image_leftArrow.enabled = image_rightArrow.enabled = true;
                        break;
                }
            }
            else
            {
                image_leftArrow.enabled = image_rightArrow.enabled = false;
            }
        }

        /// <summary>
        /// Index 1 selects the picked background and index 0 the unpicked one, in both the
        /// highlight and normal sprite arrays.
        /// </summary>
        public void SetPick(bool select)
        {
            int index = select ? 1 : 0;
            image_highlight.sprite = sprite_highlight[index];
            image_nomal.sprite = sprite_normal[index];

            Picked = select;
        }

        /// <summary>
        /// The normal and highlighted texts and images get identical values, so switching the
        /// highlight changes only the frame around the card.
        /// </summary>
        public void SetInfo(SymptomIconInfo iconInfo)
        {
            image_IconN.sprite = image_IconH.sprite = iconInfo.symptom_image;
            text_nameN.text = text_nameH.text = iconInfo._name;
            int _time = iconInfo.symptomDuration;
            // Same formatting as the dialog's info panel: whole hours from seconds by integer
            // division, or the UI/Duration text when the value is 0 or less.
            text_timeH.text = text_timeN.text = _time <= 0 ? Language.GetTheTranslation("UI/Duration") : (_time / 3600).ToString() + Language.GetTheTranslation("UI_Hour");
            string symType = iconInfo.categoryType == SymptomCategoryType.General.ToString() ?
                "UI/BuffType_General" : iconInfo.categoryType == SymptomCategoryType.Mad.ToString() ?
                "UI/BuffType_Mad" : "UI/BuffType_Will";
            text_typeN.text = text_typeH.text = Language.GetTheTranslation(symType);
            // Cleared first so a reused icon does not keep an immunity count from earlier data
            // when the buff is gone.
            text_countH.text = text_countN.text = null;

            if (AnlingService.GetBuff("SymptomImmunity")!=null)
            {
                //剩余免疫次数
                var immuSourCount = iconInfo.immuLastCount >= 0 ? iconInfo.immuLastCount.ToString() : "???";
                string immuCountStr = "[" + string.Format(Language.GetTheTranslation("UI/Immunity"), immuSourCount) + "]";
                text_countH.text = text_countN.text = immuCountStr;
            }
       
            _info = iconInfo;
        }
        /// <summary>
        /// Passing null and -1, as ReturnIcon does, detaches the icon from its previous list.
        /// </summary>
        public void RegistryClickAction(Action<int> selectEvent, int index)
        {
            OnSelectEvent = selectEvent;
            _index = index;
        }
        /// <summary>
        /// Invokes the registered action with the stored index, and does nothing when no action is
        /// set.
        /// </summary>
        public void EventTrigger_OnClick()
        {
            OnSelectEvent?.Invoke(_index);
        }
    }
}
