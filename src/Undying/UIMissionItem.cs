/*
 * One row in the mission list. It shows a mission's title, tracking mark and main-mission mark,
 * toggles a highlight on select and deselect, and notifies listeners through OnSelectAction.
 * SetupData must run before OnSelect, OnDeselect, SetTrack or IsTracking, because each of them
 * reads Data. Tracking changes go through StorylineSystem.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Undying.Storyline;
using Object = System.Object;

namespace Undying
{
    /// <summary>
    /// 任务列表UI
    /// </summary>
    public class UIMissionItem : MonoBehaviour
    {
        [Header("图片")]
        [SerializeField] private Sprite itemNormalSprite;          // 任务节点背景色
        [SerializeField] private Sprite itemSelectSprite;          // 任务节点背景色
        [SerializeField] private Sprite itemNormalMainMissionMarkSprite;         // 正常的主线任务标记
        [SerializeField] private Sprite itemSelectMainMissionMarkSprite;         // 选中的主线任务标记
        
        [Header("引用")]
        [SerializeField] private Image bgImg;           
        [SerializeField] private Image mainMissionImg;            // 主线任务标记
        [SerializeField] private GameObject trackMark;            // 追踪标记
        [SerializeField] private GameObject titleProgress;        // 标题进度条
        [SerializeField] private Image progressFill;        // 进度条
        [SerializeField] private Text titleText;        // 任务标题
        [SerializeField] private Image img_bg;        // 任务背景色
        [SerializeField] private Image img_highLight;        // 任务节点选中背景色
        
        private RectTransform rectTransform;
        public int Index { get; private set; }
        public MissionTip Data { get; private set; } = null;
        /// <summary>
        /// Reads Data directly, so it throws a NullReferenceException before SetupData has run.
        /// </summary>
        public bool IsTracking => Data.IsTracked;

        /// <summary>
        /// Recreated in Awake, so listeners have to be added after Awake or they are discarded.
        /// </summary>
        public MissionItemSelectEvent OnSelectAction = null;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            OnSelectAction = new MissionItemSelectEvent();
        }

        // 设置任务数据
        public void SetupData(MissionTip data, int index)
        {
            Data = data;
            Index = index;
            // Titles of TrackTipConfig missions are shown as they are. All other titles are
            // treated as translation terms.
            titleText.text =
                Data.Config is TrackTipConfig ? Data.TitleTerm : Language.GetTheTranslation(Data.TitleTerm);
            trackMark.SetActive(data.IsTracked);
            // The main-mission mark is shown here only for main missions; OnSelect and OnDeselect
            // only act when the mission is a main mission.
            mainMissionImg.gameObject.SetActive(data.IsMainMission);
        }
        
        /// <summary>
        /// 选中任务
        /// </summary>
        public void OnSelect()
        {
            if(Data.IsMainMission)
            {
                // Selecting enlarges the mark to 560x120. OnDeselect restores 500x80 and the
                // normal sprite.
                mainMissionImg.rectTransform.sizeDelta = new Vector2(560,120);
                mainMissionImg.sprite = itemSelectMainMissionMarkSprite;
            }
            img_highLight.enabled = true;
            // Raised after the highlight is enabled, so listeners see this row already in its
            // selected state.
            OnSelectAction?.Invoke(this);
        }

        public void OnDeselect()
        {
            img_highLight.enabled = false;
            if(Data.IsMainMission)
            {
                mainMissionImg.rectTransform.sizeDelta = new Vector2(500,80);
                mainMissionImg.sprite = itemNormalMainMissionMarkSprite;
            }
        }

        public void SetTrack(bool isTracked)
        {
            // Untracking sends null rather than this mission. The mark is then set locally from
            // isTracked, whatever that call does.
            StorylineSystem.Instance.TrackMission(isTracked ? Data : null);
            trackMark.SetActive(isTracked);
        }
    }

    public class MissionItemSelectEvent : UnityEvent<UIMissionItem>
    {
    }
}
