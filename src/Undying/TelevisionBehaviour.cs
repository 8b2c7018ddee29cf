/*
 * Builds a list of news titles each time the television is used and plays one of them as a bubble
 * talk. Titles come from three sources in order: the configured day-range entries, rain forecasts,
 * and the electricity entries, which are added only under infinite power. currentIndex steps
 * through the rebuilt list and wraps to the start, so repeated use cycles the news. Separately,
 * Update keeps the particle object on whenever the power source can supply power and off
 * otherwise.
 */
using System;
using System.Collections.Generic;
using Undying.Actor;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class TelevisionBehaviour : MonoActorBehaviour<TelevisionActorInfo>, IInteractTarget
    {
        [Serializable]
        public class TelevisionDayInfo
        {
            /// <summary>
            /// x is the first day and y is the last day of the range. Both ends count, so a range
            /// of (3, 5) matches days 3, 4 and 5.
            /// </summary>
            public Vector2 dayRange;//外部配置利用的天数范围
            public string yarnTitle;//对应的资料标题键值
        }

        [SerializeField] private HomePowerSource powerSource;
        private TelevisionActorInfo televisionInfo;
        [SerializeField] private TelevisionDayInfo[] dayInfos;
        [SerializeField] private int _predictionDays;
        [SerializeField] private TelevisionDayInfo[] electInfos;
        private List<string> list_title = new List<string>();
        [SerializeField] private GameObject particle;
        /// <summary>
        /// Index of the next title to play. It is reset to 0 on Bind and wraps within the rebuilt
        /// list.
        /// </summary>
        private int currentIndex;

        public override void Bind(TelevisionActorInfo actor)
        {
            this.televisionInfo = actor;
            InitTelevision();
        }

        public override TelevisionActorInfo Get_NewActor()
        {
            return new TelevisionActorInfo
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                needPower = true
            };
        }

        /// <summary>
        /// 初始化电视机
        /// </summary>
        private void InitTelevision()
        {
            currentIndex = 0;
        }

        public void OnInteract()
        {
            //根据天数范围生成对应数据
            GetAvalaibleInfos();

            if (list_title.Count == 0)
            {
                return;
            }

            // The list is rebuilt on every use and can shrink between uses, so an index left over
            // from a longer list is pulled back to 0.
            if (currentIndex >= list_title.Count)
            {
                currentIndex = 0;
            }

            string title = list_title[currentIndex];
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.TelevisionNews, title);
            // The index moves on after playing. With 3 titles and index 2, the third title plays,
            // nextIndex is 3, and the index wraps to 0.
            int nextIndex = currentIndex + 1;
            currentIndex = ((nextIndex < (list_title.Count)) ? nextIndex : 0);
        }

        private void GetAvalaibleInfos()
        {
            // Cleared first so titles from earlier calls never pile up.
            list_title.Clear();

            int day = TimeService.GetCurrentDay();
            for (int i = 0; i < dayInfos.Length; i++)
            {
                float min = dayInfos[i].dayRange.x;
                float max = dayInfos[i].dayRange.y;
                if (day >= min && day <= max)
                {
                    // Replace strips every occurrence of "TVNews_" in the configured title, not
                    // only a leading one, before the title is passed to the dialogue service.
                    string title = dayInfos[i].yarnTitle.Replace("TVNews_", string.Empty);
                    list_title.Add(title);
                }
            }


            int willRain100 = (int)WeatherService.WillRainOnDay(1f);
            // Number of days from today until the day WillRainOnDay returns for full rain chance.
            // Zero or a negative value adds no rain title.
            int intervalDay = willRain100 - day;
            Debug.LogFormat("Next Rain 100% On Day: {0}, inter:{1}", willRain100, intervalDay);
            // A gap of exactly one day picks the "Near" variant. A gap from 2 up to
            // _predictionDays picks the plain one. For example, day 4, rain on day 7 and
            // _predictionDays 5 give a gap of 3, which adds "Rain_High".
            if (intervalDay == 1)
            {
                list_title.Add("Rain_High_Near");
            }
            else if (intervalDay > 1 && intervalDay <= _predictionDays)
            {
                list_title.Add("Rain_High");
            }

            // The half-chance forecast is checked separately from the full-chance one, so both a
            // High and a Low title can be added on the same day.
            int willRain50 = (int)WeatherService.WillRainOnDay(0.5f);
            intervalDay = willRain50 - day;
            Debug.LogFormat("Next Rain 50% On Day: {0}, inter:{1}", willRain50, intervalDay);
            if (intervalDay == 1)
            {
                list_title.Add("Rain_Low_Near");
            }
            else if (intervalDay > 1 && intervalDay <= _predictionDays)
            {
                list_title.Add("Rain_Low");
            }

            //如果是无限电力状态则直接按照加载电力情报
            if (!ElectricityService.InfinitePower) { return; }

            for (int i = 0; i < electInfos.Length; i++)
            {
                float min = electInfos[i].dayRange.x;
                float max = electInfos[i].dayRange.y;
                if (day >= min && day <= max)
                {
                    string title = electInfos[i].yarnTitle.Replace("TVNews_", string.Empty);
                    list_title.Add(title);
                }
            }

        }

        public bool Available => true;
        public float InteractDistance { get => 10; }
        public int Priority
        {
            get => 0;
        }

        public string GetDialogTitle()
        {
            return Language.GetTheTranslation("Interact_TV_Title");
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public bool IsOn
        {
            // Being on depends only on whether the power source can supply power right now.
            get => HasPower;
        }

        public bool HasPower
        {
            get => powerSource != null && powerSource.CanProvidePower;
        }

        public void Toggle()
        {
            // Only flips the needPower flag stored in the actor info. IsOn and the particle read
            // the power source, not this flag.
            televisionInfo.needPower = !televisionInfo.needPower;
        }
        public string TurnOnInteractId { get => "InteractData_Common_TurnOn"; }
        public string TurnOffInteractId { get => "InteractData_Common_TurnOff"; }

        private void Update()
        {
            // SetActive is called only when the state differs, so an unchanged state costs nothing
            // each frame.
            if (particle.activeSelf != IsOn)
            {
                particle.SetActive(IsOn);
            }
        }

    }
}
