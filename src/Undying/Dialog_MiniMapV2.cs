/*
 * Runs a full-screen map dialog that shows a pannable, zoomable copy of the HUD minimap beside a
 * scrolling list of active mission tips, a detail panel for the selected tip, and a paged strip of
 * key-information cards. OnReceiveData is the entry point: it switches the minimap service to
 * full-map mode, rebuilds the pooled mission list from StorylineSystem's sorted tips, and builds
 * the key-info pages. After two frame yields it selects the first mission and clones the HUD map
 * node under mapNode. Selection runs through SelectMissionItem and OnMissionItemSelect, which fill
 * the detail panel and tween the scrollbar. OnDisable removes every subscription made in OnEnable
 * and tears down the clone and the cards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using FMODUnity;
using SF;
using System.Runtime.InteropServices;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Undying.Service;
using Undying.Storyline;
using Undying.Item;
using Undying.Inventory;
using Undying.World;
using System.Text;
using System.Text.RegularExpressions;

namespace Undying
{
    public class Dialog_MiniMapV2 : MonoBehaviour
    {
        /// <summary>
        /// Parent for the map clone built in OnReceiveData; the clone's anchoredPosition is panned
        /// relative to this node.
        /// </summary>
        [SerializeField] private Transform mapNode;
        /// <summary>
        /// Supplies mission rows and location separators under the pool keys missionItemName and
        /// locationSplitName, which ResumeMissionItems also matches against object names.
        /// </summary>
        [SerializeField] GameObjectPooler pooler;
        [SerializeField] Transform contentRoot;
        [SerializeField] ScrollRect rect_scroll;
        [SerializeField] Scrollbar bar_scroll;

        [SerializeField] Text text_title;
        [SerializeField] Text text_time;
        [SerializeField] Text text_location;
        [SerializeField] Text text_des;
        /// <summary>
        /// Fixed slot lists: ShowMissionInfo fills them by index, so each list needs at least as
        /// many entries as the largest sub-mission, reward or need-item list a tip can carry.
        /// </summary>
        [SerializeField] List<UISubMissionItem> subMissionItems;
        [SerializeField] List<UIItemSlot> rewardSlots;
        [SerializeField] List<UIItemSlot> needItemSlots;
        [SerializeField] GameObject root_needItem;
        [SerializeField] GameObject root_reward;

        [SerializeField] Button btn_cancel;
        [SerializeField] ButtonController btn_track;
        [SerializeField] GameObject btn_naviLR;

        [SerializeField] Transform keyInfoRoot;
        [SerializeField] GameObjectPooler keyInformationPooler;

        [SerializeField] Button leftButton;
        [SerializeField] Button rightButton;

        /// <summary>
        /// Pan limits, in anchored units, for both stick and mouse dragging: the clone's
        /// anchoredPosition is clamped to plus or minus these values on each axis.
        /// </summary>
        [SerializeField] private float edge_miniMapX = 460f;
        [SerializeField] private float edge_miniMapY = 460f;
        /// <summary>
        /// Multiplier on the mouse wheel's y delta, added straight to the clone's scale before
        /// clamping to 1 through 1.5.
        /// </summary>
        [SerializeField] private float spd_mouesScroll = 1f;
        [SerializeField] private InputActionProperty rightStick;

        /// <summary>
        /// Stick value is multiplied by this once per frame while the stick is held, so a full
        /// deflection of (1, 0) at 5 pans 5 units per frame.
        /// </summary>
        [SerializeField] private float controllerStickSpeed = 5f;
        [SerializeField] private InputActionProperty AmplifyMapAction;
        [SerializeField] private InputActionProperty ReduceMapAction;
        /// <summary>
        /// Each frame a zoom action is held, the scale changes by 0.1 times this; at 5 that is 0.5,
        /// so a single frame spans the whole 1 to 1.5 range.
        /// </summary>
        [SerializeField] private float controllerScalingSpeed = 5f;


        [SerializeField] private MiniMapService miniMapService;

        /// <summary>
        /// Set only through Event_SetCanDrag; Event_OnMouseDrag ignores mouse movement while it is
        /// false.
        /// </summary>
        private bool _mouseCanDrag;
        private float _miniMapOriScale;
        private UIMissionItem _currentMissionItem;


        private const string missionItemName = "MissionItem";

        private const string locationSplitName = "LocationSplit";

        private Action onCloseCall;
        private GameObject _clone;
        private RectTransform rect_miniMap;
        /// <summary>
        /// One-based paging state for the key-info strip; GenerateKeyInfo resets currentPage to 1,
        /// and OnLeft and OnRight keep it within 1 through pageCount.
        /// </summary>
        private int pageCount;
        private int currentPage;
        /// <summary>
        /// True while a page slide tween is running; OnLeft and OnRight ignore input until the
        /// tween's OnComplete clears it.
        /// </summary>
        private bool isMoving;
        /// <summary>
        /// Holds the scrollbar tween so a new selection, or OnDisable, can kill the running one
        /// before another starts.
        /// </summary>
        private Tween tempTween;
        private Action onFinish;

        /// <summary>
        /// Mission rows in display order; SelectMissionItem indexes into this list, and
        /// ResumeMissionItems empties it when rows go back to the pool.
        /// </summary>
        private List<UIMissionItem> missionItems = new List<UIMissionItem>();

        private List<MissionTip> missionItemDatas = new();

        /// <summary>
        /// Key-info cards handed out by GenerateKeyInfo, kept so ResetKeyInfoList can finish each
        /// one when the dialog is disabled.
        /// </summary>
        private List<KeyInformationItem> tempList = new List<KeyInformationItem>();




        private void Awake()
        {
            // Data reaches this dialog only through BaseUI's receive handler, so OnReceiveData
            // runs when the UI system opens it, not here.
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
            btn_cancel.onClick.AddListener(OnCancelBtn);

            btn_track.AddListener(OnTrack);

            leftButton.onClick.AddListener(OnLeft);
            rightButton.onClick.AddListener(OnRight);
            // Created once and reused by RefreshDecription, which clears it after each description
            // is built.
            _desStringBuilder = new StringBuilder();
        }

        private void OnEnable()
        {
            // Each subscription here has a matching removal in OnDisable, so reopening the dialog
            // never stacks handlers.
            UI.UISystem.TrackEvent += TopShow;
            UI.UISystem.CancelEvent += OnCancelBtn;
            UI.UISystem.NavigateBtnEvent += OnNavigate;


            AmplifyMapAction.action.started += OnAmplifyMapStartEvent;
            AmplifyMapAction.action.canceled += OnAmplifyMapCancelEvent;
            ReduceMapAction.action.started += OnReduceMapStartEvent;
            ReduceMapAction.action.canceled += OnReduceMapCancelEvent;

            rightStick.action.started += OnControllerRightStickStart;
            rightStick.action.canceled += OnControllerRightStickCancel;
            // Actions are enabled only while the dialog is enabled; the started and canceled
            // callbacks set flags that Update polls each frame.
            rightStick.action.Enable();
            AmplifyMapAction.action.Enable();
            ReduceMapAction.action.Enable();
        }

        private void OnDisable()
        {
            // Returns the minimap service to the player-following mode that OnReceiveData left
            // when it switched to full-map mode.
            MiniMapService.SwitchToMainPlayerMode();
            UI.UISystem.TrackEvent -= TopShow;
            UI.UISystem.CancelEvent -= OnCancelBtn;
            UI.UISystem.NavigateBtnEvent -= OnNavigate;


            AmplifyMapAction.action.started -= OnAmplifyMapStartEvent;
            AmplifyMapAction.action.canceled -= OnAmplifyMapCancelEvent;
            ReduceMapAction.action.started -= OnReduceMapStartEvent;
            ReduceMapAction.action.canceled -= OnReduceMapCancelEvent;

            rightStick.action.started -= OnControllerRightStickStart;
            rightStick.action.canceled -= OnControllerRightStickCancel;

            rightStick.action.Disable();
            AmplifyMapAction.action.Disable();
            ReduceMapAction.action.Disable();



            // Destroys the map clone and finishes every key-info card so the next open starts from
            // an empty map and strip.
            ClearMap();
            ResetKeyInfoList();

            if (tempTween != null)
            {
                tempTween.Kill();
                tempTween = null;
            }
        }

        private void ClearMap()
        {



            // _clone stays null when OnReceiveData returns early because the HUD map has no
            // sprite.
            if (_clone != null)
            {
                Destroy(_clone);
            }



        }

        /// <summary>
        /// async void because it awaits frame yields; the caller does not wait for it, so the clone
        /// appears a couple of frames after the data arrives.
        /// </summary>
        private async void OnReceiveData(object[] args)
        {



            // Element 0 is the close callback that OnCancelBtn invokes without a null check, so
            // callers must pass an Action there.
            onCloseCall = args[0] as Action;
            // Reading args[2] requires the array to hold at least three elements even though the
            // value is discarded.
            _ = args[2];

            MiniMapService.SwitchToFullMapMode();
            // Returns existing rows to the pool first, so rebuilding on a second open does not
            // duplicate rows.
            ResumeMissionItems();

            missionItemDatas = StorylineSystem.Instance.SortedActiveMissionTips.Cast<MissionTip>().ToList();
            CreateMissionItems();
            // The track button is hidden when there are no active tips.
            btn_track.gameObject.SetActive(missionItemDatas.Count > 0);

            // A vertical scrollbar value of 1 is the top of the list.
            bar_scroll.value = 1;

            if (_currentMissionItem != null)
            {
                _currentMissionItem.OnDeselect();
                _currentMissionItem = null;
            }

            // Passing null clears the detail panel until a row is selected after the yields below.
            ShowMissionInfo(null);

            GenerateKeyInfo();

            // Two yields delay the first selection until later frames; SelectMissionItem reads row
            // RectTransforms to compute the scroll position.
            await Task.Yield();
            await Task.Yield();

            // With no current item, index 0 plus delta 0 selects the first row.
            SelectMissionItem(0);

            // Without a map sprite no clone is made, and Update, panning and zooming all stay
            // inactive.
            if(HUD_MiniMap.Instance.MapNode.GetComponent<Image>().sprite == null)
            {
                return;
            }

            _clone = Instantiate(HUD_MiniMap.Instance.MapNode, mapNode);
            // The HUD node's EventTrigger is stripped from the copy so HUD event handlers do not
            // fire from the dialog.
            Destroy(_clone.GetComponent<EventTrigger>());
            rect_miniMap = _clone.GetComponent<RectTransform>();
            rect_miniMap.anchoredPosition = Vector2.zero;
            // The rotation comes from the HUD node's parent, not the node itself, so the copy
            // keeps the orientation the HUD map shows.
            rect_miniMap.localRotation = HUD_MiniMap.Instance.MapNode.transform.parent.localRotation;
            float mapRawSize = rect_miniMap.sizeDelta.x;
            int fixedMapSize = 1024;
            rect_miniMap.sizeDelta = new Vector2(fixedMapSize, fixedMapSize);
            
            // Scale from the HUD size to the fixed 1024 size; a raw width of 256 gives 4.
            float multiplyRateOfMapSize = fixedMapSize / mapRawSize;
            // Scene-to-map ratio used to place markers at the raw size; a raw width of 256 on a
            // scene map size of 512 gives 0.5.
            float multiplyRateOfSceneSize = (float)mapRawSize / miniMapService.GetMapSize();
            for (int i = 0; i < rect_miniMap.childCount; i++)
            {
                var child = rect_miniMap.GetChild(i);
                // Only children that carry both a Text and a MarkerUI are re-placed from their
                // marker's world position; others keep the position they had in the clone.
                if (child.TryGetComponent<Text>(out Text childText) && child.TryGetComponent<MarkerUI>(out MarkerUI markerUI))
                {
                    var result = MiniMapService.GetMarkerLocalPositionAndRotation(markerUI.Marker, markerUI.Marker.Position, miniMapService.GetMinimapOriginPos(),
                        multiplyRateOfSceneSize);
                    var localPosition = result.Item1;
                    var rotation = result.Item2;


                    child.localPosition = localPosition;
                    child.localRotation = rotation;
                    child.gameObject.SetActive(true);
                }

                // Every child, marker or not, is then pushed outward by the size ratio, so with a
                // ratio of 4 a marker at (10, 20) ends at (40, 80) on the 1024 map.
                child.localPosition = child.localPosition * multiplyRateOfMapSize;
            }

            HUD_MenuV2.Instance.SetDirty(false);


        }

        private void OnCancelBtn()
        {
            // Invokes the callback supplied in args[0], then raises the event that other listeners
            // use to close the mission tip.
            onCloseCall();
            EventService.Trigger("CloseMissionTip");

            Destroy(_clone);
        }

        private void OnTrack()
        {
            // Guards against the track input event arriving while the button is hidden or disabled
            // by RefreshTopButton or RefreshTrackBtn.
            if (!btn_track.isActiveAndEnabled || !btn_track.IsInteractable)
            {
                return;
            }

            if (_currentMissionItem != null)
            {
                // Toggles tracking: passing null to TrackMission clears the tracked mission,
                // otherwise the selected tip's data becomes tracked.
                if (_currentMissionItem.IsTracking)
                {
                    StorylineSystem.Instance.TrackMission(null);
                }
                else
                {
                    StorylineSystem.Instance.TrackMission(_currentMissionItem.Data);
                }

                RefreshTrackingInfo();
                RefreshTrackBtn();
            }
        }

        private void OnLeft()
        {
            // Also reached from OnNavigate, so this check stops stick input from paging when the
            // button is hidden.
            if (!leftButton.gameObject.activeSelf)
                return;

            if (currentPage == 1)
                return;

            if (!isMoving)
            {
                isMoving = true;
                // Button visibility is updated from the new page before the slide starts; moving
                // from page 2 to page 1 hides the left button.
                currentPage--;
                if (currentPage == 1)
                {
                    leftButton.gameObject.SetActive(false);
                }
                else
                {
                    leftButton.gameObject.SetActive(true);
                }

                if (currentPage == pageCount)
                {
                    rightButton.gameObject.SetActive(false);
                }
                else
                {
                    rightButton.gameObject.SetActive(true);
                }

                // Each page is 480 units wide; moving right by 480 shows the previous page.
                // SetUpdate(true) runs the tween on DOTween's independent update, so it still
                // plays when the time scale is zero.
                keyInfoRoot.transform.DOLocalMoveX(keyInfoRoot.transform.localPosition.x + 480f, 0.5f).SetUpdate(true).OnComplete(() => { isMoving = false; });
            }
        }

        private void OnRight()
        {
            if (!rightButton.gameObject.activeSelf)
                return;

            if (currentPage == pageCount)
                return;

            if (!isMoving)
            {
                isMoving = true;
                currentPage++;
                if (currentPage == 1)
                {
                    leftButton.gameObject.SetActive(false);
                }
                else
                {
                    leftButton.gameObject.SetActive(true);
                }

                if (currentPage == pageCount)
                {
                    rightButton.gameObject.SetActive(false);
                }
                else
                {
                    rightButton.gameObject.SetActive(true);
                }

                // Moves the strip left by one 480-unit page; isMoving stays true for the 0.5
                // seconds until OnComplete clears it.
                keyInfoRoot.transform.DOLocalMoveX(keyInfoRoot.transform.localPosition.x - 480f, 0.5f).SetUpdate(true).OnComplete(() => { isMoving = false; });
            }
        }

        /// <summary>
        /// Handles UISystem.TrackEvent by moving the selected tip up the sorted active list, then
        /// rebuilding and reselecting exactly as OnReceiveData does.
        /// </summary>
        private async void TopShow()
        {
            if (!btn_track.isActiveAndEnabled || !btn_track.IsInteractable)
            {
                return;
            }

            if (_currentMissionItem != null)
            {
                // The as cast yields null when the data is not a ConfigBasedMissionTip; that null
                // is passed on to TopSortedActiveMissionTips unchanged.
                var mission = _currentMissionItem.Data as Undying.Storyline.ConfigBasedMissionTip;

                StorylineSystem.Instance.TopSortedActiveMissionTips(mission);
                // Runs against the current row before the list is rebuilt, after which the current
                // item is cleared and the first row reselected.
                RefreshTopButton();

                ResumeMissionItems();

                missionItemDatas = StorylineSystem.Instance.SortedActiveMissionTips.Cast<MissionTip>().ToList();
                CreateMissionItems();
                btn_track.gameObject.SetActive(missionItemDatas.Count > 0);

                bar_scroll.value = 1;

                if (_currentMissionItem != null)
                {
                    _currentMissionItem.OnDeselect();
                    _currentMissionItem = null;
                }

                ShowMissionInfo(null);

                await Task.Yield();
                await Task.Yield();

                SelectMissionItem(0);
            }

        }

        private void OnNavigate(Vector2 input)
        {

            // Positive y means up, which moves to the previous row; x pages the key-info strip
            // through the same guarded handlers as the buttons.
            if (input.y > 0)
            {
                SelectMissionItem(-1);
            }
            else if (input.y < 0)
            {
                SelectMissionItem(1);
            }

            if (input.x > 0)
            {
                OnRight();
            }
            else if (input.x < 0)
            {
                OnLeft();
            }
        }

        /// <summary>
        /// Input flags set by the action callbacks and polled in Update, so a held stick or zoom
        /// button acts every frame until its canceled callback fires.
        /// </summary>
        private bool draggingMap;
        private bool amplifyMap;
        private bool reduceMap;

        private void Update()
        {
            // Without a clone there is nothing to pan or zoom, and rect_miniMap may be unset.
            if (_clone == null)
            {
                return;
            }

            if (draggingMap)
            {
                RightStickEvent();
            }

            // Holding both zoom actions at once cancels out, and neither runs.
            if (amplifyMap && !reduceMap)
            {
                AmplifyMap();
            }
            if (!amplifyMap && reduceMap)
            {
                ReduceMap();
            }
        }

        private void OnControllerRightStickStart(InputAction.CallbackContext context)
        {
            draggingMap = true;
        }

        private void OnControllerRightStickCancel(InputAction.CallbackContext context)
        {
            draggingMap = false;
        }

        private void RightStickEvent()
        {
            // Adds the scaled stick vector to the current position and clamps each axis; at speed
            // 5 and edge 460, a held full deflection reaches the right edge after 92 frames from
            // the centre.
            Vector2 value = rightStick.action.ReadValue<Vector2>() * controllerStickSpeed;

            Vector2 newCloneLocalPosition = rect_miniMap.anchoredPosition + value;

            newCloneLocalPosition.x = Mathf.Clamp(newCloneLocalPosition.x, -edge_miniMapX, edge_miniMapX);
            newCloneLocalPosition.y = Mathf.Clamp(newCloneLocalPosition.y, -edge_miniMapY, edge_miniMapY);

            rect_miniMap.anchoredPosition = newCloneLocalPosition;
        }

        private void AmplifyMap()
        {
            float value = 0.1f * controllerScalingSpeed;

            float newScale = _clone.transform.localScale.x;
            newScale += value;
            // Scale is capped at 1.5 and cannot drop below the 1 that ReduceMap and the mouse
            // wheel also clamp to.
            newScale = Mathf.Clamp(newScale, 1f, 1.5f);

            _clone.transform.localScale = new Vector3(newScale, newScale, 1);
        }

        private void ReduceMap()
        {
            float value = 0.1f * controllerScalingSpeed;

            float newScale = _clone.transform.localScale.x;
            newScale -= value;
            // The lower clamp of 1 keeps the map from shrinking below its 1024-unit base size.
            newScale = Mathf.Clamp(newScale, 1f, 1.5f);

            _clone.transform.localScale = new Vector3(newScale, newScale, 1);
        }

        private void OnAmplifyMapStartEvent(InputAction.CallbackContext context)
        {
            amplifyMap = true;
        }

        private void OnReduceMapStartEvent(InputAction.CallbackContext context)
        {
            reduceMap = true;
        }

        private void OnAmplifyMapCancelEvent(InputAction.CallbackContext context)
        {
            amplifyMap = false;
        }

        private void OnReduceMapCancelEvent(InputAction.CallbackContext context)
        {
            reduceMap = false;
        }

        // event for button
        public void Event_OnMouseDrag()
        {
            // Meant for a drag event trigger; the flag comes from Event_SetCanDrag, and the left
            // button must be held.
            if (!_mouseCanDrag)
                return;

            if (Mouse.current.leftButton.isPressed)
            {
                // The mouse delta is applied unscaled, so the map moves one anchored unit per
                // pixel of mouse motion before clamping.
                Vector2 value = Mouse.current.delta.ReadValue();

                Vector2 newCloneLocalPosition = rect_miniMap.anchoredPosition + value;

                newCloneLocalPosition.x = Mathf.Clamp(newCloneLocalPosition.x, -edge_miniMapX, edge_miniMapX);
                newCloneLocalPosition.y = Mathf.Clamp(newCloneLocalPosition.y, -edge_miniMapY, edge_miniMapY);

                rect_miniMap.anchoredPosition = newCloneLocalPosition;
            }


        }

        public void Event_SetCanDrag(bool canDrag)
        {
            _mouseCanDrag = canDrag;
        }

        public void Event_MouseScroll()
        {
            // A wheel y of 0.2 at speed 1 raises the scale from 1 to 1.2; negative values zoom
            // out, and the clamp keeps the result within 1 through 1.5.
            float value = spd_mouesScroll * Mouse.current.scroll.ReadValue().y;

            float newScale = _clone.transform.localScale.x;
            newScale += value;
            newScale = Mathf.Clamp(newScale, 1f, 1.5f);

            _clone.transform.localScale = new Vector3(newScale, newScale, 1);
        }

        /// <summary>
        /// Empties contentRoot by always taking child 0, so the loop ends only once every child has
        /// left contentRoot.
        /// </summary>
        private void ResumeMissionItems()
        {
            while (contentRoot.childCount > 0)
            {
                var child = contentRoot.GetChild(0).gameObject;
                // The pool key is chosen by name substring, so pooled rows and separators must
                // keep those words in their names.
                if (child.name.Contains(missionItemName))
                {
                    // Listeners are removed before pooling so a reused row does not call
                    // OnMissionItemSelect more than once.
                    child.GetComponent<UIMissionItem>().OnSelectAction.RemoveAllListeners();
                    pooler.ReturnToPool(child, missionItemName);
                }
                else if (child.name.Contains(locationSplitName))
                {
                    pooler.ReturnToPool(child, locationSplitName);
                }
                else
                {
                    Debug.LogError($"{child.name} 名字异常，不能放回Pool中!");
                    Destroy(child);
                }
            }

            missionItems.Clear();
        }

        private void CreateMissionItems()
        {
            // An empty or null tip list leaves contentRoot empty, and SelectMissionItem then
            // returns without selecting.
            if (missionItemDatas == null ||
                missionItemDatas.Count == 0)
                return;

            int count = 0;
            int finishCount = 0;
            CreateMissionItem(missionItemDatas);

            return;

            void CreateMissionItem(List<MissionTip> tempList)
            {
                foreach (var missionItem in tempList)
                {
                    var go = pooler.GetPooledObject(missionItemName);
                    go.transform.SetParent(contentRoot);
                    go.SetActive(true);

                    var missionItemUI = go.GetComponent<UIMissionItem>();
                    // count++ gives each row its zero-based position in display order.
                    missionItemUI.SetupData(missionItem, count++);
                    // Clicking a row reaches the same OnMissionItemSelect that keyboard and pad
                    // navigation use.
                    missionItemUI.OnSelectAction.AddListener(OnMissionItemSelect);

                    missionItems.Add(missionItemUI);

                    if (missionItem.progress == 1)
                        ++finishCount;
                }
            }
        }


        private void SelectMissionItem(int deltaIndex)
        {
            if (missionItems.Count == 0)
            {
                return;
            }

            // Starts from the current row's index, or 0 when nothing is selected, then clamps;
            // with three rows at index 2, a delta of +1 clamps back to 2 and the selection stays
            // put.
            int nextIndex = _currentMissionItem == null ? 0 : missionItems.IndexOf(_currentMissionItem);
            nextIndex = Mathf.Clamp(nextIndex + deltaIndex, 0, missionItems.Count - 1);

            OnMissionItemSelect(missionItems[nextIndex]);
        }

        private void OnMissionItemSelect(UIMissionItem selectItem)
        {
            // Reselecting the current row does nothing, which also stops the scroll tween from
            // restarting at the list ends.
            if (selectItem == _currentMissionItem)
            {
                return;
            }

            if (_currentMissionItem != null)
            {
                _currentMissionItem.OnDeselect();
            }

            _currentMissionItem = selectItem;
            _currentMissionItem.OnSelect();

            ShowMissionInfo(_currentMissionItem);
            RefreshTopButton();

            var rect = selectItem.GetComponent<RectTransform>();
            // A negative result from the helper means no scroll is needed, and the check below
            // skips the tween.
            float scrollBarValue = UIService.GetScrollBarValue_Vertical(rect_scroll, rect,2.5f);

            // The first row always scrolls fully to the top (value 1), whatever the helper
            // computed.
            if (_currentMissionItem == missionItems[0])
            {
                scrollBarValue = 1;
            }

            if (scrollBarValue >= 0)
            {
                if (tempTween != null)
                {
                    tempTween.Kill();
                    tempTween = null;
                }
                // Tweens the scrollbar over 0.2 seconds on DOTween's independent update, after
                // killing any tween still running.
                tempTween = DOTween.To(() => bar_scroll.value, (x) => bar_scroll.value = x, scrollBarValue, 0.2f).SetUpdate(true).Play();
            }
        }

        private StringBuilder _desStringBuilder;
        private void RefreshDecription(MissionTip data)
        {
            int remainingSeconds = 0;
            // Descriptions from TrackTipConfig tips are shown as given; all other tips treat the
            // term as a translation key.
            _desStringBuilder.Append(data.Config is TrackTipConfig ? data.DescriptionTerm : Language.GetTheTranslation(data.DescriptionTerm));
            var configBased = data as ConfigBasedMissionTip;
            if (configBased != null)
            {
                remainingSeconds = CountdownService.GetCountdownRemainTime(configBased.CountdownKey);
                if (configBased.AppendCounter)
                {
                    // Appends a counter such as "(3/5)" directly after the description.
                    _desStringBuilder.AppendFormat("({0}/{1})", configBased.CounterValue, configBased.CounterMaxValue);
                }
            }

            // A negative countdown is treated as zero, and zero adds no time line at all.
            if (remainingSeconds < 0)
            {
                remainingSeconds = 0;
            }

            // Seconds are dropped: 3725 seconds gives hour 1 and minute 2, shown as "(01:02)".
            int hour = remainingSeconds / 3600;
            int minute = (remainingSeconds % 3600) / 60;

            if(remainingSeconds != 0)
            {
                _desStringBuilder.AppendLine();
                _desStringBuilder.Append(GetTimeString(hour, minute));
            }
           

            text_des.text = ShowRemainder(_desStringBuilder.ToString());
            // Cleared after use because the builder is a shared field reused on every selection.
            _desStringBuilder.Clear();
        }

        /// <summary>
        /// Replaces each &lt;Remainder&gt; tag with 60 minus the current day; on day 12 the text
        /// shows 48.
        /// </summary>
        private string ShowRemainder(string text)
        {
            Regex pattern = new Regex(@"<Remainder>");

            if (pattern.IsMatch(text))
            {
                int remainder = 60 - TimeService.GetCurrentDay();
                text = pattern.Replace(text, remainder.ToString());
            }
            return text;
        }

        private string GetTimeString(int hour, int minute)
        {
            return string.Format("({0:D2}:{1:D2})", hour, minute);
        }

        private void ShowMissionInfo(UIMissionItem selectItem)
        {
            // A null item blanks all four texts and hides the reward, need-item and sub-mission
            // areas.
            if (selectItem == null)
            {
                text_title.text = text_des.text = text_location.text = text_time.text = null;
                root_reward.SetActive(false);
                root_needItem.SetActive(false);

                for (int i = 0; i < subMissionItems.Count; i++)
                {
                    subMissionItems[i].gameObject.SetActive(false);
                }
            }
            else
            {
                var data = selectItem.Data;
                text_title.text = data.Config is TrackTipConfig ? data.TitleTerm : Language.GetTheTranslation(data.TitleTerm);
                if (data.time > 0)
                {
                    // time is in seconds and day counts from 1: a time of 90061 gives day 2, hour
                    // 1, minute 1, shown unpadded as "Day 2  1:1".
                    var day = (data.time / (3600 * 24)) + 1;
                    var hour = (data.time / 3600) % 24;
                    var minute = (data.time / 60) % 60;
                    text_time.text = string.Format("Day {0}  {1}:{2}", day, hour, minute);
                }
                else
                {
                    text_time.text = "";
                }
                // TrackTipConfig tips show no location; others translate the map key for their
                // location id.
                text_location.text = data.Config is TrackTipConfig ? "" :  Language.GetTheTranslation(Language.GetMapKey(data.LocationId));
                RefreshDecription(data);

                // i is shared by both loops: the first shows one slot per sub-mission, the second
                // hides the remaining slots, so with 2 sub-missions and 4 slots, slots 2 and 3 are
                // hidden.
                int i = 0;
                if (data.subMissionItems != null)
                {
                    for (; i < data.subMissionItems.Count; i++)
                    {
                        subMissionItems[i].gameObject.SetActive(true);

                        subMissionItems[i].SetupData(data.subMissionItems[i]);
                    }
                }

                for (; i < subMissionItems.Count; i++)
                {
                    subMissionItems[i].gameObject.SetActive(false);
                }

                // A null reward list hides the reward area and leaves the slots as they were; an
                // empty list shows the area with every slot hidden.
                if (data.rewards != null)
                {
                    root_reward.SetActive(true);

                    int i2 = 0;
                    for (; i2 < data.rewards.Count; i2++)
                    {
                        rewardSlots[i2].gameObject.SetActive(true);
                        rewardSlots[i2].RefreshWithItemInfo(data.rewards[i2]);
                    }

                    for (; i2 < rewardSlots.Count; i2++)
                    {
                        rewardSlots[i2].gameObject.SetActive(false);
                    }
                }
                else
                {
                    root_reward.SetActive(false);
                }

                // Reads needItems from data.Config with no null check, so every tip shown here
                // needs a Config.
                if (data.Config.needItems.Count <= 0)
                {
                    for (int i2 = 0; i2 < needItemSlots.Count; i2++)
                    {
                        needItemSlots[i2].gameObject.SetActive(false);
                    }

                    root_needItem.SetActive(false);
                }
                else
                {
                    for (int i2 = 0; i2 < data.Config.needItems.Count; i2++)
                    {
                        // Each requirement is copied into a fresh ItemInfo with its id and count
                        // before being shown in the slot at the same index.
                        var temp = new ItemInfo()
                        {
                            itemId = data.Config.needItems[i2].itemId,
                            count = data.Config.needItems[i2].count,
                        };
                        needItemSlots[i2].RefreshWithItemInfo(temp);
                        needItemSlots[i2].Refresh(new ItemSlotReference());
                        needItemSlots[i2].gameObject.SetActive(true);
                    }

                    root_needItem.SetActive(true);
                }
            }


        }

        private void RefreshTrackingInfo()
        {
        }

        private void RefreshTrackBtn()
        {
            if (_currentMissionItem != null)
            {
                // Main missions keep the button visible but non-interactable, and the label
                // switches between untrack and track keys based on the row's tracking state.
                btn_track.interactable = !_currentMissionItem.Data.IsMainMission;
                btn_track.text = Language.GetTheTranslation(_currentMissionItem.IsTracking ? "UI_Button_Untrack" : "UI_Button_TrackIt");
            }
        }

        private void RefreshTopButton()
        {
            if (_currentMissionItem != null)
            {
                // Finds the selected tip's position in the sorted active list; the button is
                // interactable only from index 3 onward, so tips already among the first three
                // cannot be moved up.
                int tmpIndex = StorylineSystem.Instance.SortedActiveMissionTips.FindIndex(x => x.Equals(_currentMissionItem.Data));
                btn_track.interactable = tmpIndex >= 3;
            }
        }


        private void GenerateKeyInfo()
        {

            // dataListShowing is cut down in the loop below, while tempDataList is a separate
            // list, so removals do not disturb the loop.
            var dataListShowing = GameWorldBase.Instance._keyDatasOnShow;
            var dataListNoShow = GameWorldBase.Instance._keyDatasHaveShown;

            List<KeyInfomationData> tempDataList = GetTempDataList();

            for (int i = 0; i < tempDataList.Count; i++)
            {


                var information = keyInformationPooler.GetPooledObject("ImportantInformation").GetComponent<KeyInformationItem>();

                // Each iteration declares its own information, so each card's callback returns
                // that card, and not the last one, to the pool.
                void OnFinish()
                {
                    keyInformationPooler.ReturnToPool(
                        information.gameObject, "ImportantInformation");
                }
                onFinish = OnFinish;
                information.SendData(tempDataList[i], onFinish);
                tempList.Add(information);

                information.transform.SetParent(keyInfoRoot);
                bool hasShown = false;
                foreach (var item in dataListNoShow)
                {
                    // Cards whose Id appears in the already-shown collection are finished at once
                    // and removed from dataListShowing, so they do not count toward pages.
                    if (item.Id == tempDataList[i].Id)
                    {
                        hasShown = true;
                        break;
                    }
                }
                if (hasShown)
                {
                    information.OnFinish();
                    dataListShowing.Remove(tempDataList[i]);
                }
            }

            var count = dataListShowing.Count;
            // Pages hold four cards: 3 cards give 1 page and 5 give 2; for exactly 4, pageCount is
            // 2 but the check below keeps the right button hidden.
            pageCount = (count / 4) + 1;

            if (pageCount > 1 && count != 4)
            {
                rightButton.gameObject.SetActive(true);
                btn_naviLR.SetActive(true);
            }
            else
            {
                rightButton.gameObject.SetActive(false);
                btn_naviLR.SetActive(false);
            }

            leftButton.gameObject.SetActive(false);

            // Resets the strip to the first page so offsets from earlier paging do not carry over.
            keyInfoRoot.transform.localPosition = new Vector3(0, 0, 0);
            currentPage = 1;
        }

        private List<KeyInfomationData> GetTempDataList()
        {
            List<KeyInfomationData> tempList = new List<KeyInfomationData>();
            // The "Prison_Ending_01" level gets an empty list, so no key-info cards are built
            // there.
            if (LevelService.GetCurrentLevelId() == "Prison_Ending_01")
            {
                return tempList;
            }

            // Copies the on-show entries into a new list, which GenerateKeyInfo iterates while
            // removing from the original.
            for (int i = 0; i < GameWorldBase.Instance._keyDatasOnShow.Count; i++)
            {
                tempList.Add(GameWorldBase.Instance._keyDatasOnShow[i]);
            }

            return tempList;
        }

        private void ResetKeyInfoList()
        {
            for (int j = 0; j < tempList.Count; j++)
            {
                // Finishes each card immediately so it can complete its pending callback before
                // the list is cleared.
                tempList[j].FinishImmediately();
            }

            tempList.Clear();
        }
    }
}
