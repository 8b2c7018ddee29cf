/*
 * Picks what the main player can interact with and turns button presses into interaction calls. On
 * each fixed update in the base game state, the system searches a sphere around the main player.
 * It drops colliders hidden behind walls, maps the rest to available targets, removes those beyond
 * their own reach, keeps only the highest priority, and focuses the nearest one. It then rebuilds
 * the option list from three sources: the focused point's provider, the player's options for that
 * focus, and the player's additional options. Input callbacks subscribed in OnStartRunning match
 * the action name against each option's ButtonString and hand matching options to the player with
 * a token that is cancelled on release. The search buffers are allocated in OnLoad, so OnLoad has
 * to run before the first fixed update; OnLoad also binds database lookups onto InteractService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Undying.GameSystem;
using Undying.Service;
using Undying.UI;
using Undying.GameCharacter;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UE = UnityEngine;
using FMODUnity;
using Debug = UnityEngine.Debug;
using static Undying.SingletonData;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityAtomsCustom;
using Task = System.Threading.Tasks.Task;

namespace Undying.Interaction
{
    /// <summary>
    /// The asset is created from the editor's Create menu; the loaded asset publishes itself
    /// through Instance in OnLoad.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/Interact System")]
    public class InteractSystem : GameSystemBase
    {
        /// <summary>
        /// Set in OnLoad and cleared in OnUnload and Reload, so it is null whenever no system asset
        /// is loaded.
        /// </summary>
        public static InteractSystem Instance = null;

        /// <summary>
        /// Radius in world units of the overlap sphere centred on the main player; a target found
        /// inside it is still dropped if its transform is farther than its own InteractDistance.
        /// </summary>
        [HeaderAttribute("配置")]
        // 此半径范围内能交互的对象
        [UE.SerializeField]
        private float radius = 0.8f;
        
        /// <summary>
        /// When this flag is true, UpdateFocus clears the focus on every fixed update; a missing
        /// reference counts as false.
        /// </summary>
        [HeaderAttribute("引用")]
        [SerializeField]
        private BoolVariable isMovieMode;
        
        /// <summary>
        /// While this is true, the fixed update skips both the focus search and the option refresh,
        /// so the previous focus and options stay in place.
        /// </summary>
        [SerializeField]
        private BoolVariable isPause;
        
        /// <summary>
        /// While this is true, CheckInteractEnable rejects every button press.
        /// </summary>
        [SerializeField]
        private UnityAtoms.BaseAtoms.BoolReference waitShowRestResult;
        
        // 可交互对象的层级
        [UE.SerializeField]
        private LayerMask INTERACT_LAYER_MASK;
        
        // 墙层级
        [UE.SerializeField]
        private LayerMask WALL_LAYER_MASK;
        
        // 临时持有的交互对象，可能不是当前的焦点
        private IInteractTarget _lastFocus;
        
        // 交互中心点
        private Vector3 _center;

        // 交互冷却计时
        private float _interactTimer;
        
        // 交互按钮监听对象
        private IDisposable _firstActionObserver;
        private IDisposable _secondActionObserver;
        private IDisposable _cancelObserver;
        private IDisposable _aimObserver;
        
        // 穿墙交互标签
        private const string Tag_ignoreObstical = "InteractThroughWall";
        /// <summary>
        /// A wall carrying either of these two tags does not block the line-of-sight test in
        /// FilterByWallOcclusion.
        /// </summary>
        private const string Tag_ignoreObstical2 = "InteractSeeThroughWall";
        
        // 可在运行中查看当前焦点的交互标识
        private IInteractTarget _debugCurrentFocus;
        /// <summary>
        /// Holds the last wall hit by any occlusion ray; it is overwritten per blocked collider and
        /// only reset on unload.
        /// </summary>
        private GameObject _wallOcclusion;
        private InteractOptionInstance cancelUpgradeOption;

        // 通过Actor数据控制不可被交互状态
        private bool _cantInteractFlag = false;

        /// <summary>
        /// Runs at subsystem registration, so the static Instance starts as null each time play
        /// mode starts, even without a domain reload.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reload()
        {
            Instance = null;
        }

        /// <summary>
        /// Can also hold a target set from outside through SetFocus, not only one found by the
        /// search.
        /// </summary>
        public IInteractTarget CurrentFocus => _lastFocus;
        /// <summary>
        /// The same list instance is cleared and refilled on every refresh, so a caller holding it
        /// sees its contents change.
        /// </summary>
        public List<InteractOptionInstance> CurrentInteractOptions => _currentInteractOptions;
        
        protected override void OnLoad()
        {
            Instance = this;
            RegisterServiceImpl();
            _lastFocus = null;
            // Both buffers have 100 slots; OverlapSphereNonAlloc reports at most that many
            // colliders, and GetInteractionPoints needs the two arrays to be the same length.
            _overlapSphereResults = new Collider[100];
            _interactionPoints = new IInteractTarget[100];
            _objectInteractTargets = new List<IInteractTarget>();
            // The list belongs to the asset, so it is emptied here so that each load starts
            // without earlier entries.
            _optionProviders.Clear();
        }

        /// <summary>
        /// Four actions and Shoot are hooked on started, but Cancel is hooked on performed;
        /// OnUnload removes exactly this set.
        /// </summary>
        protected override void OnStartRunning()
        {
            PlayerInput playerInput = InputService.PlayerInput;
            
            playerInput.MainPlayer.FirstAction.started += OnFirstAction;
            playerInput.MainPlayer.SecondAction.started += OnSecondAction;
            playerInput.MainPlayer.ThirdAction.started += OnThirdAction;
            playerInput.MainPlayer.FourthAction.started += OnFourthAction;
            playerInput.MainPlayer.Cancel.performed += OnCancel;
            playerInput.MainPlayer.Shoot.started += OnShootButton;
        }

        //卸载系统前执行
        protected override void OnUnload()
        {
            Instance = null;
            // The focus is cleared directly rather than through SetFocus, so the old target
            // receives no LoseFocus call.
            _lastFocus = null;
            _currentInteractOptions?.Clear();
            Instance = null;
            _wallOcclusion = null;

            PlayerInput playerInput = InputService.PlayerInput;

            // With no PlayerInput there is nothing to unsubscribe from or disable.
            if (playerInput == null)
            {
                return;
            }
            
            playerInput.MainPlayer.FirstAction.started -= OnFirstAction;
            playerInput.MainPlayer.SecondAction.started -= OnSecondAction;
            playerInput.MainPlayer.ThirdAction.started -= OnThirdAction;
            playerInput.MainPlayer.FourthAction.started -= OnFourthAction;
            playerInput.MainPlayer.Cancel.performed -= OnCancel;
            playerInput.MainPlayer.Shoot.started -= OnShootButton;
            // This disables the whole MainPlayer action map, not only the actions this system
            // listens to.
            playerInput.MainPlayer.Disable();
        }

        /// <summary>
        /// Runs every frame, separately from the fixed-step focus search.
        /// </summary>
        protected override void OnUpdate()
        {
            // 根据对话框的显示状态刷新不可交互标记
            if (GameUI.Instance != null && GameUI.Instance.Dialog != null)
            {
                // 如果有对话框播放就不处理交互点，防止显示错误
                if (GameUI.Instance.Dialog.ShowingDialogCount != 0)
                    _cantInteractFlag = true;
                else
                    _cantInteractFlag = false;
            }
            
            // 如果当前交互目标因外部操作失效，不再引用
            if (_lastFocus is UE.Object uObject && uObject == null)
            {
                // Unity's overloaded equality reports a destroyed object as null while the C#
                // reference remains; routing the clear through SetFocus replaces that reference.
                SetFocus(null);
            }
        }

        //固定帧更新时执行
        protected override void OnFixedUpdate()
        {
            // The physics-based search runs at the fixed step rather than per frame.
            UpdateFocusAndInteractOptions();
        }

        private void UpdateFocusAndInteractOptions()
        {
            // Only the base state refreshes focus and options; in the interact state they stay
            // frozen, while CheckInteractEnable still accepts presses.
            if (GameStateService.CurrentGameState != GameState.EGameState_Base)
            {
                return;
            }
            
            if (isPause.Value)
            {
                return;
            }
            
            // Focus is updated before the cooldown check, so it keeps tracking the player even
            // while the option refresh is held back.
            UpdateFocus();
            
            _debugCurrentFocus = _lastFocus == null ? null : _lastFocus;

            // The timer counts down by fixedDeltaTime, and the options keep their last contents
            // while it stays positive. For example, 0.05 with a 0.02 step goes to 0.03, then 0.01,
            // then -0.01, and the refresh happens on the third step.
            if (_interactTimer > 0)
            {
                _interactTimer -= Time.fixedDeltaTime;
            }

            if (_interactTimer > 0)
            {
                return;
            }
            
            RefreshInteractOption();
        }

        /// <summary>
        /// Gate for button presses; it returns false at the first blocking condition, and only the
        /// whole chain passing allows the press.
        /// </summary>
        private bool CheckInteractEnable()
        {
            // Presses are ignored while the application window does not have focus.
            if (!Application.isFocused)
            {
                return false;
            }

            // Presses are accepted in both the base and the interact states, even though options
            // only refresh in the base state.
            GameState gameState = GameStateService.CurrentGameState;
            if (gameState != GameState.EGameState_Base && gameState != GameState.EGameState_Interact)
            {
                return false;
            }

            if (DebugCommandService.CheckConsoleOpened())
            {
                return false;
            }
            
            // 对话框不允许打开时，不处理交互
            if (_cantInteractFlag == true) return false;
            
            // 如果当前界面需要玩家处理模态窗口才能关闭，就不希望再处理交互
            if (UISystem.CheckAnyModalWindowShowed()) return false;
            
            // 等待显示休息结果时，不处理交互
            if (waitShowRestResult.Value) return false;

            // 如果当前正输入与交互不相关信息时，就屏蔽交互点
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.activeInHierarchy && 
                EventSystem.current.currentSelectedGameObject.TryGetComponent<UnityEngine.UI.InputField>(out var inputField) && inputField.IsInteractable())
            {
                // A selected, interactable InputField means keystrokes are going into text, so
                // they must not also trigger interactions.
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Each handler passes a fixed name that must equal an option's ButtonString exactly, for
        /// example the "FirstAction" that LegacyInteractOption returns.
        /// </summary>
        private void OnFirstAction(InputAction.CallbackContext context)
        {
            InvokeInteractAction("FirstAction", context.action);
        }

        private void OnSecondAction(InputAction.CallbackContext context)
        {
            InvokeInteractAction("SecondAction", context.action);
        }

        private void OnThirdAction(InputAction.CallbackContext context)
        {
            InvokeInteractAction("ThirdAction", context.action);
        }
        
        private void OnFourthAction(InputAction.CallbackContext context)
        {
            InvokeInteractAction("FourthAction", context.action);
        }

        private void OnCancel(InputAction.CallbackContext context)
        {
            InvokeInteractAction("Cancel", context.action);
        }

        private void OnShootButton(InputAction.CallbackContext context)
        {
            InvokeInteractAction("Shoot", context.action);
        }

        /// <summary>
        /// Every option that is not disabled and whose ButtonString matches fires, so two options
        /// bound to the same button both run, each with its own token source.
        /// </summary>
        private void InvokeInteractAction(string buttonString, InputAction action)
        {
            if (!CheckInteractEnable())
            {
                return;
            }
            
            try
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                foreach (InteractOptionInstance option in CurrentInteractOptions)
                {
                    if (option.State == InteractOptionState.Disable || option.ButtonString != buttonString)
                    {
                        continue;
                    }
                
                    // A fresh token source per option; WaitActionCancel cancels it once the action
                    // leaves its pressed phases.
                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                    mainPlayer.OnInteractOptionInteract(option, tokenSource);
                    
                    WaitActionCancel(action, tokenSource);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // The exception is logged here and then rethrown, so it also propagates to the
                // input callback's caller.
                throw;
            }
            
            
        }

        /// <summary>
        /// This async void method polls the action's phase on each yield and cancels the token once
        /// the phase is neither Started nor Performed, so the option sees cancellation when the
        /// button is released.
        /// </summary>
        private async void WaitActionCancel(InputAction action, CancellationTokenSource tokenSource)
        {
            while (action.phase == InputActionPhase.Started || action.phase == InputActionPhase.Performed)
            {
                await Task.Yield();
            }
            tokenSource.Cancel();
        }

        /// <summary>
        /// Binds these lookups onto the static InteractService, so other code reaches the
        /// interaction database through the service rather than through this class.
        /// </summary>
        private void RegisterServiceImpl()
        {
            InteractService.GetMainPlayerInteractButtonByInteractIdImpl = GetMainPlayerInteractButtonByInteractId;
            InteractService.GetPartnerInteractButtonByInteractIdImpl = GetPartnerInteractButtonByInteractId;
            InteractService.GetInteractDescriptionTermImpl = GetInteractDescriptionTerm;
            InteractService.GetAbilityLimitImpl = GetAbilityLimit;
            InteractService.GetInteractCategoryImpl = GetInteractCategory;

            InteractService.GetTakePartExpImpl = GetTakePartExp;
        }

        /// <summary>
        /// The two button lookups return an empty string for an unknown id, while the description,
        /// category, experience and ability lookups throw instead.
        /// </summary>
        private string GetMainPlayerInteractButtonByInteractId(string interactId)
        {
            var data = SingletonData.InteractDatabase.GetData(interactId);

            if (data == null)
            {
                return string.Empty;
            }
            
            return data.Pcmainbutton;
        }
        
        private string GetPartnerInteractButtonByInteractId(string interactId)
        {
            var data = SingletonData.InteractDatabase.GetData(interactId);

            if (data == null)
            {
                return string.Empty;
            }

            return data.Pcpartnerbutton;
        }

        /// <summary>
        /// Throws for an id missing from InteractDatabase rather than returning a default term.
        /// </summary>
        private string GetInteractDescriptionTerm(string interactId)
        {
            var data = SingletonData.InteractDatabase.GetData(interactId);

            if (data == null)
            {
                throw new Exception("无法获取交互" + interactId);
            }

            return data.Loclizationkey;
        }

        private InteractCategory GetInteractCategory(string interactId)
        {
            var data = SingletonData.InteractDatabase.GetData(interactId);

            if (data == null)
            {
                throw new Exception("无法获取交互" + interactId);
            }
            
            return data.INTERACTCATEGORY;
        }

        private float GetTakePartExp(string interactId)
        {
            var data = SingletonData.InteractDatabase.GetData(interactId);

            if (data == null)
            {
                throw new Exception("无法获取交互" + interactId);
            }

            return data.Takepart;
        }

        /// <summary>
        /// Resolves the name against the current device's table; ButtonStringToButtonControl
        /// returns null for a name that is not in that table, so the string has to be one the table
        /// knows.
        /// </summary>
        private bool CheckButtonPressing(string buttonString)
        {
            ButtonControl buttonControl = ButtonStringToButtonControl(buttonString);
            return buttonControl.isPressed;
        }

        private string GetAbilityLimit(string interactId)
        {
            var data = SingletonData.InteractDatabase.GetData(interactId);

            if (data == null)
            {
                throw new Exception("无法获取交互" + interactId);
            }

            return data.Skilllimit;
        }

        /// <summary>
        /// The checks run in a fixed order: movie mode, interact ability, search, partner work
        /// target, and inventory lock. Each of the first three early exits clears the focus.
        /// </summary>
        private void UpdateFocus()
        {
            if (GetIsMovieMode())
            {
                SetFocus(null);
                return;
            }

            if (!CheckPlayerCanInteract(CharacterService.GetMainPlayer()))
            {
                SetFocus(null);
                return;
            }

            // The search centre is the main player's position, or the world origin when there is
            // no player transform.
            _center = GetCenterPosition();

            IInteractTarget newFocus = FindInteractionPoint(_center);

            // 伙伴正在工作的目标不允许主角交互
            IPartner partner = CharacterService.GetPartnerPlayer();

            GameObject partnerCodyWorkTarget = null;
            
            // Only a partner of this type reports a work target; otherwise the target stays null,
            // which no found component's gameObject equals.
            if (partner is GameCharacter.IPartnerCody partnerCody)
            {
                partnerCodyWorkTarget = partnerCody.GetWorkTargetGameObject();
            }

            // When the best candidate is the partner's work target, focus is cleared rather than
            // falling back to the next candidate.
            if (newFocus is MonoBehaviour mono && mono.gameObject == partnerCodyWorkTarget)
            {
                SetFocus(null);
                return;
            }
            
            // 背包界面不能被其他交互取消焦点
            if (!(_lastFocus is Inventory.CommonInventory))
            {
                // While an inventory holds focus, the search cannot replace it; only the early
                // exits above, an outside SetFocus call or its destruction end that focus.
                SetFocus(newFocus);
            }
        }

        /// <summary>
        /// Options are collected in a fixed order: the focused point's own provider, then the
        /// player's options for the focus, then the player's additional options. The busy pass runs
        /// last over all of them.
        /// </summary>
        private void RefreshInteractOption()
        {
            _currentInteractOptions.Clear();

            IMainPlayer player = CharacterService.GetMainPlayer();

            ICharacterInteractOptionProvider mainPlayerInteractOptionsProvider = player;

            // The first two sources require both a focus and a player with interact ability.
            if (_lastFocus != null && CheckPlayerCanInteract(player))
            {
                // 优先从 Prefab 的组件上获取交互选项
                IInteractionPoint interactionPoint = _lastFocus as IInteractionPoint;
                
                if (interactionPoint != null)
                {
                    // Either the provider or the enumerable it returns may be null, and either
                    // case simply contributes no options.
                    ILegacyInteractionOptionsProvider optionsProvider = interactionPoint.GetInteractOptionProvider();

                    if (optionsProvider != null)
                    {
                        IEnumerable<InteractOptionInstance> enumerable = optionsProvider.GetInteractOptions();

                        if (enumerable != null)
                        {
                            foreach (InteractOptionInstance interactOption in enumerable)
                            {
                                _currentInteractOptions.Add(interactOption);
                            }
                        }
                    }
                }
                
                // 获取角色对交互目标的交互选项
                if (mainPlayerInteractOptionsProvider != null)
                {
                    var characterInteractOptionsEnumerable = mainPlayerInteractOptionsProvider.GetInteractOptions(_lastFocus);

                    foreach (InteractOptionInstance interactOption in characterInteractOptionsEnumerable)
                    {
                        _currentInteractOptions.Add(interactOption);
                    }
                }
            }

            // 角色可能还需要提供非交互对象的交互选项（捡、扔物品这些交互）
            if (mainPlayerInteractOptionsProvider != null)
            {
                // This runs even with no focus; _lastFocus is passed as null in that case, so the
                // player can still offer actions that need no target.
                var characterInteractOptionsEnumerable = mainPlayerInteractOptionsProvider.GetAdditionalInteractOptions(_lastFocus);
                
                foreach (InteractOptionInstance interactOption in characterInteractOptionsEnumerable)
                {
                    _currentInteractOptions.Add(interactOption);
                }
            }

            // 如果当前人物正在忙碌，关闭所有可进行的交互
            IPlayerControlledMainCharacter leoCharacter = player as IPlayerControlledMainCharacter;
            
            // Only a player of this interface type can be busy; any other player counts as not
            // busy.
            bool isBusy = leoCharacter != null && leoCharacter.IsBusy;

            for (int i = 0; i < _currentInteractOptions.Count; i++)
            {
                // 只有正常状态的选项会因忙碌被禁用
                InteractOptionInstance interactOption = _currentInteractOptions[i];
                
                // Only Normal options are switched to Disable while busy; options already in any
                // other state keep it.
                if (interactOption.State == InteractOptionState.Normal)
                {
                    if (isBusy)
                    {
                        interactOption.State = InteractOptionState.Disable;
                    }
                }

                // Writes the local back into the list; if InteractOptionInstance is a value type,
                // the state change on the local copy would otherwise be lost.
                _currentInteractOptions[i] = interactOption;
            }
        }


        /// <summary>
        /// Returns true only for a non-null player that reports having the interact ability.
        /// </summary>
        private static bool CheckPlayerCanInteract(IMainPlayer player)
        {
            if (player == null)
            {
                return false;
            }

            if (!player.HasInteractAbility())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a default instance and false when the index is past the end. For example, with 2
        /// options, index 2 gives 2 &lt; 3 and returns false.
        /// </summary>
        public (InteractOptionInstance, bool) GetInteractItem(int index)
        {
            if (_currentInteractOptions == null)
            {
                return (new InteractOptionInstance(), false);
            }
            
            if (_currentInteractOptions.Count < index + 1)
            {
                return (new InteractOptionInstance(), false);
            }

            return (_currentInteractOptions[index], true);
        }

        /// <summary>
        /// 获取当前对通用按钮标题操作提示
        /// </summary>
        /// <returns></returns>
        public string GetOperationTipTitle()
        {
            if (_lastFocus == null)
            {
                return string.Empty;
            }
            
            if (_lastFocus is IInteractionPoint interactionPoint)
            {
                ILegacyInteractionOptionsProvider optionProvider = interactionPoint.GetInteractOptionProvider();

                if (optionProvider == null)
                {
                    return string.Empty;
                }
                
                return optionProvider.GetInteractOptionTitle();
            }

            if (_lastFocus is CompositeInteractTarget composite)
            {
                string dialogTitle = composite.GetDialogTitle();

                if (dialogTitle != null)
                {
                    return Language.GetTheTranslation(dialogTitle);
                }
            }
            
            return _lastFocus.GetDialogTitle();
        }
        
        /// <summary>
        /// The comparison is by reference, so setting the same target again sends no notifications;
        /// otherwise the old target loses focus before the new one gains it.
        /// </summary>
        public  void SetFocus(IInteractTarget focus)
        {
            if (_lastFocus != focus)
            {
                NoticeLoseFocus();
                _lastFocus = focus;
                NoticeFocus();
            }
        }

        private Transform GetMainPlayerTrans()
        {
            return CharacterService.GetMainPlayer()?.GetTransform();
        }

        private Transform GetPartnerTrans()
        {
            return CharacterService.GetPartnerPlayer()?.GetTransform();
        }

        /// <summary>
        /// An interaction point that is no longer available gets no LoseFocus call; NoticeFocus has
        /// no such check.
        /// </summary>
        private void NoticeLoseFocus()
        {
            if (_lastFocus is IInteractionPoint interactionPoint)
            {
                if (interactionPoint.Available)
                {
                    interactionPoint.LoseFocus(CharacterService.GetMainPlayer());
                }
            }
        }

        private void NoticeFocus()
        {
            if (_lastFocus is IInteractionPoint interactionPoint)
            {
                interactionPoint.Focus(CharacterService.GetMainPlayer());
            }
        }

        /// <summary>
        /// Each step reads and rewrites the shared buffers in place, and only the first count slots
        /// are considered throughout.
        /// </summary>
        private IInteractTarget FindInteractionPoint(Vector3 searchCenter)
        {
            // At most 100 overlapping colliders are reported, because that is the size of the
            // buffer.
            int count = Physics.OverlapSphereNonAlloc(searchCenter, radius, _overlapSphereResults, INTERACT_LAYER_MASK);

            FilterByWallOcclusion(searchCenter, _overlapSphereResults, count);
            
            GetInteractionPoints(_overlapSphereResults, _interactionPoints, count);
            
            FilterByInteractDistance(searchCenter, _interactionPoints, count);
            
            FilterByInteractPriority(_interactionPoints, count);
            
            return GetNearestInteractionPoint(searchCenter, _interactionPoints, count);
        }

        /// <summary>
        /// Casts a ray from the centre toward each collider's transform position, not its bounds. A
        /// wall hit before reaching that point removes the collider unless the wall carries one of
        /// the pass-through tags.
        /// </summary>
        private void FilterByWallOcclusion(Vector3 center, Collider[] colliders, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (colliders[i] == null)
                {
                    continue;
                }
                
                Vector3 dir = colliders[i].transform.position - center;
                    
                Ray ray = new Ray(center, dir);
                    
                // Limiting the ray to the distance to the target means a wall standing behind the
                // target does not count.
                float maxDis = dir.magnitude;

                if (Physics.Raycast(ray, out RaycastHit raycastHit, maxDis, WALL_LAYER_MASK))
                {
                    _wallOcclusion = raycastHit.collider.gameObject;

                    if (!_wallOcclusion.CompareTag(Tag_ignoreObstical) && !_wallOcclusion.CompareTag(Tag_ignoreObstical2))
                    {
                        colliders[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Compacts the usable targets to the front of the output. For example, with count 4 and
        /// colliders [A, null, B, C] where B is unavailable, the output becomes [A, C, null, ...].
        /// When the argument checks fail, the method returns without touching the output array.
        /// </summary>
        private void GetInteractionPoints(IReadOnlyList<Collider> colliders, IList<IInteractTarget> interactionPoints, int count)
        {
            if (colliders == null || interactionPoints == null || colliders.Count != interactionPoints.Count || count > colliders.Count)
            {
                return;
            }
            
            int arrayIndex = 0;
            
            for (int i = 0; i < colliders.Count; i++)
            {
                if (i >= count || arrayIndex >= interactionPoints.Count)
                {
                    break;
                }
                
                if (colliders[i] == null)
                {
                    continue;
                }

                // Looks only on the collider's own GameObject, not on its parents, for the target
                // component.
                IInteractTarget interactTarget = colliders[i].GetComponent<IInteractTarget>();
                    
                if (interactTarget != null && interactTarget.Available)
                {
                    interactionPoints[arrayIndex] = interactTarget;
                    arrayIndex++;
                }
            }

            // Clears the rest of the array so that targets from an earlier search cannot reach the
            // later filters.
            for (int i = arrayIndex; i < interactionPoints.Count; i++)
            {
                interactionPoints[i] = null;
            }
        }

        /// <summary>
        /// Compares each target's own InteractDistance with the distance from its transform to the
        /// centre; targets that are not MonoBehaviours skip this check and are kept.
        /// </summary>
        private void FilterByInteractDistance(Vector3 searchCenter, IInteractTarget[] interactionPoints, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (interactionPoints[i] == null)
                {
                    continue;
                }
                    
                if (interactionPoints[i] is MonoBehaviour mono)
                {
                    Vector3 dir = mono.transform.position - searchCenter;
                    float distance = dir.magnitude;
                    if (interactionPoints[i].InteractDistance < distance)
                    {
                        interactionPoints[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Uses two passes: the first finds the highest priority and the second removes everything
        /// below it. For example, priorities 2, 5 and 5 leave both 5s. If every priority is below
        /// -1000, the maximum stays at -1000 and every entry is removed.
        /// </summary>
        private void FilterByInteractPriority(IInteractTarget[] interactionPoints, int count)
        {
            int maxPriority = -1000;

            for (int i = 0; i < count; i++)
            {
                if (interactionPoints[i] == null)
                {
                    continue;
                }
                
                if (interactionPoints[i].Priority > maxPriority)
                {
                    maxPriority = interactionPoints[i].Priority;
                }
            }

            for (int i = 0; i < count; i++)
            {
                if (interactionPoints[i] == null)
                {
                    continue;
                }

                if (interactionPoints[i].Priority != maxPriority)
                {
                    interactionPoints[i] = null;
                }
            }
        }

        /// <summary>
        /// Measures to each target's operation-tip position rather than its transform; because the
        /// comparison is strict, a tie keeps the earlier index.
        /// </summary>
        private IInteractTarget GetNearestInteractionPoint(Vector3 searchCenter, IInteractTarget[] interactionPoints, int count)
        {
            // The starting value is never used as a bound, because the index == -1 check accepts
            // the first candidate.
            float minDistance = 100;
            int index = -1;
                
            for (int i = 0; i < count; i++)
            {
                if (interactionPoints[i] == null)
                {
                    continue;
                }
                
                Vector3 distanceVec = interactionPoints[i].GetOperationTipPosition() - searchCenter;
                float distance = distanceVec.magnitude;
                    
                if (index == -1 || distance < minDistance)
                {
                    minDistance = distance;
                    index = i;
                }
            }

            if (index == -1)
            {
                return null;
            }
            
            return interactionPoints[index];
        }

        /// <summary>
        /// Falls back to the world origin when there is no main player or no player transform.
        /// </summary>
        private Vector3 GetCenterPosition()
        {
            Transform trans = GetMainPlayerTrans();

            if (trans != null)
            {
                return trans.position;
            }
            
            return Vector3.zero;
        }

        /// <summary>
        /// A missing variable reference is treated as not being in movie mode.
        /// </summary>
        private bool GetIsMovieMode()
        {
            if (isMovieMode == null)
            {
                return false;
            }
            
            return isMovieMode.Value;
        }

        /// <summary>
        /// Keyboard and mouse table; any name not listed returns null.
        /// </summary>
        private ButtonControl ButtonStringToButtonControl_Keyboard(string buttonString)
        {
            ButtonControl buttonControl = null;

            switch (buttonString)
            {
                case "F":
                    buttonControl = Keyboard.current.fKey;
                    break;
                case "E":
                    buttonControl = Keyboard.current.eKey;
                    break;
                case "R":
                    buttonControl = Keyboard.current.rKey;
                    break;
                case "C":
                    buttonControl = Keyboard.current.cKey;
                    break;
                case "B":
                    buttonControl = Keyboard.current.bKey;
                    break;
                case "LMB":
                    buttonControl = Mouse.current.leftButton;
                    break;
                case "RMB":
                    buttonControl = Mouse.current.rightButton;
                    break;
                case "Space":
                    buttonControl = Keyboard.current.spaceKey;
                    break;
            }

            return buttonControl;
        }

        /// <summary>
        /// Xbox letters map to positional face buttons, for example "A" to the south button;
        /// triggers and bumpers map to their matching controls.
        /// </summary>
        private ButtonControl ButtonStringToButtonControl_Xbox(string buttonString)
        {
            ButtonControl buttonControl = null;

            switch (buttonString)
            {
                case "A":
                    buttonControl = Gamepad.current.buttonSouth;
                    break;
                case "B":
                    buttonControl = Gamepad.current.buttonEast;
                    break;
                case "X":
                    buttonControl = Gamepad.current.buttonWest;
                    break;
                case "Y":
                    buttonControl = Gamepad.current.buttonNorth;
                    break;
                case "RT":
                    buttonControl = Gamepad.current.rightTrigger;
                    break;
                case "RB":
                    buttonControl = Gamepad.current.rightShoulder;
                    break;
                case "LT":
                    buttonControl = Gamepad.current.leftTrigger;
                    break;
                case "LB":
                    buttonControl = Gamepad.current.leftShoulder;
                    break;
            }

            return buttonControl;
        }
        
        /// <summary>
        /// PlayStation symbols map to the same positional buttons as the Xbox table, for example
        /// "Cross" to south and "Triangle" to north.
        /// </summary>
        private ButtonControl ButtonStringToButtonControl_Ps(string buttonString)
        {
            ButtonControl buttonControl = null;

            switch (buttonString)
            {
                case "Triangle":
                    buttonControl = Gamepad.current.buttonNorth;
                    break;
                case "Circle":
                    buttonControl = Gamepad.current.buttonEast;
                    break;
                case "Cross":
                    buttonControl = Gamepad.current.buttonSouth;
                    break;
                case "Square":
                    buttonControl = Gamepad.current.buttonWest;
                    break;
                case "R1":
                    buttonControl = Gamepad.current.rightShoulder;
                    break;
                case "R2":
                    buttonControl = Gamepad.current.rightTrigger;
                    break;
                case "L1":
                    buttonControl = Gamepad.current.leftShoulder;
                    break;
                case "L2":
                    buttonControl = Gamepad.current.leftTrigger;
                    break;
            }

            return buttonControl;
        }

        /// <summary>
        /// Switch letters map to the Nintendo layout, for example "A" to east and "B" to south.
        /// Unlike the Xbox table, "RT" and "LT" resolve to the shoulders, while "RB" and "LB"
        /// resolve to the triggers.
        /// </summary>
        private ButtonControl ButtonStringToButtonControl_NS(string buttonString)
        {
            ButtonControl buttonControl = null;

            switch (buttonString)
            {
                case "A":
                    buttonControl = Gamepad.current.buttonEast;
                    break;
                case "B":
                    buttonControl = Gamepad.current.buttonSouth;
                    break;
                case "X":
                    buttonControl = Gamepad.current.buttonNorth;
                    break;
                case "Y":
                    buttonControl = Gamepad.current.buttonWest;
                    break;
                case "RT":
                    buttonControl = Gamepad.current.rightShoulder;
                    break;
                case "RB":
                    buttonControl = Gamepad.current.rightTrigger;
                    break;
                case "LT":
                    buttonControl = Gamepad.current.leftShoulder;
                    break;
                case "LB":
                    buttonControl = Gamepad.current.leftTrigger;
                    break;
            }

            return buttonControl;
        }

        /// <summary>
        /// Picks the table for InputService.CurrentInputDevice; any device not listed yields null.
        /// </summary>
        private ButtonControl ButtonStringToButtonControl(string buttonString)
        {
            ButtonControl buttonControl = null;

            switch (InputService.CurrentInputDevice)
            {
                case InputDeviceModel.Keyboard:
                    buttonControl = ButtonStringToButtonControl_Keyboard(buttonString);
                    break;
                case InputDeviceModel.Xbox:
                    buttonControl = ButtonStringToButtonControl_Xbox(buttonString);
                    break;
                case InputDeviceModel.Ps:
                    buttonControl = ButtonStringToButtonControl_Ps(buttonString);
                    break;
                case InputDeviceModel.Switch:
                    buttonControl = ButtonStringToButtonControl_NS(buttonString);
                    break;
            }

            return buttonControl;
        }

        /// <summary>
        /// Serializable option that binds a plain callback to one of four fixed action names. It
        /// never hides, never allows sneaking interaction and never reports itself as a hold.
        /// </summary>
        [Serializable]
        public class LegacyInteractOption : IInteractOptionProvider
        {
            public string interactId;
            [HideInInspector]
            public string description;
            [UE.SerializeField]
            public string descriptionTerm;
            public Action action;
            public ActionButtonType button;

            /// <summary>
            /// The button is left at its default, FirstAction, and descriptionTerm is not set by
            /// this constructor.
            /// </summary>
            public LegacyInteractOption(string interactId, string desc, Action callback)
            {
                this.interactId = interactId;
                this.description = desc;
                this.action = callback;
            }

            /// <summary>
            /// Any value not matched in the switch also yields "FirstAction"; no value maps to
            /// "FourthAction" or "Cancel", so these options never fire on those actions.
            /// </summary>
            public string ButtonString
            {
                get
                {
                    switch (button)
                    {
                        case ActionButtonType.FirstAction:
                            return "FirstAction";
                        case ActionButtonType.SecondAction:
                            return "SecondAction";
                        case ActionButtonType.ThirdAction:
                            return "ThirdAction";
                        case ActionButtonType.Shoot:
                            return "Shoot";
                    }

                    return "FirstAction";
                }
            }

            public bool IsHold => false;

            public enum ActionButtonType
            {
                FirstAction,
                SecondAction,
                ThirdAction,
                Shoot
            }

            public Action Action => action;

            public string Description => description;
            public string InteractId => interactId;

            public string GetButtonString(IInteractTarget interactTarget)
            {
                return ButtonString;
            }

            /// <summary>
            /// Ignores both the target and the token and runs the callback synchronously; after
            /// Reset the action is null, so a new callback has to be assigned before this is
            /// called.
            /// </summary>
            public void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
            {
                Action.Invoke();
            }

            /// <summary>
            /// Clears the id, the description and the callback, but leaves the button and
            /// descriptionTerm as they were.
            /// </summary>
            public void Reset()
            {
                interactId = string.Empty;
                description = string.Empty;
                action = null;
            }

            public bool SneakCanInteract => false;
            public bool Hide => false;
        }

        /// <summary>
        /// Emptied in OnLoad on every load.
        /// </summary>
        private List<ICharacterInteractOptionProvider> _optionProviders = new List<ICharacterInteractOptionProvider>();

        // 当前那些交互对象可供主角选择进行交互（按下按钮时实际生效）
        private List<InteractOptionInstance> _currentInteractOptions = new List<InteractOptionInstance>();

        /// <summary>
        /// Both arrays are allocated in OnLoad with 100 slots each; GetInteractionPoints does
        /// nothing unless their lengths match.
        /// </summary>
        private UnityEngine.Collider[] _overlapSphereResults;
        private IInteractTarget[] _interactionPoints;
        private List<IInteractTarget> _objectInteractTargets;
    }
}
