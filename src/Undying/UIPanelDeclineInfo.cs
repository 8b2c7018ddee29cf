using System;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// One affliction card in the selection dialog; it holds the info it shows and reports clicks
    /// by its index.
    /// </summary>
    public class UIPanelDeclineInfo : MonoBehaviour
    {
        [SerializeField] private Image image_frame;
        [SerializeField] private Image image_mask;

        [SerializeField] private Text text_title;
        [SerializeField] private Text text_type;
        [SerializeField] private Text text_debuff;
        [SerializeField] private Image image_debuff;
        [SerializeField] private Image image_debuffBG;

        [SerializeField] private Sprite[] sprite_Character;
        [SerializeField] private Image image_Character;
        
        private Action<int> clickAction;
        private int _index;
        public SymptomIconInfo GetDeclineInfo => _declineInfo;
        private SymptomIconInfo _declineInfo;
        public void SetInfo(SymptomIconInfo declineInfo){
            text_title.text = declineInfo._name;
            
            // Any category other than General or Mad falls back to the Will label.
            string categoryTranslationKey = declineInfo.categoryType == SymptomCategoryType.General.ToString() ? "UI/BuffType_General" : declineInfo.categoryType == SymptomCategoryType.Mad.ToString() ? "UI/BuffType_Mad" : "UI/BuffType_Will";
            text_type.text = Language.GetTheTranslation(categoryTranslationKey);
            
            text_debuff.text = declineInfo.symptom_description;
            image_debuff.sprite = declineInfo.symptom_image;
            // The info is kept so the dialog can read the chosen symptom key on confirm.
            _declineInfo = declineInfo;
        }

        public void OnSelect(bool enable){
            if (enable){
                // Moving to the last sibling draws the selected card on top of overlapping cards.
                transform.SetAsLastSibling();
                // sprite_Character needs at least two sprites: index 0 is used for selected and
                // index 1 for unselected.
                image_Character.sprite = sprite_Character[0];                
                image_mask.enabled = false;
                image_frame.enabled = true;

            } else{
                image_Character.sprite = sprite_Character[1];
                image_mask.enabled = true;
                image_frame.enabled = false;
            }
        }

        /// <summary>
        /// Does nothing until SetClickAction has been called.
        /// </summary>
        public void EventTrigger_OnClick(){
            clickAction?.Invoke(_index);
        }

        public void SetClickAction(Action<int> action, int index){
            clickAction = action;
            _index = index;
        }
    }
}
