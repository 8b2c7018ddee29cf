/*
 * Keeps a short list of mission tip items in step with the storyline system's sorted active tips,
 * showing at most the first three. Items come from a fixed pool filled from the serialized list in
 * OnAwake. They move between three parents: the active root for the visible list, the finished
 * root for tips that drop out from the center, and the inactive root while pooled. Game events
 * drive four refresh paths. Each one reads SortedActiveMissionTips, takes missing items from the
 * pool and forces a layout rebuild. The three later paths also close items whose tips ended or
 * fell past the third slot.
 */
namespace Undying
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Undying.GameCharacter;
    using Undying.Service;
    using Undying.Storyline;
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;

    public class HUD_MissionTip : HUDBase
    {
        [SerializeField]
        private Transform center;
        [FormerlySerializedAs("UI_MissionItems")]
        [SerializeField]
        private List<MissionTipItem> missionItems;
        [SerializeField]
        private MissionTipItem UI_CenterMissionTip;

        [SerializeField]
        private TrackProgressSystem trackProgressSystem;
        [SerializeField]
        private StorylineSystem storylineSystem;
        [FormerlySerializedAs("activeMissionItemRoot")]
        [SerializeField]
        private RectTransform activeTipItemRoot;

        [FormerlySerializedAs("finishedMissionItemRoot")]
        [SerializeField]
        private RectTransform finishedTipItemRoot;

        [SerializeField]
        private RectTransform inactiveMissionItemRoot;
        [SerializeField]
        private VerticalLayoutGroup verticalLayoutGroup;
        /// <summary>
        /// The item currently showing a TrackTipConfig tip. Bag and skill events refresh it, and
        /// ReturnToPool clears it when that item goes back to the pool.
        /// </summary>
        [SerializeField]
        private MissionTipItem trackTipItem;
        List<MissionTipItem> list_Dropping = new List<MissionTipItem>();
        Coroutine _rebuildLayoutCoroutine;

        /// <summary>
        /// Items in the visible list, including ones still playing a close animation. They leave
        /// the list only in close callbacks or in direct ReturnToPool paths.
        /// </summary>
        readonly List<MissionTipItem> _activeMissionUIs = new List<MissionTipItem>();
        /// <summary>
        /// Items playing a finished tip out from the center, kept here so a Recover state can
        /// reclaim them.
        /// </summary>
        readonly List<MissionTipItem> _activeFinishedMissionUIs = new List<MissionTipItem>();
        readonly Stack<MissionTipItem> _missionUIPool = new Stack<MissionTipItem>();

        bool needRefreshTrackItem;

        protected override void OnAwake()
        {
            // The pool starts with exactly the serialized items.
            foreach (var missionTipUI in missionItems)
            {
                _missionUIPool.Push(missionTipUI);
            }

            // Each registration here has a matching UnRegister in OnDestroy, so add new ones in
            // both places.
            EventService.Register("GameStateChange", OnGameStateChanged);
            EventService.Register("MissionStateChanged", OnMissionStateChanged);
            EventService.Register("CounterValueChanged", OnCounterValueChanged);
            EventService.Register("TrackingChanged", OnTrackingChanged);
            EventService.Register("Bag_Change", OnBagChanged);

            EventService.Register("SkillConditionChanged", OnSkillConditionChanged);
            EventService.Register("CloseMissionTip", OnMisstipHudClosed);
            EventService.Register(GameEvents.FirstEnterLevelNormal, OnFirstEnterLevelNormalState);
        }

        private void OnFirstEnterLevelNormalState(object[] args)
        {
            FirstRefreshMissionTip();
        }

        private void OnDestroy()
        {
            EventService.UnRegister("GameStateChange", OnGameStateChanged);
            EventService.UnRegister("MissionStateChanged", OnMissionStateChanged);
            EventService.UnRegister("CounterValueChanged", OnCounterValueChanged);
            EventService.UnRegister("TrackingChanged", OnTrackingChanged);
            EventService.UnRegister("Bag_Change", OnBagChanged);
            EventService.UnRegister("SkillConditionChanged", OnSkillConditionChanged);
            EventService.UnRegister("CloseMissionTip", OnMisstipHudClosed);
            EventService.UnRegister(GameEvents.FirstEnterLevelNormal, OnFirstEnterLevelNormalState);
        }

        private void OnGameStateChanged(object[] args)
        {
            // Only the state name in args[1] is compared; args[0] is read but not used.
            var state = args[0]; //e.g.: GsInLevelNormal
            var stateName = (string)args[1];

            // Entering Recover returns every visible and center item to the pool at once, with no
            // animation. Walking backwards keeps the RemoveAt indices valid.
            if (stateName == GameState.Recover.ToString())
            {
                for (int i = _activeMissionUIs.Count - 1; i >= 0; i--)
                {
                    MissionTipItem ui = _activeMissionUIs[i];
                    ReturnToPool(ui);
                    _activeMissionUIs.RemoveAt(i);
                }
                for (int i = _activeFinishedMissionUIs.Count - 1; i >= 0; i--)
                {
                    MissionTipItem ui = _activeFinishedMissionUIs[i];
                    ReturnToPool(ui);
                    _activeFinishedMissionUIs.RemoveAt(i);
                }
            }
        }

        private void OnMissionStateChanged(object[] args)
        {
            // Mission changes outside normal in-level play are ignored. Counter changes below
            // refresh regardless of state.
            if (GameStateService.CurrentGameState != GameState.InLevelNormal)
            {
                return;
            }
            RefreshMissionTip();
        }

        private void OnMisstipHudClosed(object[] args)
        {
            if (GameStateService.CurrentGameState != GameState.InLevelNormal)
            {
                return;
            }
            RefreshMissionTipAfterClose();
        }

        private void OnCounterValueChanged(object[] args)
        {
            RefreshMissionTip();
        }
        private void OnTrackingChanged(object[] args)
        {
            RefreshTrackingTip();
        }
        private void OnBagChanged(object[] args)
        {
            // Bag changes touch only the tracking item, and only if one is shown.
            if (trackTipItem != null)
            {
                trackTipItem.RefreshTrack();
            }

        }
        private void OnSkillConditionChanged(object[] args)
        {
            // Only a skill-based track is refreshed when skill conditions change.
            if (TrackProgressSystem.CurrentTrack != null && TrackProgressSystem.CurrentTrack is SkillTracking)
            {
                if (trackTipItem != null)
                {
                    trackTipItem.RefreshTrack();
                }
            }

        }

        // 从对象池中抽取一个空闲的MissionUI
        private MissionTipItem GetTipItem()
        {
            // Returns null when the pool is empty. Every caller then skips that tip, so it stays
            // hidden until a later refresh finds a free item.
            if (_missionUIPool.Count == 0)
            {
                return null;
            }
            MissionTipItem tipItem = _missionUIPool.Pop();
            tipItem.gameObject.SetActive(true);
            tipItem.transform.SetParent(activeTipItemRoot);
            // New items go to the top of the active list. Callers that need a specific slot
            // reorder them afterwards.
            tipItem.transform.SetAsFirstSibling();
            return tipItem;
        }
        private MissionTipItem GetTipItemLastSibling()
        {
            // Same as GetTipItem, except the item stays where SetParent puts it: at the end of the
            // active list.
            if (_missionUIPool.Count == 0)
            {
                return null;
            }
            MissionTipItem tipItem = _missionUIPool.Pop();
            tipItem.gameObject.SetActive(true);
            tipItem.transform.SetParent(activeTipItemRoot);
            return tipItem;
        }
        private MissionTipItem GetTipItemInCenter()
        {
            // Center items sit under the finished root, outside the active layout, and are never
            // added to _activeMissionUIs.
            if (_missionUIPool.Count == 0)
            {
                return null;
            }
            MissionTipItem tipItem = _missionUIPool.Pop();
            tipItem.gameObject.SetActive(true);
            tipItem.transform.SetParent(finishedTipItemRoot);
            return tipItem;
        }

        // 将mission UI放回对象池
        private void ReturnToPool(MissionTipItem tipItem)
        {
            // Clearing trackTipItem here stops later bag or skill events from refreshing an item
            // that no longer shows the track.
            _missionUIPool.Push(tipItem);
            if (tipItem == trackTipItem)
            {
                trackTipItem = null;
            }
            tipItem.gameObject.SetActive(false);
            // Reparenting to the inactive root takes the item out of the active layout.
            tipItem.transform.SetParent(inactiveMissionItemRoot);
        }

        private void RefreshMissionTipAfterClose()
        {
            // Runs when the mission tip panel closes. It closes items pushed past the first three
            // slots without animation, adds missing tips with the from-map animation, then moves
            // every item to its sorted index. It neither plays just-finished tips nor updates the
            // red spot.
            List<ConfigBasedMissionTip> missionTips = this.storylineSystem.SortedActiveMissionTips;

            //直接清理
            for (int i = _activeMissionUIs.Count - 1; i >= 0; i--)
            {
                MissionTipItem missionUI = _activeMissionUIs[i];
                // 当该mission tip已过时时,应该关闭   
                int missionTipIndex = missionTips.FindIndex(x => x.Equals(missionUI.MissionTip));
                // A tip sorted at index 3 or later no longer fits in the three visible slots. A
                // tip that is not found gives -1, and this check leaves it alone.
                if (missionTipIndex >= 3)
                {
                    // Removal happens in the callback, after the item has closed, so Remove by
                    // reference is used instead of the loop index.
                    missionUI.CloseImmediately(() =>
                    {
                        ReturnToPool(missionUI);
                        _activeMissionUIs.Remove(missionUI);
                    });
                }

            }
            // 以tracking为准刷新UI
            int countTotal = Mathf.Clamp(missionTips.Count, 0, 3);
            // Walking from the third tip back to the first makes each new item, which GetTipItem
            // puts on top, land above the ones added before it. For example, if tips A, B and C
            // are all missing, C is added first and A ends on top.
            for (int i = countTotal; i > 0; i--)
            {
                MissionTipItem tipItem = _activeMissionUIs.Find(x => x.MissionTip == missionTips[i - 1]);
                if (tipItem == null)
                {
                    tipItem = GetTipItem();
                    if (tipItem != null)
                    {
                        _activeMissionUIs.Add(tipItem);
                        tipItem.SetMissionTip(missionTips[i - 1]);
                        if (missionTips[i - 1].Config is TrackTipConfig)
                        {
                            trackTipItem = tipItem;
                        }
                        if (!tipItem.IsStartingFromMap)
                        {
                            tipItem.StartFromMapCoroution();
                        }

                    }

                }

            }
            for (int i = _activeMissionUIs.Count - 1; i >= 0; i--)
            {
                MissionTipItem tipItem = _activeMissionUIs[i];
                int tipIndex = missionTips.FindIndex(x => x.Equals(tipItem.MissionTip));
                // Sets each item's sibling index to its tip's sorted position, so the visible
                // order matches SortedActiveMissionTips.
                if (tipIndex != tipItem.transform.GetSiblingIndex())
                {
                    tipItem.transform.SetSiblingIndex(tipIndex);
                }
            }

            ReBuildLayout();
        }
        private void FirstRefreshMissionTip()
        {
            // On the first entry into normal level play, the first three sorted tips are appended
            // in order and shown without animation.
            List<ConfigBasedMissionTip> missionTips = this.storylineSystem.SortedActiveMissionTips;

            // 以tracking为准刷新UI
            int countTotal = Mathf.Clamp(missionTips.Count, 0, 3); //最多显示3个misstiptips
            for (int i = 0; i < countTotal; i++)
            {
                MissionTipItem tipItem = _activeMissionUIs.Find(x => x.MissionTip == missionTips[i]);
                if (tipItem == null)
                {
                    tipItem = GetTipItemLastSibling();
                    if (tipItem != null)
                    {
                        if (missionTips[i].Config is TrackTipConfig)
                        {
                            trackTipItem = tipItem;
                        }
                        _activeMissionUIs.Add(tipItem);
                        tipItem.SetMissionTip(missionTips[i]);
                        tipItem.ShowImmediately();

                    }

                }
            }
            // Tips that finished before this point are discarded, so the next refresh does not
            // play them out from the center.
            storylineSystem.JustFinishedMissionTips.Clear();
            ReBuildLayout();
            // The red spot gets the full tip count, not just the three that are shown.
            HUD_MenuV2.Instance.ShowRedSpot(missionTips.Count);
        }

        // 刷新Mission Tip的内容
        private void RefreshMissionTip(bool skipAnimation = false)
        {
            // Full refresh after mission or counter changes. It closes items whose tips became
            // inactive with an animation and drops items pushed past three. It then adds missing
            // tips in their slots and plays just-finished tips out from the center.
            List<ConfigBasedMissionTip> missionTips = this.storylineSystem.SortedActiveMissionTips;

            //先把所有过时的tip删掉，不然会出现问题
            for (int i = _activeMissionUIs.Count - 1; i >= 0; i--)
            {
                MissionTipItem missionUI = _activeMissionUIs[i];
                int missionTipIndex = missionTips.FindIndex(x => x.Equals(missionUI.MissionTip));
                // Tracking tips are skipped here; RefreshTrackingTip decides when they close.
                if (!missionUI.MissionTip.Active && !(missionUI.MissionTip.Config is TrackTipConfig))
                {
                    // IsClosing stops a second close from starting while an item's close animation
                    // is still running.
                    if (missionUI.IsClosing == false)
                    {
                        if (missionUI.MissionTip.AppendCountdown)
                        {
                            int currentCountdown = CountdownService.GetCountdownRemainTime(missionUI.MissionTip.CountdownKey);
                            // The remaining countdown is split into whole hours and minutes. For
                            // example, 3725 seconds gives 1 h 2 min and a normal close, while 45
                            // seconds gives 0 h 0 min and the fail close, so less than a minute
                            // left counts as failed.
                            if (currentCountdown < 0) currentCountdown = 0;
                            int currentHourCountdown = currentCountdown / 3600;
                            int currentMinuteCountdown = (currentCountdown % 3600) / 60;
                            if (currentHourCountdown == 0 && currentMinuteCountdown == 0)
                            {
                                missionUI.CloseFail(() =>
                                {
                                    ReturnToPool(missionUI);
                                    _activeMissionUIs.Remove(missionUI);
                                });
                            }
                            else
                            {
                                missionUI.Close(() =>
                                {
                                    ReturnToPool(missionUI);
                                    _activeMissionUIs.Remove(missionUI);
                                });
                            }
                        }
                        else
                        {
                            missionUI.Close(() =>
                            {
                                ReturnToPool(missionUI);
                                _activeMissionUIs.Remove(missionUI);
                            });
                        }

                    }
                }
                // 当该mission tip已过时时,应该关闭   
                if (missionTipIndex >= 3)
                {
                    missionUI.CloseImmediately(() =>
                    {
                        ReturnToPool(missionUI);
                        _activeMissionUIs.Remove(missionUI);
                    });
                }

            }

            // 以tracking为准刷新UI
            int countTotal = Mathf.Clamp(missionTips.Count, 0, 3);
            // i runs from 3 down to 1 over the first three tips. Each new item is set to sibling
            // index i - 1, the slot matching its sorted position.
            for (int i = countTotal; i > 0; i--)
            {
                MissionTipItem tipItem = _activeMissionUIs.Find(x => x.MissionTip == missionTips[i - 1]);
                if (tipItem == null)
                {
                    tipItem = GetTipItem();
                    if (tipItem != null)
                    {
                        _activeMissionUIs.Add(tipItem);
                        tipItem.SetMissionTip(missionTips[i - 1]);
                        if (missionTips[i - 1].Config is TrackTipConfig)
                        {
                            trackTipItem = tipItem;
                        }
                        tipItem.transform.SetSiblingIndex(i - 1);
                        if (skipAnimation)
                        {
                            tipItem.ShowImmediately();
                        }
                        else
                        {
                            // Only the third slot (i = 3) is shown at once before its center
                            // animation; the first two rely on the center animation alone.
                            if (i >= 3)
                            {
                                tipItem.ShowImmediately();
                            }


                            if (!tipItem.IsCenterStarting)
                            {
                                tipItem.StartCenter();
                            }
                        }

                    }

                }

            }
            // dropping is the storyline system's own list, so removing still-shown tips here edits
            // that list, and the Clear below empties it for the next refresh.
            List<ConfigBasedMissionTip> dropping = storylineSystem.JustFinishedMissionTips;
            for (int i = 0; i < _activeMissionUIs.Count; i++)
            {
                // A finished tip that still has a visible item is left to that item's close
                // animation instead of getting a second, center item.
                if (dropping.Contains(_activeMissionUIs[i].MissionTip))
                {
                    dropping.Remove(_activeMissionUIs[i].MissionTip);
                }

            }
            for (int i = 0; i < dropping.Count; i++)
            {
                // A center item is played for an ended non-tracking tip or a finished tracking
                // tip. Other entries are dropped when the list is cleared.
                if (!dropping[i].Active && !(dropping[i].Config is TrackTipConfig))
                {
                    MissionTipItem missionTipUI = GetTipItemInCenter();
                    if (missionTipUI != null)
                    {
                        missionTipUI.SetMissionTip(dropping[i]);
                        if (!missionTipUI.IsClosing)
                        {
                            // The item stays in _activeFinishedMissionUIs until its quick close
                            // ends, so a Recover state can still reclaim it.
                            _activeFinishedMissionUIs.Add(missionTipUI);
                            missionTipUI.CloseQuickly(() =>
                             {
                                 ReturnToPool(missionTipUI);
                                 _activeFinishedMissionUIs.Remove(missionTipUI);
                             });
                        }
                    }
                }
                else if (dropping[i].Config is TrackTipConfig config && config.isFinished)
                {
                    MissionTipItem missionTipUI = GetTipItemInCenter();
                    if (missionTipUI != null)
                    {
                        missionTipUI.SetMissionTip(dropping[i]);
                        if (!missionTipUI.IsClosing)
                        {
                            _activeFinishedMissionUIs.Add(missionTipUI);
                            missionTipUI.CloseQuickly(() =>
                            {
                                ReturnToPool(missionTipUI);
                                _activeFinishedMissionUIs.Remove(missionTipUI);
                            });
                        }
                    }
                }
            }

            storylineSystem.JustFinishedMissionTips.Clear();
            ReBuildLayout();
            HUD_MenuV2.Instance.ShowRedSpot(missionTips.Count);
        }
        public int GetActiveMissionCount()
        {
            // Counts visible items, including those still closing.
            return _activeMissionUIs.Count;
        }
        private void RefreshTrackingTip(bool skipAnimation = false)
        {
            // Runs on tracking changes. Each tracking item is either closed with an animation when
            // its track is finished, or returned to the pool at once so it is rebuilt below for
            // the new track. Other missing tips are appended with the from-map animation.
            List<ConfigBasedMissionTip> missionTips = this.storylineSystem.SortedActiveMissionTips;

            //先把所有过时的tip删掉，不然会出现问题
            for (int i = _activeMissionUIs.Count - 1; i >= 0; i--)
            {
                MissionTipItem missionUI = _activeMissionUIs[i];
                int missionTipIndex = missionTips.FindIndex(x => x.Equals(missionUI.MissionTip));
                if (missionUI.MissionTip.Config is TrackTipConfig config)
                {
                    if (config.isFinished)
                    {
                        if (!missionUI.IsClosing)
                        {
                            missionUI.Close(() =>
                            {
                                ReturnToPool(missionUI);
                                _activeMissionUIs.Remove(missionUI);
                            });
                        }

                    }
                    else
                    {
                        // Returning an unfinished tracking item straight away means the loop below
                        // finds no item for that tip and creates a new one with the center
                        // animation.
                        ReturnToPool(missionUI);
                        _activeMissionUIs.Remove(missionUI);
                    }
                }
                // 当该mission tip已过时时,应该关闭   
                if (missionTipIndex >= 3)
                {
                    missionUI.CloseImmediately(() =>
                    {
                        ReturnToPool(missionUI);
                        _activeMissionUIs.Remove(missionUI);
                    });
                }

            }
            GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId());
            // 以tracking为准刷新UI
            int countTotal = Mathf.Clamp(missionTips.Count, 0, 3);
            for (int i = countTotal; i > 0; i--)
            {
                MissionTipItem tipItem = _activeMissionUIs.Find(x => x.MissionTip == missionTips[i - 1]);
                if (tipItem == null)
                {
                    // Tracking tips go on top with the center animation; other tips are appended
                    // at the end.
                    if (missionTips[i - 1].Config is TrackTipConfig)
                    {
                        // Skipped when no free pooled item is left.
                        tipItem = GetTipItem();
                        if (tipItem == null)
                        {
                            continue;
                        }
                        _activeMissionUIs.Add(tipItem);
                        tipItem.SetMissionTip(missionTips[i - 1]);
                        if (skipAnimation)
                        {
                            tipItem.ShowImmediately();
                        }
                        else if (!tipItem.IsCenterStarting)
                        {
                            tipItem.StartCenter();
                        }
                        trackTipItem = tipItem;
                    }
                    else
                    {
                        tipItem = GetTipItemLastSibling();
                        if (tipItem != null)
                        {

                            _activeMissionUIs.Add(tipItem);
                            tipItem.SetMissionTip(missionTips[i - 1]);
                            if (!tipItem.IsStartingFromMap)
                            {
                                tipItem.StartFromMapCoroution();
                            }

                        }
                    }



                }

            }
            // Same just-finished handling as in RefreshMissionTip, including editing and clearing
            // the storyline system's list.
            List<ConfigBasedMissionTip> dropping = storylineSystem.JustFinishedMissionTips;
            for (int i = 0; i < _activeMissionUIs.Count; i++)
            {
                if (dropping.Contains(_activeMissionUIs[i].MissionTip))
                {
                    dropping.Remove(_activeMissionUIs[i].MissionTip);
                }

            }
            for (int i = 0; i < dropping.Count; i++)
            {
                if (!dropping[i].Active && !(dropping[i].Config is TrackTipConfig))
                {
                    MissionTipItem missionTipUI = GetTipItemInCenter();
                    if (missionTipUI != null)
                    {
                        missionTipUI.SetMissionTip(dropping[i]);
                        if (!missionTipUI.IsClosing)
                        {
                            _activeFinishedMissionUIs.Add(missionTipUI);
                            missionTipUI.CloseQuickly(() =>
                            {
                                ReturnToPool(missionTipUI);
                                _activeFinishedMissionUIs.Remove(missionTipUI);
                            });
                        }
                    }
                }
                else if (dropping[i].Config is TrackTipConfig config && config.isFinished)
                {
                    MissionTipItem missionTipUI = GetTipItemInCenter();
                    if (missionTipUI != null)
                    {
                        missionTipUI.SetMissionTip(dropping[i]);
                        if (!missionTipUI.IsClosing)
                        {
                            _activeFinishedMissionUIs.Add(missionTipUI);
                            missionTipUI.CloseQuickly(() =>
                            {
                                ReturnToPool(missionTipUI);
                                _activeFinishedMissionUIs.Remove(missionTipUI);
                            });
                        }
                    }
                }
            }

            storylineSystem.JustFinishedMissionTips.Clear();

            ReBuildLayout();
            HUD_MenuV2.Instance.ShowRedSpot(missionTips.Count);
        }

        private void ReBuildLayout()
        {
            // Forces the active list's layout to update at once, so new and reordered items take
            // their positions this frame instead of at the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(activeTipItemRoot);
        }

    }
}
