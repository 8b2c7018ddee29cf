/*
 * Shows one boat item requirement as two stacked sliders. progressSlider holds what has already
 * been delivered, and preGrowSlider adds the amount about to be given. Count labels sit at each
 * slider's fill height above textStartPos. SetupSample must run before SetUpRequirement, because
 * the second uses the stored requirement to scale its values.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying.Actor;
using UnityEngine.EventSystems;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    public class UIRequirementPart : MonoBehaviour
    {
        [SerializeField] private UIItemSlot requirementSlot;
        [SerializeField] private UIItemSlot sampleSlot;
        [SerializeField] private Slider progressSlider;
        [SerializeField] private Slider preGrowSlider;
        [SerializeField] private Text currValueText;
        [SerializeField] private Text addValueText;
        [SerializeField] private Text restValueText;
        [SerializeField] private RectTransform textStartPos;

        private BoatItemRequirement boatItemRequirement;
        private float sliderHeight;

        private void Awake()
        {
            // The slider height is read once in Awake and used to turn fill fractions into label
            // offsets.
            sliderHeight = progressSlider.GetComponent<RectTransform>().rect.height;
        }

        public string RequirementItemId
        {
            get { return requirementSlot.itemInfo.itemId; }
        }

        public void SetupSample(BoatItemRequirement boatItemRequirement)
        {
            this.boatItemRequirement = boatItemRequirement;

            sampleSlot.RefreshWithItemInfo(boatItemRequirement.item);

            // The fill is the delivered share. With currCount 3 of item.count 10, the value is 0.3
            // and the label sits 0.3 × sliderHeight above textStartPos.
            progressSlider.value = (float)boatItemRequirement.currCount / boatItemRequirement.item.count;
            currValueText.rectTransform.anchoredPosition = new Vector2(0,sliderHeight * progressSlider.value) + textStartPos.anchoredPosition;
            // A zero count shows an empty label instead of "0", and the same applies to the add
            // and rest labels below.
            currValueText.text = boatItemRequirement.currCount == 0 ? "" : boatItemRequirement.currCount.ToString();
        }

        public void SetUpRequirement(ItemInfo item)
        {
            requirementSlot.RefreshWithItemInfo(item);

            float addPercent = (float)item.count / boatItemRequirement.item.count;
            // The preview stacks on top of the current progress. For example, 0.3 plus 2 of 10
            // gives 0.5.
            preGrowSlider.value = progressSlider.value + addPercent;

            addValueText.rectTransform.anchoredPosition = new Vector2(0, sliderHeight * preGrowSlider.value) + textStartPos.anchoredPosition;
            addValueText.text = item.count == 0 ? "" : item.count.ToString();

            // The remaining count subtracts the offered count from NeedCount, not from the slider
            // values.
            var restCount = boatItemRequirement.NeedCount - item.count; 
            restValueText.text = restCount == 0 ? "" : restCount.ToString();
        }


        public void AddTriggerEntryToRequirementSlot(EventTrigger.Entry entry)
        {
            // Entries are added and never removed, so each call adds another handler to the slot's
            // EventTrigger.
            requirementSlot.GetComponent<EventTrigger>().triggers.Add(entry);
        }

        public void Clear()
        {
            // Clear empties both slots and all three labels and zeroes both sliders, but it keeps
            // the stored boatItemRequirement.
            requirementSlot.RefreshWithItemInfo(ItemInfo.Null);
            sampleSlot.RefreshWithItemInfo(ItemInfo.Null);

            progressSlider.value = 0;
            preGrowSlider.value = 0;
             
            currValueText.text = "";
            addValueText.text = "";
            restValueText.text = "";

        }
    }
}
