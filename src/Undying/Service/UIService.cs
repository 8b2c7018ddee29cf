/*
 * A static front door that the rest of the game calls for UI work. Most methods forward to a
 * public delegate field (the ...Impl members), which other code assigns at runtime, so callers
 * need no reference to concrete views. Some wrappers call their delegate without a check and throw
 * if it has not been assigned. Others use ?. or an explicit null check and do nothing or return
 * false. A few methods talk directly to UI singletons (GameUI dialogs, HUD_Subtitle, HUD_RoleUI,
 * UIPopup) or publish through EventService. Cached camera and scaler references feed the
 * world-to-UI conversion, and helpers compute scroll positions and fixed colours.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;
using Ludiq;
using Undying.Constants;
using Undying.World;

namespace Undying.Service
{
    [RenamedFrom("UIService")]
    public static class UIService
    {
        /// <summary>
        /// Assigned from outside; there is no lookup fallback, so WorldToUIPoint returns zero until
        /// both this and ScalerCache are set.
        /// </summary>
        public static Camera CameraCache { get; set; }
        /// <summary>
        /// Only its referenceResolution is read, and it defines the coordinate space that
        /// WorldToUIPoint produces.
        /// </summary>
        public static CanvasScaler ScalerCache { get; set; }
        public static Canvas CanvasCache { get; set; }
        public static RectTransform CanvasRectTransform { get; set; }

        /// <summary>
        /// Hook delegates that the owning UI code must assign. A wrapper that calls its hook
        /// without a null check throws NullReferenceException until the hook is set.
        /// </summary>
        public static Action<string> ShowHudTipImpl;
        public static Action HideHudTipImpl;
        public static Action SetHupTipTextRedImpl;
        public static Action ShowAnlingStatusBubbleImpl;
        public static Action<bool> ShowCodyStatusBubbleImpl;
        public static Action<IWorldMap> OpenWorldMapImpl;
        public static Action CloseWorldMapImpl;
        public static Action PassAllCellImpl;
        public static Action<Undying.Item.ItemInfo[], int> ShowBonusItemImpl;
        /// <summary>
        /// The returned task is handed straight back by DarkScreen and ExitDarkScreen, so callers
        /// can await the transition.
        /// </summary>
        public static Func<Task> DarkScreenImpl;
        public static Func<Task> ExitDarkScreenImpl;
        public static Action<string, string[]> ShowInformImpl;
        public static Action<string, string[], Sprite> ShowInformWithSpriteImpl;
        public static Action<string, string> ShowInformCustomImpl;
        /// <summary>
        /// ShowCodySkillNotLearnInform discards the bool this returns.
        /// </summary>
        public static Func<string, bool> ShowCodyAbilityNotLearnInformImpl;
        public static Action OpenInventoryImpl;
        public static Action ShowPressureReliefBubbleImpl;
        public static Action ShowPressureIncreaseBubbleImpl;
        public static Func<bool> CheckCanOpenBagImpl;
        public static Action<string> ShowSubtitleImpl;
        public static Func<float> GetCodyTipBubbleDefaultTimeImpl;
        public static Action OpenSymptomSelectWindowImpl;
        public static Action OpenDeclineSelectWindowImpl;
        public static Action<Vector3> OpenPickItemsAroundWindowImpl;
        public static Action ClearInformQueueImpl;
        public static Action<string> ShowTutorialImpl;
        public static Func<bool> CheckAnyDialogShowingImpl;
        public static Action<InputDeviceModel> ShowCodyAIWheelImpl;
        public static Action HideCodyAiWheelImpl;
        public static Func<bool> CheckCodyAIWheelIsShowingImpl;
        public static Action<bool> SetCodyAIWheelEnableImpl;
        public static Func<BenchType, Sprite> GetBenchTypeIconImpl;
        public static Func<BenchType, Sprite> GetBenchTypeImageImpl;
        public static Action<string> ShowChapterImpl;
        public static Func<string, string, bool> CheckViewVisibleImpl;
        public static Action<bool> ShowArcadeImpl;
        public static Func<bool> CheckArcadeGameOverImpl;
        public static Action EnableUIInputActionsImpl;
        public static Action DisableUIInputActionsImpl;
        public static Action<Image, float> SetMipmapLevelsImpl;
        public static Func<bool> RoleUIActiveImpl;
        public static Func<RectTransform> GetRoleUIMainPlayerRectImpl;
        public static Func<RectTransform> GetRoleUIPartnerRectImpl;
        public static Action<Undying.Item.ItemInfo[], Vector3> ShowConsumeItemsImpl;
        public static Action<Transform> RegistOffScreenBubbleTipImpl;
        public static Func<bool> BubbleSystemReadyImpl;
        public static Action<string> ShowSubtitleCutSceneImpl;
        public static Action HideSubtitleCutSceneImpl;

        /// <summary>
        /// Unity runs this once at startup, before the first scene loads, so the cached references
        /// and the subtitle builder start out null for each run.
        /// </summary>
        [RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Reload()
        {
            CameraCache = null;
            ScalerCache = null;
            CanvasCache = null;
            CanvasRectTransform = null;
            // Clearing it makes GetSubtitleBuilder build a new one bound to whichever
            // HUD_Subtitle.Instance exists at that time.
            _subtitleBuilder = null;
        }

        /// <summary>
        /// Returns Vector3.zero when either cache is missing, where the private overload would
        /// throw. That overload returns a Vector2, which widens to a Vector3 with z = 0.
        /// </summary>
        public static Vector3 WorldToUIPoint(Vector3 worldPos)
        {
            var camera = GetCamera();
            var scaler = GetCanvasScaler();
            if (camera == null || scaler == null)
            {
                return Vector3.zero;
            }  
            return WorldToUIPoint(camera, scaler, worldPos);
        }

        public static void ShowHudTip(string tip)
        {
            // Unguarded: this throws if ShowHudTipImpl has not been assigned.
            ShowHudTipImpl(tip);
        }

        public static void SetHupTipTextRed()
        {
            SetHupTipTextRedImpl();
        }

        public static void HideHudTip()
        {
            HideHudTipImpl();
        }

        public static void HideSubtitleInstant()
        {
            // HUD_Subtitle.Instance may be absent, and then this call does nothing.
            if (HUD_Subtitle.Instance != null)
            {
                HUD_Subtitle.Instance.InstantHide();
            }
        }

        public static void ShowAnlingStatusBubble()
        {
            ShowAnlingStatusBubbleImpl();
        }

        public static void ShowCodyStatusBubble(bool touchHead = false)
        {
            ShowCodyStatusBubbleImpl(touchHead);
        }
        
        public static void ShowBonusItem(Undying.Item.ItemInfo[] bonusItems, int count = 1)
        {
            // A null array is dropped before the hook is reached; count defaults to 1.
            if(bonusItems == null) return;
            ShowBonusItemImpl(bonusItems, count);
        }
        
        public static void OpenWorldMap(IWorldMap worldMapPoint)
        {
            OpenWorldMapImpl(worldMapPoint);
        }

        public static void PassAllCell()
        {
            PassAllCellImpl();
        }

        public static void CloseWorldMap()
        {
            CloseWorldMapImpl();
        }

        public static void ShowArcade(bool needElectric)
        {
            ShowArcadeImpl(needElectric);
        }
        
        public static bool CheckArcadeGameover()
        {
            return CheckArcadeGameOverImpl();
        }

        public static void ShowInform(string informType)
        {
            // Passes null as the whole args array (not an array holding one null), so the hook
            // receives args == null.
            ShowInform(informType, null);
        }

        public static void ShowInform(string informType, params string[] args)
        {
            // Does nothing while the hook is unassigned.
            ShowInformImpl?.Invoke(informType, args);
        }
        
        public static void ShowInformWithSprite(string informType, string arg, Sprite icon)
        {
            // Wraps the single argument in a one-element array for the array overload.
            ShowInformWithSprite(informType, new[] { arg }, icon);
        }

        public static void ShowInformWithSprite(string informType, string[] args, Sprite icon)
        {
            ShowInformWithSpriteImpl?.Invoke(informType, args, icon);
        }

        public static void ShowBanBehaviorInform(string symptomId, SymptomLevelType levelType)
        {
            // The title depends on both the symptom and its level, but the icon depends on the
            // symptom id alone.
            var title = AnlingService.GetSymptomTitle(symptomId, levelType);
            var icon = AnlingService.GetSymptomIcon(symptomId);
            ShowInformWithSprite("BuffBanBehavior",new [] {title} , icon);
        }
        
        public static void ShowHpDropInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var title = AnlingService.GetSymptomTitle(symptomId,levelType);
            var icon = AnlingService.GetSymptomIcon(symptomId);
            // float.ToString() uses the current culture, so the decimal separator in the shown
            // value can vary with the player's locale.
            ShowInformWithSprite("BuffCauseAttributeChange_HP",new []{title,value.ToString()}, icon);
        }

        public static void ShowEnterDyingInform(MemberType memberType)
        {
            // The enum member's name is used as the translation key.
            ShowInform("NPCDying", new[] {LanguageService.GetTranslation(memberType.ToString())});
        }
        
        public static void ShowExitDyingInform(MemberType memberType)
        {
            ShowInform("NPCRevived", new[] {LanguageService.GetTranslation(memberType.ToString())});
        }
        
        public static void ShowDyingToDeadInform(MemberType memberType)
        {
            ShowInform("NPCDied", new[] {LanguageService.GetTranslation(memberType.ToString())});
        }
        
        public static void ShowInformCustom(string informType,string content)
        {
            ShowInformCustomImpl?.Invoke(informType, content);
        }

        public static void ShowCodySkillNotLearnInform(string abilityId)
        {
            ShowCodyAbilityNotLearnInformImpl(abilityId);
        }

        public static void OpenInventory()
        {
            // The hook opens the bag first, and then the OpenBag event fires; if the hook throws,
            // the event is never raised.
            OpenInventoryImpl();
            EventService.Trigger("OpenBag");
        }

        public static Task DarkScreen()
        {
            // Unguarded; returns whatever task the hook produces.
            return DarkScreenImpl();
        }

        public static Task ExitDarkScreen()
        {
            return ExitDarkScreenImpl();
        }

        public static bool CheckPlotRead(string loneName)
        {
            // True when any diary note's _noteId equals the argument. GameWorldBase.Instance and
            // its noteBooks must exist, or this throws.
            if (GameWorldBase.Instance.noteBooks._diaryNotes.Exists(x => x._noteId == loneName))
            {
                return true;
            }

            return false;
        }
        
        public static void ShowPressureReliefBubble()
        {
            // A bubble is shown only in ActivatedMode and only once a hook is assigned; otherwise
            // the call does nothing.
            if (GameStateService.CurrentGameState != GameState.ActivatedMode)
                return;
        
            if (ShowPressureReliefBubbleImpl == null)
                return;
        
            ShowPressureReliefBubbleImpl?.Invoke();
        }
        
        public static void ShowPressureIncreaseBubble()
        {
            // Same gate as ShowPressureReliefBubble: ActivatedMode and an assigned hook.
            if (GameStateService.CurrentGameState != GameState.ActivatedMode)
                return;
        
            if (ShowPressureIncreaseBubbleImpl == null)
                return;
        
            ShowPressureIncreaseBubbleImpl?.Invoke();
        }

        public static bool CheckCanOpenBag()
        {
            // Unguarded: this throws if CheckCanOpenBagImpl is unset.
            return CheckCanOpenBagImpl();
        }

        public static void ShowSubtitle(string content)
        {
            ShowSubtitleImpl(content);
        }

        public static void HideSubtitle()
        {
            // Calls Hide where HideSubtitleInstant calls InstantHide; does nothing without a
            // HUD_Subtitle instance.
            if (HUD_Subtitle.Instance != null)
            {
                HUD_Subtitle.Instance.Hide();
            }
        }

        private static Camera GetCamera()
        {
            // Returns only the cached value and never searches the scene.
            return CameraCache;
        }
        
        private static CanvasScaler GetCanvasScaler()
        {
            return ScalerCache;
        }
        
        /// <summary>
        /// Maps viewport coordinates (0..1) to reference-resolution units with the origin at the
        /// canvas centre. Example: with a 1920x1080 reference and viewport point (0.75, 0.5), the
        /// result is (0.75*1920 - 960, 0.5*1080 - 540) = (480, 0).
        /// </summary>
        private static Vector2 WorldToUIPoint(Camera camera,CanvasScaler scaler, Vector3 worldGo)
        {
            // Unity's bool conversion also treats a destroyed camera as false, so a destroyed
            // camera throws here as well.
            if (!camera)
            {
                throw new System.NullReferenceException("camera");
            } 
            
            if (!scaler)
            {
                throw new System.NullReferenceException("scaler");
            } 
            
            if (scaler == null)
            {
                return Vector3.zero;
            }
            var referenceResolution = scaler.referenceResolution;
            float width = referenceResolution.x;
            float height = referenceResolution.y;
            // Only x and y of the viewport point are used, so the depth value is discarded.
            Vector3 pos = camera.WorldToViewportPoint(worldGo);
            var result = new Vector2(
                pos.x * width - width * 0.5f,
                pos.y * height - height * 0.5f
            );
            return result;
        }

        public static RectTransform GetRoleUIPartnerRect()
        {
            return GetRoleUIPartnerRectImpl();
        }

        public static RectTransform GetRoleUIMainPlayerRect()
        {
            return GetRoleUIMainPlayerRectImpl();
        }

        public static bool RoleUIActive()
        {
            // HUD_RoleUI.Instance must exist; the role UI counts as active only when its view is
            // visible and the root canvas is enabled.
            bool active = HUD_RoleUI.Instance.UIView.isVisible;

            // A disabled root canvas overrides the view's own visibility.
            if (SingletonUIs.Instance.RootCanvas.enabled == false)
            {
                active = false;
            }

            return active;
        }

        #region New UI API

        /// <summary>
        /// Calls the hook on every read, with no null check.
        /// </summary>
        public static float GetCodyTipBubbleDefaultTime => GetCodyTipBubbleDefaultTimeImpl();
        /// <summary>
        /// One shared builder, handed out and reset by GetSubtitleBuilder.
        /// </summary>
        private static SubtitleBuilder _subtitleBuilder;
        public const string colorString_green = "#94C793";
        public const string colorString_red = "#D54343";

        public static void ShowConsumeItems(Undying.Item.ItemInfo[] items,Vector3 targetPos)
        {
            ShowConsumeItemsImpl?.Invoke(items,targetPos);
        }

        public static void OpenSymptomSelectWindow()
        {
            OpenSymptomSelectWindowImpl();
        }

        public static void OpenDeclineSelectWindow()
        {
            OpenDeclineSelectWindowImpl();
        }

        public static void OpenPickItemsAroundWindow(Vector3 center)
        {
            OpenPickItemsAroundWindowImpl(center);
        }

        public static void ClearInformQueue()
        {
            ClearInformQueueImpl?.Invoke();
        }

        public static void RegistOffScreenBubbleTip(Transform target)
        {
            RegistOffScreenBubbleTipImpl?.Invoke(target);
        }

        /// <summary>
        /// Reports false until the bubble system assigns its hook.
        /// </summary>
        public static bool BubbleSystemReady()
        {
            if (BubbleSystemReadyImpl != null)
            {
                return BubbleSystemReadyImpl();
            }
            return false;
        }

        public static void ShowSubtitleCutScene(string content)
        {
            ShowSubtitleCutSceneImpl?.Invoke(content);
        }

        public static void HideSubtitleCutScene()
        {
            HideSubtitleCutSceneImpl?.Invoke();
        }
        
        public static void ShowTutorial(string tutorialName)
        {
            ShowTutorialImpl(tutorialName);
        }

        public static bool CheckAnyDialogShowing()
        {
            return CheckAnyDialogShowingImpl();
        }

        public static void ShowCodyAIWheel(InputDeviceModel device)
        {
            // Does nothing until the wheel hook is assigned.
            if (ShowCodyAIWheelImpl == null)
                return;
            
            ShowCodyAIWheelImpl(device);
        }

        public static void HideCodyAIWheel()
        {
            // Unguarded, unlike ShowCodyAIWheel: this throws if the hide hook is unset.
            HideCodyAiWheelImpl();
        }
        public static bool CheckCodyAIWheelIsShowing()
        {
            // Treats an unassigned hook as the wheel not showing.
            if (CheckCodyAIWheelIsShowingImpl == null)
                return false;
            
            return CheckCodyAIWheelIsShowingImpl();
        }
        public static void SetCodyAIWheelEnable(bool value)
        {
            SetCodyAIWheelEnableImpl?.Invoke(value);
        }

        public static void EnqueueShowChapterPerformance()
        {
        }

        public static void ShowChapter(string text)
        {
            ShowChapterImpl?.Invoke(text);
        }
        
        public static void OpenTradeWindow(TradeType tradeType, Undying.NPCController npc)
        {
            // Opens the dialog by name and passes the trade type and the NPC through SendData.
            GameUI.Instance.Dialog.Show("Dialog_Trade").SendData(tradeType, npc);
        }

        public static void OpenFaceDownFaceUpWindow(Undying.NPCController npc)
        {
            // The blackboard flag defaults to false. The first call plays the tutorial, and once
            // the flag is set later calls open the window directly.
            if (!BlackboardService.GetBool("Tutorial_FUFD", false))
            {
                OnPlayFUFDFirstly(npc);
            }
            else
            {
                GameUI.Instance.Dialog.Show("Dialog_FaceDownFaceUp").SendData(npc);
            }
        }

        /// <summary>
        /// Shows the tutorial dialog, then finds its Dialog_FDFUTutorial and subscribes to it. The
        /// flag is set and the real window opened only when onPlayFirstly fires. If the dialog or
        /// tutorial lookup yields null, the tutorial still shows but nothing is subscribed, so the
        /// flag stays false and the next call plays the tutorial again.
        /// </summary>
        private static void OnPlayFUFDFirstly(Undying.NPCController npc)
        {
            GameUI.Instance.Dialog.Show("Dialog_Tutorial").SendData("Tutorial_FUFD");
            var dialog = GameUI.GetDialog("Dialog_Tutorial")?.GetComponent<Dialog_Tutorial>();
            var tutorial = dialog?.GetTutorial("Tutorial_FUFD");
            if (tutorial != null)
            {
                tutorial.GetComponent<Dialog_FDFUTutorial>().onPlayFirstly += () =>
                {
                    BlackboardService.SetBool("Tutorial_FUFD", true);
                    GameUI.Instance.Dialog.Show("Dialog_FaceDownFaceUp").SendData(npc);
                };
            }
        }
        
        
        
        public static void OpenProvideMaterialWindow(ConsumeItemData[] consumeDataArray, string title, string description,
            UnityEngine.Events.UnityAction okCallback, UnityEngine.Events.UnityAction cancelCallback)
        {
            // The popup is fetched by name, and the materials are set before the OK button's state
            // is decided.
            var popup = UIPopup.Get("ProvideMaterialPopup");
            var provideMaterialPopup = popup.GetComponent<ProvideMaterialPopup>();
            provideMaterialPopup.SetMaterials(consumeDataArray);
            // OK is interactable only when every entry has totalCount >= consumeCount. All returns
            // true for an empty array, so OK is enabled when there are no materials.
            provideMaterialPopup.SetOKButtonInteractable(consumeDataArray.All(x => x.totalCount >= x.consumeCount));
            popup?.SetTexts(title,description);
            popup?.SetEvents(okCallback,cancelCallback);
            popup?.Show(true);
        }
        
        public static void OpenHelpWindow(Undying.NPCController npc,string type)
        {
            // With no HelpData the call logs an error and returns before any HelpSystem state
            // changes.
            if (npc.HelpData == null)
            {
                Debug.LogError("援助信息为空,Npc:" + npc.NpcId);
                return;
            }

            // The type goes into a static field on HelpSystem before the panel is shown, so it is
            // already in place when ShowHelpPanel runs.
            HelpSystem._helpItemType = type;
            
            
            HelpSystem.ShowHelpPanel(npc);
        }

        #endregion
        
        public static bool CheckViewVisible(string category, string name)
        {
            // Unguarded: this throws if CheckViewVisibleImpl is unset.
            return CheckViewVisibleImpl(category, name);
        }

        /// <summary>
        /// 发送界面显示信号
        /// </summary>
        public static void SendShowSignal( string category, string name)
        {
            // Broadcasts on the UIViewSignal event to whichever listeners are registered. Nothing
            // is returned about whether any view reacted.
            EventService.Trigger("UIViewSignal", new UIViewSignalData(category,  name, ShowHideExecute.Show));
        }

        /// <summary>
        /// 发送界面隐藏信号
        /// </summary>
        public static void SendHideSignal( string category, string name)
        {
            EventService.Trigger("UIViewSignal", new UIViewSignalData(category,  name, ShowHideExecute.Hide));
        }

        ///竖向滚动条计算
        public static float GetScrollBarValue_Vertical(ScrollRect sRect,RectTransform objectRect, float extraDistance = 1.3f)
        {
            // Returns a 0..1 position that scrolls objectRect into view with a margin of
            // extraDistance half-heights, or -1 when the item already lies within the visible
            // band. It treats |anchoredPosition.y| as the item's distance from the content top and
            // the content's y as the current scroll offset. Example: viewport 400, content 1000
            // (maxAddValue 600), offset 0, item at 700 with height 100. Since 700 > 400 - 50,
            // bottomSideValue = 700 - 400 + 1.3*50 = 365, and the result is (600 - 365)/600 ≈
            // 0.392.
            Rect viewPortRect = sRect.viewport.rect;
            Rect contentRect = sRect.content.rect;
            var objRectTransform = objectRect;
            var objRect = objRectTransform.rect;
            float objAnchorPosition_Y = Mathf.Abs(objRectTransform.anchoredPosition.y);
            float viewPortHeight = viewPortRect.height;
            float maxAddValue = contentRect.height - viewPortRect.height;
            float contentAnchorPosition_Y = sRect.content.anchoredPosition.y;
            var topSideValue = contentAnchorPosition_Y + viewPortHeight;
            var bottomSideValue = 0f;

            // The item lies below the visible band.
            if (objAnchorPosition_Y > topSideValue - objRect.height / 2)
            {
                // Chooses the offset that puts the item near the viewport's bottom edge, plus the
                // margin.
                bottomSideValue = objAnchorPosition_Y - viewPortHeight + extraDistance * (objRect.height / 2);
                return Mathf.Clamp01((maxAddValue - bottomSideValue) / maxAddValue);
            }
            // The item lies above the visible band.
            if (objAnchorPosition_Y < contentAnchorPosition_Y + objRect.height / 2)
            {
                // Chooses the offset that puts the item at the viewport's top edge, less the
                // margin.
                bottomSideValue = objAnchorPosition_Y - extraDistance * (objRect.height / 2);
                return Mathf.Clamp01((maxAddValue - bottomSideValue) / maxAddValue);
            }
            // -1 means no scroll is needed, so callers must check for it before applying the
            // value.
            return -1f;             
        }

        ///横向滚动条计算
        public static float GetScrollBarValue_Horizontal(ScrollRect sRect,RectTransform objectRect,float extraDistance = 1.3f)
        {
            // The horizontal counterpart. The content x is taken as an absolute value, and the
            // result is flipped, so it works out to leftSideValue / maxAddValue clamped to 0..1.
            // Example: viewport 300, content 900 (max 600), offset 0, item at 450 with width 100.
            // Since 450 > 300 - 50, leftSideValue = 450 - 300 + 65 = 215, so the result is 1 -
            // 385/600 ≈ 0.358.
            Rect viewPortRect = sRect.viewport.rect;
            Rect contentRect = sRect.content.rect;
            var objRectTransform = objectRect;
            var objRect = objRectTransform.rect;
            float objAnchorPosition_X = Mathf.Abs(objRectTransform.anchoredPosition.x);
            float rectWidth = viewPortRect.width;
            float maxAddValue = contentRect.width - viewPortRect.width;
            float contentAnchorPosition_X = Mathf.Abs(sRect.content.anchoredPosition.x);
            var rightSideValue = contentAnchorPosition_X + rectWidth;
            var leftSideValue = 0f;
            
            // The item lies past the right edge of the visible band.
            if (objAnchorPosition_X > rightSideValue - objRect.width / 2)
            {
                leftSideValue = objAnchorPosition_X - rectWidth + extraDistance * (objRect.width / 2);
                var percent = Mathf.Clamp01((maxAddValue - leftSideValue) / maxAddValue);
                return 1f - percent;
            }
            // The item lies before the left edge of the visible band.
            if (objAnchorPosition_X < contentAnchorPosition_X + objRect.width / 2)
            {
                leftSideValue = objAnchorPosition_X - extraDistance * (objRect.width / 2);
                var percent = Mathf.Clamp01((maxAddValue - leftSideValue) / maxAddValue);
                return 1f - percent;
            }
            // -1 means no scroll is needed, so callers must check for it before applying the
            // value.
            return -1f;
        }

        /// <summary>
        /// 浏览绿色
        /// </summary>
        public static Color color_green
        {
            get
            {
                // Builds a new colour on each read; Vector4 converts implicitly to Color as (r, g,
                // b, a).
                Vector4 col = new Vector4(0.58f, 0.78f, 0.576f, 1);//94C793
                return col;
            }
        }
        
        /// <summary>
        /// 桃红
        /// </summary>
        public static Color GetColor_Mad_Pink
        {
            get
            {
                Color color;
                // Parses the hex string on every read and falls back to white if parsing fails.
                if(ColorUtility.TryParseHtmlString("#DC19AF",out color))
                {
                    return color;
                }
                return Color.white;
            }
        }

        /// <summary>
        /// Uses the same per-read parse with a white fallback.
        /// </summary>
        public static Color GetColor_Will_Yellow
        {
            get
            {
                Color color;
                if (ColorUtility.TryParseHtmlString("#E8D318", out color))
                {
                    return color;
                }

                return Color.white;
            }
        }
        
        /// <summary>
        /// Uses the same per-read parse with a white fallback.
        /// </summary>
        public static Color GetColor_General_GrayWhite
        {
            get
            {
                Color color;
                if (ColorUtility.TryParseHtmlString("#d8d8d8",out color))
                {
                    return color;
                }
                return Color.white;
            }
        }

        /// <summary>
        /// 浏览红色
        /// </summary>
        public static Color color_red
        {
            get
            {
                // Builds a new colour on each read, in the same way as color_green.
                Vector4 col = new Vector4(0.835f, 0.26f, 0.26f, 1);//d54343
                return col;
            }
        }

        public static SubtitleBuilder GetSubtitleBuilder()
        {
            // Created once, bound to the HUD_Subtitle.Instance present at that moment, and reused
            // afterwards.
            if (_subtitleBuilder == null)
            {
                _subtitleBuilder = new SubtitleBuilder(HUD_Subtitle.Instance);
            }
            // Reset on every call. All callers share this instance, so a builder obtained earlier
            // is cleared by the next call.
            _subtitleBuilder.Reset();
            return _subtitleBuilder;
        }

        public static void DisableUIInputActions()
        {
            // Logs and returns instead of throwing when the hook is missing.
            if (DisableUIInputActionsImpl == null)
            {
                Debug.Log("DisableUIInputActionsImpl Missing!!!!!!");
                return;
            }
            DisableUIInputActionsImpl.Invoke();
        }
        
        /// <summary>
        /// 调整设置UI Image Mipmap纹理质量
        /// </summary>
        public static void SetMipmapLevels(Image image, float size)
        {
            // Does nothing while the hook is unassigned.
            SetMipmapLevelsImpl?.Invoke(image, size);
        }

        public static void EnableUiInputActions()
        {
            // Logs and returns instead of throwing when the hook is missing.
            if (EnableUIInputActionsImpl == null)
            {
                Debug.Log("EnableUIInputActionsImpl Missing!!!!!!");
                return;
            }
            EnableUIInputActionsImpl.Invoke();
        }

        /// <summary>
        /// 展示结尾Screen
        /// </summary>
        [Preserve]
        public static void ShowScreenEnd(EndingType type)
        {
            // [Preserve] stops Unity's code stripping from removing this method even if no code
            // references it directly.
            GameUI.Instance.Dialog.Show("Screen_End").SendData(type);
        }

        public static void ShowNpcEnding()
        {
            // Shows the NpcEnding dialog and calls SendData with no arguments.
            GameUI.Instance.Dialog.Show("NpcEnding").SendData();
        }

        public static void ShowEndForKOL()
        {
            // Runs only when the screen is not already shown. It hides every dialog first, so the
            // end screen is the only one left, and repeated calls while it is showing do nothing.
            if(!GameUI.Instance.Dialog.IsShow("Screen_EndForKOL"))
            {
                GameUI.Instance.Dialog.HideAll();
                GameUI.Instance.Dialog.Show("Screen_EndForKOL").SendData();
            }
        }
    }
}
