/*
 * Shows one mission tip: a title, a description, and optionally a progress counter and an
 * hours:minutes countdown. FixedUpdate polls the countdown service and the tip's counter, and
 * rebuilds the description only when the shown hours, minutes or counter value changes. A rebuild
 * grows the description box into the space of hidden rows and fills in the <Remainder> token. It
 * then cuts the text to what fits, adds an ellipsis and keeps <color> tags paired. MissionTip must
 * be set through SetMissionTip before FixedUpdate runs, since the refresh methods read it
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Undying.Service;
using Undying.Storyline;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class MissionTipItem : TipItemBase
    {
        private StringBuilder _desStringBuilder;

        /// <summary>
        /// Matches an opening color tag, with the colour value captured lazily up to the first
        /// '&gt;'.
        /// </summary>
        private string richStart = "<color=(.*?)>";

        private string richEnd = "</color>";

        /// <summary>
        /// Keys are positions in the text after closing tags are removed and before opening tags
        /// are removed.
        /// </summary>
        private Dictionary<int, string> startRichMatchGroup = new Dictionary<int, string>();

        /// <summary>
        /// Keys are positions in the untouched text, with opening tags still present.
        /// </summary>
        private Dictionary<int, string> endRichMatchGroup = new Dictionary<int, string>();

        public ConfigBasedMissionTip MissionTip { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            _desStringBuilder = new StringBuilder();
        }

        private int _hoursCache;

        private int _minutesCache;

        private int missionTipCounterCache;

        private bool needEllipsis;

        private void OnEnable()
        {
            // Resetting to zero makes the next FixedUpdate rebuild the text whenever the remaining
            // time is at least one minute.
            _hoursCache = 0;
            _minutesCache = 0;
        }

        private void FixedUpdate()
        {
            RefreshCountdown();
            RefreshCounter();
        }

        public void SetMissionTip(ConfigBasedMissionTip tip)
        {
            MissionTip = tip;
            titleText.gameObject.SetActive(value: true);
            descriptionText.gameObject.SetActive(value: true);
            if (titleText != null)
            {
                // Track configs carry display text directly, while other configs hold a term that
                // goes through Language translation.
                titleText.text = ((MissionTip.Config is TrackTipConfig) ? MissionTip.TitleTerm : Language.GetTheTranslation(MissionTip.TitleTerm));
            }

            RefreshCountdown();
            RefreshCounter();
            RefreshDescriptionText();
        }

        protected override void RefreshDescriptionText()
        {
            _desStringBuilder.Clear();
            if (descriptionText != null)
            {
                // The base height is 120. Each hidden counter or countdown row adds its own
                // height, so the description expands into the freed space.
                float descriptionHeight = 120f;
                if (MissionTip.AppendCounter)
                {
                    CounterText.text = $"{MissionTip.CounterValue}/{MissionTip.CounterMaxValue}";
                    CounterText.gameObject.SetActive(value: true);
                }
                else
                {
                    CounterText.gameObject.SetActive(value: false);
                    descriptionHeight += CounterText.rectTransform.sizeDelta.y;
                }

                if (MissionTip.AppendCountdown)
                {
                    CountDownText.text = GetTimeString(_hoursCache, _minutesCache);
                    CountDownText.gameObject.SetActive(value: true);
                }
                else
                {
                    CountDownText.gameObject.SetActive(value: false);
                    descriptionHeight += CountDownText.rectTransform.sizeDelta.y;
                }

                // The size is only assigned when it differs, which avoids a layout change on every
                // rebuild.
                if (descriptionText.rectTransform.sizeDelta.y != descriptionHeight)
                {
                    descriptionText.rectTransform.sizeDelta =
                        new Vector2(descriptionText.rectTransform.sizeDelta.x, descriptionHeight);
                }

                descriptionText.text = ((MissionTip.Config is TrackTipConfig) ? MissionTip.DescriptionTerm : Language.GetTheTranslation(MissionTip.DescriptionTerm));

                // The order matters: the translated text must be in descriptionText before
                // ShowRemainder and SetTextWithEllipsis, because both read the component's current
                // text.
                ShowRemainder();
                _desStringBuilder.Append(SetTextWithEllipsis(descriptionText));
                descriptionText.text = _desStringBuilder.ToString();
            }
        }

        protected override void OnClick()
        {
            if (MissionTip != null && UIService.CheckCanOpenBag())
            {
                // Opens the map dialog on the mini map for this tip, but only while UIService
                // allows the bag to open.
                GameUI.Instance.Dialog.Show("Dialog_2MapControl").SendData(UIMapControlType.MiniMap, MissionTip);
            }
        }

        private void RefreshCountdown()
        {
            int remainSeconds = CountdownService.GetCountdownRemainTime(MissionTip.CountdownKey);
            // A negative remaining time is clamped to zero, so the countdown shows 00:00.
            if (remainSeconds < 0)
            {
                remainSeconds = 0;
            }

            int hours = remainSeconds / 3600;
            // Example: 3725 seconds gives 1 hour and (3725 % 3600) / 60 = 2 minutes.
            int minutes = (remainSeconds % 3600) / 60;
            if (hours != _hoursCache || minutes != _minutesCache)
            {
                _hoursCache = hours;
                _minutesCache = minutes;
                RefreshDescriptionText();
            }
        }

        private void RefreshCounter()
        {
            // The cache is updated after the rebuild. A tip without a counter never triggers a
            // rebuild here.
            if (MissionTip.AppendCounter && MissionTip.CounterValue != missionTipCounterCache)
            {
                RefreshDescriptionText();
                missionTipCounterCache = MissionTip.CounterValue;
            }
        }

        private string GetTimeString(int hour, int minute)
        {
            string color = string.Empty;
            // At one hour or more the text is green. Below that it alternates red on even minutes
            // and black on odd ones, for example 0:07 shows "(00:07)" in black.
            if (hour >= 1)
            {
                color = "#00FF00";
            }
            else if (minute % 2 == 0)
            {
                color = "#FF0000";
            }
            else
            {
                color = "#000000";
            }

            return $"<color={color}>({hour:D2}:{minute:D2})</color>";
        }

        /// <summary>
        /// Writes the current track's title and description straight into the text fields, without
        /// the ellipsis and tag handling.
        /// </summary>
        public void RefreshTrack()
        {
            if (TrackProgressSystem.CurrentTrack != null)
            {
                titleText.text = TrackProgressSystem.CurrentTrack.GetTrackTitle();
            }

            if (TrackProgressSystem.CurrentTrack != null)
            {
                descriptionText.text = TrackProgressSystem.CurrentTrack.GetTrackDescription();
            }
        }

        public string SetTextWithEllipsis(Text textComponent)
        {
            startRichMatchGroup.Clear();
            endRichMatchGroup.Clear();
            string originalText = textComponent.text;
            // Closing tags are removed first, so their recorded indices refer to the original
            // text. Opening tags are removed next, at indices in the text that no longer has
            // closing tags.
            originalText = Regex.Replace(originalText, richEnd, delegate(Match m)
            {
                endRichMatchGroup.Add(m.Index, m.Value);
                return "";
            });
            originalText = Regex.Replace(originalText, richStart, delegate(Match m)
            {
                startRichMatchGroup.Add(m.Index, m.Value);
                return "";
            });
            textComponent.text = originalText;
            TextGenerator textGenerator = new TextGenerator();
            RectTransform rectTransform = textComponent.GetComponent<RectTransform>();
            TextGenerationSettings generationSettings = textComponent.GetGenerationSettings(rectTransform.rect.size);
            // The generator is laid out with the component's own settings at its rect size, and
            // characterCountVisible gives how many stripped characters fit.
            textGenerator.Populate(textComponent.text, generationSettings);
            int characterCountVisible = textGenerator.characterCountVisible;
            int length = originalText.Length;
            this.needEllipsis = (length > characterCountVisible);
            int insertedStartTagLength = 0;
            int insertedEndTagLength = 0;
            if (this.needEllipsis)
            {
                // One character is left out to make room for the ellipsis. Example:
                // "<color=#F00>ab</color>cd" strips to "abcd". With 3 visible characters it is cut
                // to "ab", the opening tag goes back at 0, the closing tag at 14 (14 < 3 + 0 + 12)
                // and "…" is added, giving "<color=#F00>ab</color>…".
                originalText = textComponent.text.Substring(0, Math.Max(0, characterCountVisible - 1));
            }

            int restoredStartTagCount = 0;
            int restoredEndTagCount = 0;
            if (startRichMatchGroup.Count > 0)
            {
                foreach (KeyValuePair<int, string> startRichMatch in startRichMatchGroup)
                {
                    int startTagIndex = startRichMatch.Key;
                    string startTag = startRichMatch.Value;
                    // An opening tag is only put back if it falls inside the visible part.
                    // restoredStartTagCount counts how many were restored, so only that many
                    // closing tags are added.
                    if (startTagIndex < characterCountVisible + insertedStartTagLength && startTagIndex != originalText.Length)
                    {
                        originalText = originalText.Insert(startTagIndex, startTag);
                        insertedStartTagLength += startTag.Length;
                        restoredStartTagCount++;
                    }
                }

                foreach (KeyValuePair<int, string> endRichMatch in endRichMatchGroup)
                {
                    if (restoredEndTagCount >= restoredStartTagCount)
                    {
                        break;
                    }

                    int precedingStartTagLength = 0;
                    int index = endRichMatch.Key;
                    string endTag = endRichMatch.Value;
                    // Adds up the lengths of opening tags that come before this closing tag,
                    // because closing-tag indices were recorded while those tags were still in the
                    // text.
                    foreach (KeyValuePair<int, string> item in System.Linq.Enumerable.Where(startRichMatchGroup, (KeyValuePair<int, string> m) => m.Key < index))
                    {
                        precedingStartTagLength += item.Value.Length;
                    }
                    if (index < characterCountVisible + insertedEndTagLength + precedingStartTagLength)
                    {
                        originalText = originalText.Insert(index, endTag);
                        insertedEndTagLength += endTag.Length;
                    }
                    else
                    {
                        // A closing tag that falls past the cut text goes at the very end. When
                        // the text was cut, one more trailing character is removed first.
                        if (needEllipsis)
                        {
                            originalText = originalText.Remove(originalText.Length - 1);
                        }
                        originalText = originalText.Insert(originalText.Length, endTag);
                    }

                    restoredEndTagCount++;
                }
            }

            if (this.needEllipsis)
            {
                originalText += "…";
            }

            return originalText;
        }
    }
}
