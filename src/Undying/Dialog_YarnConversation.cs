/*
 * Bridges a Yarn dialogue runner, or a Bolt flow, to the conversation UI. It shows lines with a
 * typewriter effect, places speaker portraits on a left or right side, shows option panels, and
 * registers the custom Yarn commands. A conversation starts when OnReceiveData gets its arguments.
 * After that, RunLine and RunOptions (or RunNextInstruction for Bolt) drive the DoRunLine and
 * DoRunOptions coroutines. These coroutines share the submitAction, currentSide and _roles state.
 * SetupDialogueRunner must bind a runner before a Yarn conversation is received. Close plays the
 * end animation, and AnimEvent_End then runs the deferred actionAfterClose, clears the roles and
 * releases the loaded portrait sprites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Yarn.Unity;
using Yarn;
using Undying;
using System.Linq;
using Undying.UI;
using Undying.Service;
using UnityEngine.UI;
using FMODUnity;
using Undying.Item;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Text.RegularExpressions;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Ludiq;
using Undying.Sound;
using Bolt;
using DG.Tweening;

namespace Undying
{
	/// <summary>
	/// Yarn和游戏系统之间的桥梁类
	/// 1、负责Yarn的UI输出
	/// 2、提供Yarn执行需要的命令函数
	/// </summary>
	public class Dialog_YarnConversation : DialogueUIBehaviour, IInputDeviceChangeListener
    {
        /// <summary>
        /// One choice in an option panel: the shown text, the callback that runs when it is picked,
        /// and an optional icon name passed on to the panel.
        /// </summary>
        public class Option
        {
            public string text;
            public UnityEngine.Events.UnityAction action;
            public string icon;
        }

        /// <summary>
        /// A participant in the current conversation, keyed by roleId. Its side decides which
        /// holder shows its portrait, and go is its scene object when one is found. Roles live in
        /// _roles until AnimEvent_End clears them.
        /// </summary>
        public class ConversationRole
		{
			public string roleId;
			public Sprite roleSprite;
			public Side side;
            public GameObject go; // NPC 实例
        }

		public enum Side
		{
			Left,
			Right,
		}
		/// <summary>
		/// BranchOption is set while an option panel is open. The submit handler in DoRunOptions
		/// confirms a choice only in that state.
		/// </summary>
		private enum YarnState
		{
			Normal,
			BranchOption,
		}

		[Header("文字刷新速度（每个字符出现的时间间隔）")]
		public float textSpeed = 0.1f;
		public float otherTextSpeed = 0.1f;
		/// <summary>
		/// True at the start of a conversation and set back to true by OnDialogFinish when Close
		/// fires onDialogComplete. The first line adopts the speaker's side without a switch
		/// animation and waits one second before typing.
		/// </summary>
		private bool isFirstLine = true;
        /// <summary>
        /// Set to the instance in Awake, so the most recent instance to wake is the one exposed.
        /// </summary>
        public static Dialog_YarnConversation Instance;
        private const string TAG = "[Dialog_YarnConversation] ";

        #region Drawing
        [Header("Drawing")]
        [SerializeField] [FormerlySerializedAs("leftHodler")]  private Transform leftHolder;
        [SerializeField] private Transform rightHolder;
        [SerializeField] private Image img_firstSpeaker;
        [SerializeField] private Image img_secSpeaker;
        [SerializeField] private Image bg_firstSpeaker;
        [SerializeField] private Image bg_secSpeaker;
        [SerializeField] private Text text_firstSpeaker;
        [SerializeField] private Text text_secSpeaker;
#endregion
        
        #region 选项出现时的背景变暗
        public Transform leftTouchTip;
        public Transform rightTouchTip;
        public Transform touchArea;
        private Image touchAreaImg;
        #endregion

        #region Button
        [Header("Button")] [SerializeField] private Button cancelBtn;
        [SerializeField] private Button nextBtn;
        [SerializeField] private Image img_next;
        #endregion
        private Animator _animator;

        #region FadeFactors
        [Header("FadeFactors")] [SerializeField] private UnityEngine.UI.Image background;
        private string tempHoldContent;
        [SerializeField] private GameObject normalDialogue_L;
        [SerializeField] private GameObject normalDialogue_R;
        #endregion


        #region OptionBranch
        [Header("OptionBranch")] [SerializeField] private BranchOptions ob_OptionBranchesLeft;
        [SerializeField] private BranchOptions ob_OptionBranchesRight;
        private Text[] text_OptionBranchesLeft;
        private Text[] text_OptionBranchesRight;
        #endregion
        private int lineCount;
        public bool CodyCaveDiscovering;
        #region DialogWarning
        [Header("DialogWarning")] [SerializeField] private GameObject WarningPanel;
        [SerializeField] private Text warningText;
        private string cancelJumpTarget;
        #endregion
        private YarnState currentState = YarnState.Normal;
        /// <summary>
        /// Holds the open panel's Confirm while options are shown. A submit calls it and clears it
        /// once it returns true.
        /// </summary>
        private Func<bool> confirmOption;
        private TextAutotype _textAutotype;
        private DialogueRunner yarnRunner;
        // Yarn dialog runner优先由管理器提供，找不到管理器的情况下回退使用yarnRunner
        [SerializeField] private GameObject yarnRunnerPrefab;
        private YarnProgram temp;//常规内存，用GC标记清除
        private YarnProgram pendingYarnProgram;
        private string pendingStartNode;
        private bool _yarnProgramLoaded;
        /// <summary>
        /// Runs once in AnimEvent_End and is then cleared. Several commands (FaceDownFaceUp, Help,
        /// interact options, the sofa flag in OnReceiveData) overwrite it, so only the last one set
        /// survives.
        /// </summary>
        private Action actionAfterClose;
        /// <summary>
        /// When set, DoRunLine calls this instead of onLineComplete after the line is confirmed,
        /// then clears it. The Yarn runner is not told that the line finished.
        /// </summary>
        private Action actionBeforeClose;
        /// <summary>
        /// The single handler that OnSubmit forwards to. DoRunLine and DoRunOptions each replace it
        /// with their own wait logic. DoRunLine nulls it after a confirm.
        /// </summary>
        private Action submitAction;
        private Action cancelAction;
        /// <summary>
        /// Optional map from speaker tag to scene GameObject, passed as the third conversation
        /// argument. FindOrCreateRole and NPCInteractBranchOption consult it before any other
        /// lookup.
        /// </summary>
        private AotDictionary _characterTable;
        [SerializeField] private DialogueSystem dialogueSystem;
        /// <summary>
        /// Portrait cache keyed "id_state", for example "Cody_Normal", filled by
        /// LoadRoleSpriteById.
        /// </summary>
        private Dictionary<string, Sprite> _headSpriteTable = new Dictionary<string, Sprite>();
        /// <summary>
        /// Every Addressables handle opened by LoadRoleSpriteById. They are released together in
        /// AnimEvent_End.
        /// </summary>
        private List<AsyncOperationHandle<Sprite>> _dynamicLoadHandles = new List<AsyncOperationHandle<Sprite>>();
        private List<ConversationRole> _roles = new List<ConversationRole>();
		/// <summary>
		/// Side whose dialogue box is active. Typed text from TextAutotype is written into the text
		/// box of this side.
		/// </summary>
		private Side currentSide;
        /// <summary>
        /// DoRunOptions polls this each frame, and SelectOption clears it to end the wait.
        /// </summary>
        private bool waitingForOptionSelection;
        /// <summary>
        /// Set only for Bolt-driven conversations, which take one instruction at a time instead of
        /// running Yarn.
        /// </summary>
        private BoltInstructionEnumerator _instructionEnumerator;
        public event Action<string> OnNodeCompleteEvent;
        /// <summary>
        /// Starts DoRunLine with the localised text and returns PauseExecution. Yarn stays on this
        /// line until DoRunLine calls onLineComplete.
        /// </summary>
        public override Yarn.Dialogue.HandlerExecutionType RunLine(Line line, ILineLocalisationProvider localisationProvider,
            Action onLineComplete)
        {
            var text = localisationProvider.GetLocalisedTextForLine(line);
            StartCoroutine(DoRunLine(text, onLineComplete));
            return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
        }

        /// <summary>
        /// Each Yarn option becomes a left-panel Option without an icon. Picking one ends the panel
        /// wait through SelectOption and reports the option ID to Yarn.
        /// </summary>
        public override void RunOptions(OptionSet optionSet, ILineLocalisationProvider localisationProvider,
            Action<int> onOptionSelected)
        {
            var options = new List<Option>();
            foreach (var optionString in optionSet.Options)
            {
                var text = localisationProvider.GetLocalisedTextForLine(optionString.Line);
                Debug.Log("[Option] " + text);
                options.Add(new Option()
                {
                    text = text,
                    action = () => { SelectOption(optionString.ID, onOptionSelected); }
                });
            }

            StartCoroutine(DoRunOptions(ob_OptionBranchesLeft, options.ToArray(), null));
        }

        /// <summary>
        /// Only logs the command text and lets the dialogue continue at once, without waiting.
        /// </summary>
        public override Yarn.Dialogue.HandlerExecutionType RunCommand(Command command, Action onCommandComplete)
        {
            Debug.Log("[Command] " + command.Text);
            return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
        }

        public Animator Animator => _animator;

        public TextAutotype TextAutotype => _textAutotype;

        public DialogueRunner YarnRunner => yarnRunner;

        /// <summary>
        /// Throws if no runner is bound. Check Ready first.
        /// </summary>
        public string CurrentYarnNode => yarnRunner.Dialogue.currentNode;

        /// <summary>
        /// DialogueRunner是否就位
        /// </summary>
        public bool Ready => yarnRunner != null;

        #region 管理器接口
        /// <summary>
        /// Creates the TextAutotype here, before Start subscribes to its completion event. Also
        /// caches the Text components of both option panels.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            // Makes DialogueService.StartConversationImpl open this dialog (see ShowConversation).
            RegisterServiceImpl();
            _textAutotype = new TextAutotype();
            _animator = GetComponent<Animator>();
            GetComponent<global::SF.BaseUI>().AddReciveDataHandler(OnReceiveData);
            nextBtn.onClick.AddListener(OnSubmit);
            cancelBtn.onClick.AddListener(OnCancel);
            text_firstSpeaker.text = null;
            text_secSpeaker.text = null;
            text_OptionBranchesLeft = ob_OptionBranchesLeft.GetComponentsInChildren<Text>();
            text_OptionBranchesRight = ob_OptionBranchesRight.GetComponentsInChildren<Text>();
        }

        /// <summary>
        /// Binds a runner. Listeners are moved from any earlier runner, a VariableExtension
        /// component is added if missing, the runner is handed to dialogueSystem, and the custom
        /// commands are registered. Handlers that take an Action parameter (ProvideMaterial,
        /// BranchOption, GameBranchOption, NPCInteractBranchOption) are blocking: Yarn waits until
        /// they call it.
        /// </summary>
        public void SetupDialogueRunner(DialogueRunner runner)
        {
            // 之前有绑定过Runner，自动解绑
            if (yarnRunner != null)
            {
                // The earlier runner loses its listeners here, and is destroyed only when it is a
                // different object from the new one.
                yarnRunner.onNodeComplete.RemoveListener(OnNodeComplete);
                yarnRunner.onDialogueComplete.RemoveListener(OnDialogueComplete);
                if (yarnRunner != runner)
                {
                    // The old runner is still the bound one here, so UnregisterDialogRunner
                    // destroys its GameObject before the new one is stored.
                    UnregisterDialogRunner(yarnRunner);
                }
            }
            yarnRunner = runner;
            yarnRunner.onNodeComplete.AddListener(OnNodeComplete);
            yarnRunner.onDialogueComplete.AddListener(OnDialogueComplete);
            if (yarnRunner.GetComponent<VariableExtension>() == null)
            {
                yarnRunner.gameObject.AddComponent<VariableExtension>();    
            }
            dialogueSystem.SetupYarnRunner(yarnRunner);
            // 自定义命令方法注册
            yarnRunner.AddCommandHandler("DaysToDay", DaysToDay);
            yarnRunner.AddCommandHandler("random_index", RandomIndex);
            yarnRunner.AddCommandHandler("CodyAttri_Emergency", LowestAttributeIndex);
            yarnRunner.AddCommandHandler("PopUpProvideMaterialWindow", ProvideMaterial);
            yarnRunner.AddCommandHandler("BranchOption", BranchOption);
            yarnRunner.AddCommandHandler("ConversationSet", SetTalkers);
            yarnRunner.AddCommandHandler("AnimationSet", SetAnimation);
            yarnRunner.AddCommandHandler("DrawEnding", DrawEnding);
            yarnRunner.AddCommandHandler("CodyAffection", CodyAffection);
            yarnRunner.AddCommandHandler("GameBranchOption", GameBranchOption);
            yarnRunner.AddCommandHandler("CodyCaveBranchOption", CodyCaveBranchOption);
            yarnRunner.AddCommandHandler("ReadAnswer", ReadAnswer);
            yarnRunner.AddCommandHandler("NPCInteractBranchOption", NPCInteractBranchOption);
            yarnRunner.AddCommandHandler("ShowWarning", ShowWarning);
            yarnRunner.AddCommandHandler("Raid", Raid);
            yarnRunner.AddCommandHandler("Mission", Mission);
            yarnRunner.AddCommandHandler("FaceDownFaceUp", FaceDownFaceUp);
            yarnRunner.AddCommandHandler("Help", Help);
            yarnRunner.AddCommandHandler("Fight", Fight);
        }

        /// <summary>
        /// Acts only when the given runner is the bound one. It destroys that runner's GameObject
        /// and leaves Ready false.
        /// </summary>
        public void UnregisterDialogRunner(DialogueRunner runner)
        {
            if (yarnRunner == null || yarnRunner != runner)
            {// 自己注册过的不能删，也要判断下传入的runner是否和自己内部的一样
                return;
            }
            Destroy(yarnRunner.gameObject);
            yarnRunner = null;
        }

        private void OnEnable()
        {
            // A global submit event calls the same OnSubmit as the next button, so either one
            // advances the current line or option.
            UISystem.SubmitEvent += OnSubmit;
        }

        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
        }

        private void Start()
        {
            // Lets Close, which invokes onDialogComplete, reset isFirstLine for the next
            // conversation.
            TextAutotype.onDialogComplete.AddListener(OnDialogFinish);
            OnInitInputDeviceListen();
        }

        private void OnDestroy()
        {
            TextAutotype.onDialogComplete.RemoveListener(OnDialogFinish);
            UnregisterServiceImpl();
            global::Undying.Service.InputService.UnregisterInputDeviceChangeListener(this);
        }
        #endregion

        #region IEnumerator
        /// <summary>
        /// Shows one "Tag:content" line. For example, "C:Hello" gives the tag "C", mapped to
        /// "Cody", and the content "Hello". Text without a colon gives an empty tag, which still
        /// gets its own role. The coroutine then prepares roles and sides, types the text and waits
        /// for the player before reporting completion.
        /// </summary>
        IEnumerator DoRunLine(string text, Action onLineComplete)
        {
            var characterTag = GetCharacterTag(text);
            var contentText = RemoveCharacterTag(text);
            // Only "AnlingZ" sets this flag for TextAutotype. The portrait tag still becomes
            // "Anling".
            bool outcover = characterTag == "AnlingZ";
            #region CharacterTag对应
            switch (characterTag)
            {
                case "A":
                    characterTag = "Anling";
                    break;
                case "C":
                    characterTag = "Cody";
                    break;
                case "Actor":
                    {
                        // "Actor" means the main player's member type name.
                        characterTag = WorldService.GetMainPlayerType().ToString();
                        break;
                    }
                case "AnlingZ":
                    characterTag = "Anling";
                    break;
                case "Partner":
                    {
                        // "Partner" is the other of Cody and Anling. A main player of Cody gives
                        // Anling, and any other type gives Cody.
                        characterTag = WorldService.GetMainPlayerType() == MemberType.Cody ? MemberType.Anling.ToString() : MemberType.Cody.ToString(); 
                        break;
                    }
                case "TV":
                    characterTag = "TV";
                    break;
            }
            #endregion

            // 初始化自定义角色
            if (_characterTable != null)
            {
                // Creates a role for each table key before the speaker's own role. Custom NPCs
                // therefore take sides in key order, the first created role going Left.
                foreach (string key in _characterTable.Keys)
                {
                    FindOrCreateRole(key);
                }
            }

            var speakerRole = FindOrCreateRole(characterTag);
            if (isFirstLine)
            {
                // Adopting the speaker's side as current means the later SetSide sees no change
                // and plays no switch animation.
                currentSide = speakerRole.side;
            }
            CalculateSideAndUpdateRoleSprites(speakerRole);

            //  玩家NPC之间对白对话
            if (speakerRole.go != null && speakerRole.go.TryGetComponent<NPCController>(out var controller))
            {
                var mainPlayer = CharacterService.GetMainPlayer();
                if (mainPlayer != null)
                {
                    controller.RequestLook(mainPlayer.Entity);
                }
            }

            var subText = contentText;
            GameSetting gameSetting = SingletonData.GameSetting;
            // 这里是为了让引号显示正常，暂时还没找到更好的方式
            if (gameSetting._language != GameLanguage.Chinese && gameSetting._language != GameLanguage.English)
            {
                subText = subText.Replace('“', '\"');
                subText = subText.Replace('”', '\"');
            }

            subText = DialogueService.GetInputText(subText);
            float currentTextSpeed = otherTextSpeed;
            if (gameSetting._language == GameLanguage.Chinese || gameSetting._language == GameLanguage.English)
            {
                currentTextSpeed = textSpeed;
            }

            Coroutine coroutine = null;
            bool waitConfirm = false;
            // The first line clears both text boxes and waits one real-time second, unaffected by
            // Time.timeScale, before typing. Later lines only clear and switch sides.
            if (isFirstLine)
            {
                SetSentenceTalker(characterTag, "", false);
                yield return new WaitForSecondsRealtime(1f);
                isFirstLine = false;
            }
            else
            {
                SetSentenceTalker(characterTag, "", true);
            }
            // Kept in a variable so that the submit handler below can stop the typing midway.
            coroutine = StartCoroutine(TextAutotype.DoRunLine(characterTag, subText, currentTextSpeed, outcover));
            waitConfirm = true;
            // During typing the next button is not interactable (OnPreReceiveLine), so the first
            // submit stops the typing and shows the full line. A submit after OnReceiveLineEnd
            // re-enables the button ends the wait.
            submitAction = () =>
            {
                if (nextBtn.interactable == false)
                {
                    if (coroutine != null)
                    {
                        // 测试了除了回调的各种清理，文字还是会继续。。只能直接用暴力的方式直接强制结束了
                        StopCoroutine(coroutine);
                    }
                    RunLineImmediately();
                }
                else
                {
                    waitConfirm = false;
                }
            };

            yield return new WaitUntil(() => !waitConfirm);// 等玩家确认，或者因为玩家强制输入，文字自动输出完毕
            submitAction = null;
            // A pending actionBeforeClose takes the place of onLineComplete, so Yarn stays paused
            // after this line.
            if (actionBeforeClose != null)
            {
                actionBeforeClose.Invoke();
                actionBeforeClose = null;
            }
            else
            {
                onLineComplete?.Invoke();
            }
        }

		/// <summary>
		/// Hides both holders, then shows each holder whose role is non-null and sets its portrait.
		/// A null role leaves that side empty.
		/// </summary>
		private void UpdateRoleSprites(ConversationRole leftRole, ConversationRole rightRole)
        {
            
            leftHolder.gameObject.SetActive(false);
            rightHolder.gameObject.SetActive(false);
			if(leftRole != null)
            {
                if (!leftHolder.gameObject.activeSelf)
                {
                    leftHolder.gameObject.SetActive(true);
                }
				img_firstSpeaker.sprite = leftRole.roleSprite;
			}
			if(rightRole != null)
            {
                if (!rightHolder.gameObject.activeSelf)
                {
                    rightHolder.gameObject.SetActive(true);
                }
				img_secSpeaker.sprite = rightRole.roleSprite;
			}
		}

		/// <summary>
		/// Returns the role with this id, or creates one. A new role goes Left if no Left role
		/// exists yet, otherwise Right. For example, Cody then Anling then Guard gives Left, Right,
		/// Right. The scene object is looked up for Anling or Cody, then in the character table,
		/// then through the scene NPC proxy by tag.
		/// </summary>
		private ConversationRole FindOrCreateRole(string characterTag)
		{
			ConversationRole left = _roles.FirstOrDefault(x => x.roleId == characterTag);
			if(left == null)
            {
				Side side = _roles.Any(x=>x.side==Side.Left) ? Side.Right : Side.Left;
                GameObject go = null;
                if (characterTag == "Anling")
                {
                    var anling = CharacterService.GetAnling();
                    if (anling != null)
                    {
                        go = anling.Entity;
                    }
                }
                else if (characterTag == "Cody")
                {
                    var cody = CharacterService.GetCody();
                    if (cody != null)
                    {
                        go = cody.Entity;
                    }
                }
                // 如果有自定义NPC
                else if (_characterTable != null && _characterTable.Contains(characterTag))
                {
                    
                    // Yields null when the table value is not a GameObject, which leads to the
                    // sprite fallback below.
                    go = _characterTable[characterTag] as GameObject;
                }
                else
                {
                    // 油猴PC案件配置的NPC
                    var proxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxyByTag(characterTag);
                    if (proxy != null && proxy._controller != null)
                    {
                        go = proxy._controller.gameObject;
                    }
                }
                Sprite roleSprite = null;
                if (go != null)
                {
                    NPCController controller = go.GetComponentInChildren<NPCController>();
                    if (controller != null)
                    {
                        roleSprite = controller.RoleSprite;
                    }
                }

                // Without an NPC portrait, the sprite is loaded by the key "<tag>_Normal".
                if (roleSprite == null)
                {
                    var PlayerId = characterTag;
                    roleSprite = LoadRoleSpriteById(PlayerId, "Normal");
                }
                left = new ConversationRole()
                {
                    roleId = characterTag,
                    roleSprite = roleSprite,
					side = side,
                    go = go,
				};
				_roles.Add(left);
            }
			return left;
		}

		/// <summary>
		/// Shows options in the given panel on the main player's side and hides the normal dialogue
		/// boxes. It then waits until some option's action calls SelectOption. Any node jump made
		/// in that action happens before onComplete runs, so a blocking command lets Yarn continue
		/// in the chosen node.
		/// </summary>
		IEnumerator DoRunOptions(BranchOptions useBranchOption, Option[] options, System.Action onComplete)
        {
            var playerId = WorldService.GetMainPlayerType().ToString();
            var mainPlayerRole = FindOrCreateRole(playerId);
            CalculateSideAndUpdateRoleSprites(mainPlayerRole);

            normalDialogue_L.SetActive(false);
            normalDialogue_R.SetActive(false);
            currentState = YarnState.BranchOption;
            // 显示选项分支
            useBranchOption.SetActive(true);
            text_firstSpeaker.text = null;
            text_secSpeaker.text = null;
            confirmOption = useBranchOption.Confirm;
            for (int i = 0; i < options.Length; ++i)
            {
	            var option = options[i];
                // Panel slots are filled by index. Slot count and unused slots are handled by
                // BranchOptions.
                useBranchOption.SetOptions(i, option.text, option.icon, option.action);
            }

            waitingForOptionSelection = true;
            // Submit confirms the panel's current highlight. The wait itself still ends only
            // through SelectOption.
            submitAction = () =>
            {
	            if (currentState == YarnState.BranchOption)
	            {
		            if(confirmOption != null && confirmOption.Invoke())
		            {
			            confirmOption = null;
			            currentState = YarnState.Normal;
		            }
	            }
            };

            while (waitingForOptionSelection)
            {
                yield return null;
            }
			
            useBranchOption.SetActive(false);
            currentState = YarnState.Normal;

            onComplete?.Invoke();
        }

		/// <summary>
		/// Makes the speaker's side current and redraws both portraits. On the side that is not
		/// speaking it keeps the role whose sprite is already shown: OrderBy on a bool puts matches
		/// last, so LastOrDefault picks a match, or else the last role created on that side. The
		/// first variable ends up as the left role and the second as the right role.
		/// </summary>
		private void CalculateSideAndUpdateRoleSprites(ConversationRole speakerRole)
		{
			// speak current side
            SetSide(speakerRole.side);
            // opposite side
			ConversationRole selectedRoleWithOppositeSide;
            if (speakerRole.side == Side.Left)
            {
	            selectedRoleWithOppositeSide = speakerRole;
            }
            else
            {
                // For example, with Right roles [Guard, Anling] and the Guard sprite shown, the
                // order becomes [Anling, Guard] and Guard stays.
                selectedRoleWithOppositeSide = _roles.Where(x => x.side == Side.Left).OrderBy(x => x.roleSprite == img_firstSpeaker.sprite).LastOrDefault();
            }

            ConversationRole speakerRoleWithOppositeSide;
            if (speakerRole.side == Side.Right)
            {
	            speakerRoleWithOppositeSide = speakerRole;
            }
            else
            {
                speakerRoleWithOppositeSide = _roles.Where(x => x.side == Side.Right).OrderBy(x => x.roleSprite == img_secSpeaker.sprite).LastOrDefault();
            }

            UpdateRoleSprites(selectedRoleWithOppositeSide, speakerRoleWithOppositeSide);
        }

        private void OnDialogFinish()
        {
            isFirstLine = true;
        }

        private void RegisterServiceImpl()
        {
            DialogueService.StartConversationImpl = ShowConversation;
        }

        private void UnregisterServiceImpl()
        {
            DialogueService.StartConversationImpl = null;
        }

        /// <summary>
        /// Sends [program, start node], which OnReceiveData reads as args[0] and args[1].
        /// </summary>
        private void ShowConversation(YarnProgram yarnProgram, string title)
        {
            GameUI.Instance.Dialog.Show(nameof(Dialog_YarnConversation)).SendData(new object[] { yarnProgram, title });
        }

        /// <summary>
        /// Arguments are either [GameObject flow] for Bolt, or [YarnProgram, start node, optional
        /// AotDictionary character table, optional bool]. The three line listeners added here are
        /// removed again in Close. The Yarn path needs a bound runner.
        /// </summary>
        private void OnReceiveData(object[] args)
        {
            cancelBtn.gameObject.SetActive(false);
            _textAutotype.onLinePreStart.AddListener(OnPreReceiveLine);
            _textAutotype.onLineUpdate.AddListener(OnReceiveLineGradually);
            _textAutotype.onLineEnd.AddListener(OnReceiveLineEnd);
            _textAutotype.onFirstLine.AddListener(OnFirstLine);
            lineCount = 0;
            currentState = YarnState.Normal;
            _animator.Play("DialogAnim_YarnC_Start");

            // Bolt流程驱动的对话
            if (args[0] is GameObject flowObject)
            {
                _instructionEnumerator = new BoltInstructionEnumerator(flowObject);
                CustomEvent.Trigger(flowObject, "DialogueStart", _instructionEnumerator);
                RunNextInstruction();
                return;
            }

            var yarnProgram = args[0] as YarnProgram;
            var startNode = args[1] as string;
            if (args.Length >= 3)
            {
                _characterTable = args[2] as AotDictionary;
            }
            // When the fourth argument is true, the sofa minigame is ended after the conversation
            // closes.
            if (args.Length >= 4 && (bool)args[3])
            {
                actionAfterClose = () => { MiniGameService.EndSofaMiniGame(); };
            }
            DialogueService.StartDialogYarnConversation();
            pendingYarnProgram = yarnProgram;
            pendingStartNode = startNode;
            // The program is added to the runner only once. The start node is then reported
            // through the "KeyInfo_CheckYarnNode" event.
            AddYarnProgramIfNotExist(pendingYarnProgram);
            yarnRunner.StartDialogue(pendingStartNode);
            global::Undying.Service.EventService.Trigger("KeyInfo_CheckYarnNode", pendingStartNode);
        }

        /// <summary>
        /// Takes the next Bolt instruction. A LineInstruction runs through DoRunLine and calls back
        /// here when confirmed. When the enumerator is exhausted, the conversation closes.
        /// </summary>
        private void RunNextInstruction()
        {
            if (_instructionEnumerator.MoveNext())
            {
                if (_instructionEnumerator.Current is LineInstruction lineInstruction)
                {
                    StartCoroutine(DoRunLine(lineInstruction.Text, () => { RunNextInstruction(); }));
                }
            }
            else
            {
                Close();
            }
        }

        private void AddYarnProgramIfNotExist(YarnProgram yarnProgram)
        {
            if (!yarnRunner.yarnScripts.Contains(yarnProgram))
            {
                yarnRunner.Add(yarnProgram);
            }
        }

        /// <summary>
        /// Detaches the line listeners, clears both texts, plays the end animation and fires
        /// onDialogComplete, which resets isFirstLine. Hiding the dialog and the remaining cleanup
        /// happen in AnimEvent_End.
        /// </summary>
        private void Close()
        {
            _textAutotype.onLinePreStart.RemoveListener(OnPreReceiveLine);
            _textAutotype.onLineUpdate.RemoveListener(OnReceiveLineGradually);
            _textAutotype.onLineEnd.RemoveListener(OnReceiveLineEnd);
            text_firstSpeaker.text = null;
            text_secSpeaker.text = null;
            _animator.Play("DialogAnim_YarnC_End");
            _textAutotype.onDialogComplete?.Invoke();
            DialogueService.StopDialogYarnConversation();
        }

        /// <summary>
        /// Sets the node and resumes Yarn immediately. SetNode below only sets it and leaves
        /// resuming to the current flow, such as an option's blocking command.
        /// </summary>
        public void JumpToNode(string node)
        {
            yarnRunner.Dialogue.SetNode(node);
            YarnRunner.Dialogue.Continue();
        }

        public void SetNode(string node)
        {
            yarnRunner.Dialogue.SetNode(node);
        }

        private void OnFirstLine(string firstSpeaker)
        {
        }

        /// <summary>
        /// Disabling the button here makes the first submit in DoRunLine skip the typing instead of
        /// confirming.
        /// </summary>
        public void OnPreReceiveLine(string characterTag)
        {
            nextBtn.interactable = false;
        }

        /// <summary>
        /// Replaces "&lt;GameHighScore&gt;" with the best of the three minigame high scores,
        /// clamped to 30..99999. For example, scores 12, 0 and 5 give 30, and 150000 gives 99999.
        /// The text goes to the current side's box.
        /// </summary>
        public void OnReceiveLineGradually(string text)
        {
            Regex regex = new Regex(@"<GameHighScore>");
            if (regex.IsMatch(text))
            {
                int karDarDowFarmerScore = PublicSave.Instance.highScore_GunRabbit;
                int rabitApocalyseScore = PublicSave.Instance.highScore_RabbitApocalyse;
                int superBombFarmerScore = PublicSave.Instance.highScore_SuperBombFarmer;
                int value =
                    Mathf.Clamp(Mathf.Max(karDarDowFarmerScore, Mathf.Max(rabitApocalyseScore, superBombFarmerScore)),
                        30, 99999);
                text = regex.Replace(text, value.ToString());
            }

            if (currentSide == Side.Left)
            {
                text_firstSpeaker.text = text;
            }
            else
            {
                text_secSpeaker.text = text;
            }
        }

        public void OnReceiveLineEnd()
        {
            nextBtn.interactable = true;
        }

        /// <summary>
        /// Text before the first colon, or empty if there is none. For example, "Cody:Hi: there"
        /// gives "Cody".
        /// </summary>
        private string GetCharacterTag(string text)
        {
            int index = text.IndexOf(":", StringComparison.Ordinal);
            if (index == -1)
            {
                return string.Empty;
            }
            return text.Substring(0, index);
        }

        /// <summary>
        /// Text after the first colon, so "Cody:Hi: there" gives "Hi: there". Without a colon the
        /// whole text is returned.
        /// </summary>
        private string RemoveCharacterTag(string text)
        {
            int index = text.IndexOf(":", StringComparison.Ordinal);
            if (index == -1)
            {
                return text;
            }
            return text.Substring(index + 1);
        }

        /// <summary>
        /// Takes "Left,Right", where either tag may be empty. More than two tags logs an error and
        /// uses the first two. Each named role is forced onto its side and its portrait is reloaded
        /// as "&lt;sprite id&gt;_Normal", overriding the side FindOrCreateRole first gave it.
        /// </summary>
        public void SetTalkers(string[] talkerMsg)
        {
            var talkers = talkerMsg[0].Split(',');
            if (talkers.Length > 2)
            {
                Debug.LogErrorFormat("Has {0} talkers In Conversation", talkers.Length);
            }
            var leftTag = talkers[0];
            var rightTag = talkers[1];
            if (!string.IsNullOrEmpty(leftTag))
            {
                var leftId = ResolveSpeakerTag(leftTag);
                var leftRole = FindOrCreateRole(leftId);
                leftRole.side = Side.Left;
                leftRole.roleSprite = LoadRoleSpriteById(GetTalkerSpriteId(leftId), "Normal");
            }
            if (!string.IsNullOrEmpty(rightTag))
            {
                var rightId = ResolveSpeakerTag(rightTag);
                var rightRole = FindOrCreateRole(rightId);
                rightRole.side = Side.Right;
                rightRole.roleSprite = LoadRoleSpriteById(GetTalkerSpriteId(rightId), "Normal");
            }

            // Maps Actor and Partner the same way as DoRunLine.
            string ResolveSpeakerTag(string speakerTag)
            {
                if (speakerTag == "Actor")
                {
                    return WorldService.GetMainPlayerType().ToString();
                }
                if (speakerTag == "Partner")
                {
                    return WorldService.GetMainPlayerType() == MemberType.Cody ? MemberType.Anling.ToString() : MemberType.Cody.ToString();
                }
                return speakerTag;
            }
        }

        /// <summary>
        /// Takes "id,state" and loads the "id_state" sprite straight into that role's holder. The
        /// role's stored sprite is unchanged, so the next line's redraw in UpdateRoleSprites brings
        /// the stored portrait back. More than two parameters logs and ignores the command.
        /// </summary>
        private void SetAnimation(string[] animationMsg)
        {
            var animationParams = animationMsg[0].Split(',');
            if (animationParams.Length > 2)
            {
                Debug.LogErrorFormat("Animation Command Error:" + animationMsg?.ToString());
                return;
            }
            var characterId = animationParams[0];
            var state = animationParams[1];
            var sprite = LoadRoleSpriteById(characterId, state);
            if (FindOrCreateRole(characterId).side == Side.Left)
            {
                img_firstSpeaker.sprite = sprite;
            }
            else
            {
                img_secSpeaker.sprite = sprite;
            }
        }

        public void HalfHideConversation()
        {
            _animator.Play("DialogAnim_YarnC_HalfHide");
        }

		/// <summary>
		/// Format: "Speaker|Flag|Flag,node1/icon,node2,...". The first part holds the speaker tag
		/// and the flags "Random" or "CodyAffect". Each later part is a node name, shown as its
		/// translation, plus an optional icon. Picking one hides the warning, sets the Yarn node,
		/// ends the panel and fires "KeyInfo_CheckYarnNode".
		/// </summary>
		public void BranchOption(string[] parameters, Action onComplete)
        {
            var splitParam = parameters[0].Split(',');
            var option = splitParam[0].Split('|');
            var customOptions = new List<string>();
            bool _needRandom = false;
            bool _needAffectReduce = false;
            for (int i = 0; i < option.Length; i++)
            {
                if (option[i] == "Random")
                {
                    _needRandom = true;
                }
                else if (option[i] == "CodyAffect")
                {
                    _needAffectReduce = true;
                }
            }
            customOptions.AddRange(splitParam.Skip(1));
            if (_needAffectReduce)
            {
                int _reduceCount = CodyAffectionEventService.GetAffectionEventOptionReduceCount();
                // Removes up to the reduce count of random options but never the first, and stops
                // at one option. For example, four options with a count of 2 leave the first and
                // one other.
                for (int i = 0; i < _reduceCount; i++)
                {
                    if (customOptions.Count <= 1)
                        break;

                    int _removeIndex = UnityEngine.Random.Range(1, customOptions.Count);//第一个选项不会被删除，至少会保证剩下一个对话选项
                    customOptions.RemoveAt(_removeIndex);
                }
            }

            // An empty speaker keeps the current side for the panel.
            var speakerTag = option[0];//没有指定演讲者的话，设置为演讲者
            speakerTag = speakerTag == "Actor" ? WorldService.GetMainPlayerType().ToString() : speakerTag;
            Side side = currentSide;//如果没有指定演讲者的话，使用currentSide
            if (!string.IsNullOrEmpty(speakerTag))
            {
	            var speakerRole = FindOrCreateRole(speakerTag);
	            SetSide(speakerRole.side);
	            side = speakerRole.side;
			}

            var useBranchOption = side == Side.Left ? ob_OptionBranchesLeft : ob_OptionBranchesRight;
            var options = customOptions.Select(x => new Option()
            {
                text = LanguageService.GetTranslation(x.Split('/')[0]),
                action = () =>
                {
                    if (WarningPanel.activeSelf)
                        WarningPanel.SetActive(false);

                    SelectOption(0, y =>
                    {
                        yarnRunner.Dialogue.SetNode(x.Split('/')[0]);
                    });

                    global::Undying.Service.EventService.Trigger("KeyInfo_CheckYarnNode", x.Split('/')[0]);
                },
                icon = x.Split('/').Length > 1 ? x.Split('/')[1] : string.Empty
            }).ToArray();
            if (_needRandom)
            {
                // Swaps each index i with one drawn from [i, Length-2], since the int Range max is
                // exclusive. With A, B, C the last option C stays in place and only A and B can
                // swap.
                for (int i = 0; i < options.Length - 1; i++)
                {
                    Option temp = options[i];
                    int randomIndex = UnityEngine.Random.Range(i, options.Length - 1);
                    options[i] = options[randomIndex];
                    options[randomIndex] = temp;
                }
            }
            StartCoroutine(DoRunOptions(useBranchOption, options, onComplete));
        }

        /// <summary>
        /// Like BranchOption without flags, icons or blocking. Each remaining comma part is a node
        /// name whose translation is shown, and picking it sets that node.
        /// </summary>
        public void CodyCaveBranchOption(string[] parameters)
        {
            var splitParam = parameters[0].Split(',');
            var option = splitParam[0].Split('|');
            var speakerTag = option[0];
            if (speakerTag == "Actor")
                speakerTag = global::Undying.Service.WorldService.GetMainPlayerType().ToString();
            var speakerRole = FindOrCreateRole(speakerTag);
            SetSide(speakerRole.side);
            var side = currentSide;
            var useBranchOption = side == Side.Left ? ob_OptionBranchesLeft : ob_OptionBranchesRight;
            var options = splitParam.Skip(1)
                .Select(x => new Option() { text = LanguageService.GetTranslation(x), action = () => { SelectOption(0, y => { yarnRunner.Dialogue.SetNode(x); }); } }).ToArray();
            StartCoroutine(DoRunOptions(useBranchOption, options, null));
        }

        //与NPC互动选项触发
        private void NPCInteractBranchOption(string[] parameters, Action onComplete)
        {
            NPCController controller = null;
            if (parameters.Length > 0)
            {
                string characterId = parameters[0];
                if (_characterTable != null)
                {
                    if (_characterTable.Contains(characterId))
                    {
                        controller = (_characterTable[characterId] as GameObject).GetComponentInChildren<NPCController>();
                    }
                }
                else
                {
                    NPCSystemCore.NPCSceneProxy proxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(characterId);
                    if (proxy != null)
                    {
                        controller = proxy._controller;
                    }
                    else
                    {
                        Debug.LogError("无法获取SceneProxy,characterId:" + characterId);
                    }
                }
            }

            if (controller == null && _characterTable != null && _characterTable.Count > 0)
            {
                foreach (var value in _characterTable.Values)
                {
                    controller = (value as GameObject).GetComponentInChildren<NPCController>();
                    if (controller != null)
                    {
                        break;
                    }
                }
            }

            if (controller == null)
            {
                Debug.LogError("无法找到NPC");
                return;
            }
            IConversationInteractOption[] options = controller.GetConversationInteractOptions();
            List<Option> yarnOptions = new List<Option>();
            foreach (var interactOption in options)
            {
                Option yarnOption = ConvertToOption(interactOption);
                yarnOptions.Add(yarnOption);
            }

            if (yarnOptions.Count == 0)
            {
                // 没有交互选项，直接结束对话
                onComplete?.Invoke();
                return;
            }
            StartCoroutine(DoRunOptions(ob_OptionBranchesLeft, yarnOptions.ToArray(), onComplete));
        }

        //对白内直接呼出小游戏的选项
        private void BranchOptionCallBack_SofaGame(string msg)
        {
            // The name comes from SofaGameType.ToString in GameBranchOption, so Enum.Parse
            // receives a valid member. The conversation closes before the game is selected.
            SofaGameType type = (SofaGameType)Enum.Parse(typeof(SofaGameType), msg);
            Close();
            MiniGameService.SelectGameType(type);
        }

        /// <summary>
        /// Shows the translated text of the first parameter in the warning panel. Option actions
        /// hide the panel again when they are picked.
        /// </summary>
        private void ShowWarning(string[] msg)
        {
            var drawEndingType = msg[0];
            warningText.text = Language.GetTheTranslation(drawEndingType);
            WarningPanel.SetActive(true);
            return;
        }

        /// <summary>
        /// Takes "Type,arg". JumpTo jumps to the node arg. End does nothing. GetQuestion jumps to
        /// the next question node, or closes when none is left. Any other type logs every
        /// parameter.
        /// </summary>
        private void DrawEnding(string[] msg)
        {
            var splitParam = msg[0].Split(',');
            var drawEndingType = splitParam[0];
            string node;
            switch (drawEndingType)
            {
                case "JumpTo":
                    node = splitParam[1];
                    JumpToNode(node);
                    break;
                case "End":
                    break;
                case "GetQuestion":
                    {
                        //向CacheData索要随机题目
                        var tagetNode = MiniGameCtrlSystem.Instance.GetNextQuestion();
                        if (string.IsNullOrEmpty(tagetNode))
                        {
                            Close();
                        }
                        else
                        {
                            JumpToNode(tagetNode);
                        }
                    }
                    break;
                default:
                    {
                        for (int i = 0; i < msg.Length; i++)
                        {
                            Debug.LogError(i + "," + msg[i]);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The first parameter must parse as an int, which is passed as the affection change.
        /// </summary>
        public void CodyAffection(string[] msg)
        {
            var affection = msg[0];
            CodyAffectionEventService.ChangeCodyAffection(int.Parse(affection), CodyChangeAffectionInformType.NarrativeMessage);
        }

        /// <summary>
        /// Shows the cancel button and stores its target node.
        /// </summary>
        public void JumpCancel(string[] cancelMsg)
        {
            cancelBtn.gameObject.SetActive(true);
            cancelJumpTarget = cancelMsg[0];
        }

        /// <summary>
        /// Plays the first comma segment as a one-shot sound at the main camera's position. An
        /// empty name plays nothing.
        /// </summary>
        public void PlaySFX(string[] msg)
        {
            var sfxName = msg[0].Split(',')[0];
            if (string.IsNullOrEmpty(sfxName))
                return;
            SoundPlayer.PlayOneShot(sfxName, Camera.main.transform.position);
        }

        /// <summary>
        /// The NPC id comes from the Yarn variable $npcId. If the NPC's raid flag is set, an item
        /// requirement dialog opens with the raid cost. Its confirm callback completes the raid,
        /// clears the flag and then takes each cost item from the inventory. Without the flag, a
        /// normal-AI NPC starts a raid.
        /// </summary>
        private void Raid(string[] msg)
        {
            string npcId = yarnRunner.variableStorage.GetValue("$npcId").AsString;
            NPCSystemCore.NPCSceneProxy proxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(npcId);
            NPCController controller = proxy._controller;
            if (controller.NpcBlackboard._raidFlag)
            {
                SceneNPCMark generator = proxy.Generator;
                RaidData data = generator.GetRaidData;
                List<ConsumeItemData> costList = RaidData.GetConsumeList(data);
                // 打开提供物品窗口
                GameUI.Instance.Dialog.Show("Dialog_ItemRequirement").SendData(new object[]
                {
                    ItemRequirementType.Raid,
                    true,
                    false,
                    new ActionVoidContainer(() =>
                    {
                        data.RaidSuccess_Door();
                        controller.NpcBlackboard._raidFlag = false;
                        for (int i = 0; i < costList.Count; ++i)
                        {
                            InventoryService.TryProvideInventoryItem(costList[i].itemId, costList[i].consumeCount,
                                null, out var _);
                        }
                    }),
                    new ActionVoidContainer(() => { Debug.LogError("RaidSuccess"); }),
                    costList,
                    Language.GetTheTranslation("UI_Factory_Raid_Title"),
                    Language.GetTheTranslation("UI_Factory_Raid_Des")
                });
            }
            else
            {
                NPCControllerNormalAI ai = controller as NPCControllerNormalAI;
                if (ai != null)
                {
                    ai.StartRaid();
                }
            }
        }

        /// <summary>
        /// Unlike Raid, the NPC id is the command parameter. Only a normal-AI NPC runs its mission
        /// action.
        /// </summary>
        private void Mission(string[] msg)
        {
            string npcId = msg[0];
            NPCSystemCore.NPCSceneProxy proxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(npcId);
            NPCController controller = proxy._controller;
            NPCControllerNormalAI ai = controller as NPCControllerNormalAI;
            if (ai != null)
            {
                ai.InteractableMission.OnAction();
            }
        }

        /// <summary>
        /// Deferred until the conversation has closed. $npcId is read at that moment, not when the
        /// command runs.
        /// </summary>
        private void FaceDownFaceUp(string[] msg)
        {
            actionAfterClose = () =>
            {
                string npcId = yarnRunner.variableStorage.GetValue("$npcId").AsString;
                NPCSystemCore.NPCSceneProxy proxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(npcId);
                NPCController controller = proxy._controller;
                UIService.OpenFaceDownFaceUpWindow(controller);
            };
        }
        
        /// <summary>
        /// Also deferred until close. The help window gets the command's first parameter as its
        /// content.
        /// </summary>
        private void Help(string[] msg)
        {
            actionAfterClose = () =>
            {
                string content = msg[0];
                string npcId = yarnRunner.variableStorage.GetValue("$npcId").AsString;
                NPCSystemCore.NPCSceneProxy proxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(npcId);
                NPCController controller = proxy._controller;
                UIService.OpenHelpWindow(controller, content);
            };
        }
        
        /// <summary>
        /// Declares war on the NPC named by the first parameter right away.
        /// </summary>
        private void Fight(string[] msg)
        {
            string npcId = msg[0];
            NPCSystemCore.NPCSceneProxy proxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(npcId);
            NPCController controller = proxy._controller;
            NPCService.DeclareWar(controller);
        }

        /// <summary>
        /// Clears both texts, puts the panel on the speaker's side and lists the sofa minigames
        /// that MiniGameService allows, in a fixed order. Picking one closes the conversation and
        /// starts that game before onComplete lets Yarn continue.
        /// </summary>
        public void GameBranchOption(string[] msg, System.Action onComplete)
        {
            Text process = text_firstSpeaker;
            Text score = text_secSpeaker;
            text_secSpeaker.text = null;
            text_firstSpeaker.text = null;
            string speakerTag = msg[0].Split(',')[0];
            if (speakerTag == "Actor")
                speakerTag = global::Undying.Service.WorldService.GetMainPlayerType().ToString();
            var speakerRole = FindOrCreateRole(speakerTag);
            SetSide(speakerRole.side);
            var side = currentSide;
            var useBranchOption = side == Side.Left ? ob_OptionBranchesLeft : ob_OptionBranchesRight;
            List<Option> options = new List<Option>();
            SofaGameType[] gameTypes = new SofaGameType[] { SofaGameType.GunRabbit, SofaGameType.SuperBombFarmer, SofaGameType.RabbitApocalyse };

            foreach (var gameType in gameTypes)
            {
                if (!MiniGameService.CanPlayGameType(gameType))
                    continue;
                var op = new Option()
                {
                    text = LanguageService.GetTranslation(gameType.ToString()),
                    action = () => { SelectOption(0, x => BranchOptionCallBack_SofaGame(gameType.ToString())); }
                };
                options.Add(op);
            }
            StartCoroutine(DoRunOptions(useBranchOption, options.ToArray(), onComplete));
        }

        /// <summary>
        /// Only the exact string "true" counts a correct answer, and only while a BookGame is
        /// playing.
        /// </summary>
        private void ReadAnswer(string[] msg)
        {
            if (msg[0] == "true")
            {
                var bookGame = MiniGameCtrlSystem.Instance.CurrentPlayingGame as BookGame;
                if (bookGame != null)
                {
                    bookGame.AddCorrectCount();
                }
            }
        }

        /// <summary>
        /// Clears both boxes and switches to the speaker's side, then writes the content, with the
        /// same high-score substitution, into the new side's box. DoRunLine passes empty content,
        /// so there it only clears and switches.
        /// </summary>
        private void SetSentenceTalker(string tag, string content, bool playAnimation)
        {
            text_firstSpeaker.text = null;
            text_secSpeaker.text = null;
            Regex regex = new Regex(@"<GameHighScore>");
            if (regex.IsMatch(content))
            {
                int karDarDowFarmerScore = PublicSave.Instance.highScore_GunRabbit;
                int rabitApocalyseScore = PublicSave.Instance.highScore_RabbitApocalyse;
                int superBombFarmerScore = PublicSave.Instance.highScore_SuperBombFarmer;
                int value =
                    Mathf.Clamp(Mathf.Max(karDarDowFarmerScore, Mathf.Max(rabitApocalyseScore, superBombFarmerScore)),
                        30, 99999);
                content = regex.Replace(content, value.ToString());
            }

            var speakerRole = FindOrCreateRole(tag);
            SetSide(speakerRole.side);
            //当一个角色说话的时候，另一个角色的头像不变
            if (currentSide == Side.Left)
            {
                text_firstSpeaker.text = content;
            }
            else
            {
                text_secSpeaker.text = content;
            }

            tempHoldContent = content;
        }

		// Temp: 对话中加了左右选项按钮，但点这两个按钮居然会自动触发next的动作，暂时通过获取这个分支选项来解决
		public BranchOptions GetBranchOptions()
        {
			return ob_OptionBranchesLeft;
		}

        #region btnAction
		private void OnSubmit()
        {
            submitAction?.Invoke();
        }

		private void OnCancel()
		{
			cancelAction?.Invoke();
		}
        #endregion

	 #region anim
		/// <summary>
		/// Plays the start animation of the current side and moves that holder to last sibling, so
		/// it draws on top.
		/// </summary>
		public void AnimEvent_Start()
        {
            if (currentSide == Side.Left)
            {
                
                _animator.Play("DialogAnim_YarnC_Start_LeftTalk");
                leftHolder.transform.SetAsLastSibling();
            }
            else
            {
                _animator.Play("DialogAnim_YarnC_Start_RightTalk");
                rightHolder.transform.SetAsLastSibling();
            }
        }

        public void AnimEvent_StartComplete()
		{
		}

        public void AnimEvent_EndBegin()
        {
        }

        /// <summary>
        /// Teardown after the end animation: hide the dialog, run actionAfterClose once, clear the
        /// table and roles, hide both portraits, release every Addressables handle and empty the
        /// sprite cache so no released sprite is reused.
        /// </summary>
        public void AnimEvent_End()
        {
            GameUI.Instance.Dialog.Hide(nameof(Dialog_YarnConversation));
            actionAfterClose?.Invoke();
            actionAfterClose = null;
            _characterTable = null;
            _roles.Clear();
            leftHolder.gameObject.SetActive(false);
            rightHolder.gameObject.SetActive(false);
            foreach (var handle in _dynamicLoadHandles)
            {
                Addressables.Release(handle);
            }
            _dynamicLoadHandles.Clear();
            _headSpriteTable.Clear();
        }
        #endregion

        #region Input
		private void OnInitInputDeviceListen()
		{
			// Applies the current device first, then listens for changes.
			OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {

        }
		#endregion

        public void SetActionAfterClose(Action action)
        {
            actionAfterClose = action;
        }

        public void SetActionBeforeClose(Action action)
        {
            // A handler set here replaces the completion of the next confirmed line (see
            // DoRunLine).
            actionBeforeClose = action;
        }


        private void OutPutLog(string content)
        {
        }

        private void OnNodeComplete(string node)
        {
            OnNodeCompleteEvent?.Invoke(node);
        }
        /// <summary>
        /// Closes only when the runner reports the whole dialogue done, not after each node.
        /// </summary>
        private void OnDialogueComplete()
        {
            // 结束的时候才关闭，中间阶段不需要关闭
            Close();
        }

        /// <summary>
        /// Sets $random_index to "option{k}" with k uniform in 1..N, because the int Range max is
        /// exclusive. For example, N = 3 gives option1, option2 or option3.
        /// </summary>
        private void RandomIndex(string[] parameters)
        {
            int value = Int32.Parse(parameters[0]);
            int index = UnityEngine.Random.Range(1, value+1);
            yarnRunner.variableStorage.SetValue("$random_index", $"option{index}");
            var drawResult = yarnRunner.variableStorage.GetValue("$random_index");
            OutPutLog(drawResult.AsString);
        }

        /// <summary>
        /// Stores target day minus current day in $DaysToDay. For example, target 10 and current 7
        /// gives 3. A past day gives a negative value.
        /// </summary>
        private void DaysToDay(string[] parameters)
        {
            int targetDay = int.Parse(parameters[0]);
            var currentDay = TimeService.GetCurrentDay();
            var dayToday = targetDay - currentDay;
            yarnRunner.variableStorage.SetValue("$DaysToDay", dayToday);
            var drawResult = yarnRunner.variableStorage.GetValue("$DaysToDay");
            OutPutLog(drawResult.AsString);
        }

        private void LowestAttributeIndex(string[] msg)
        {
            var cody = CharacterService.GetCody();
            float hp = cody.GetAttributeValue("Hp");
            float attractPow = cody.GetAttributeValue("Ap");
            float hunger = cody.GetAttributeValue("Hunger");
            float thirsty = cody.GetAttributeValue("Thirsty");
			float health = cody.GetAttributeValue("Health");

			// The checks run in a fixed priority, not by lowest value. Hp < 50 gives 1, Health <
			// 30 gives 5, Hunger < 20 gives 3, Thirsty < 20 gives 4, Ap < 30 gives 2, otherwise 6.
			// For example, hp 80, health 25 and hunger 10 give option5.
			int option = 0;
			if (hp < 50)
			{
				option = 1;
			}
			else if (health < 30)
			{
				option = 5;
			}
			else if (hunger < 20)
			{
				option = 3;
			}
			else if(thirsty < 20)
			{
				option = 4;
			}
			else if (attractPow < 30)
			{
				option = 2;
			}
			else
			{
				option = 6;
			}
			yarnRunner.variableStorage.SetValue("$CodyAttri_Emergency", $"option{option}");
			var drawResult = yarnRunner.variableStorage.GetValue("$CodyAttri_Emergency");
			OutPutLog(drawResult.AsString);
		}

        #region ProvideMaterial
        /// <summary>
        /// Takes [itemId, count]. The coroutine runs on the runner's GameObject, and Yarn waits
        /// until the window closes.
        /// </summary>
        private void ProvideMaterial(string[] args, Action onComplete)
        {
	        var itemId = args[0];
	        var count = int.Parse(args[1]);
	        yarnRunner.StartCoroutine(ProvideMaterialCoroutine(itemId, count, onComplete));
        }
        private IEnumerator ProvideMaterialCoroutine(string itemId, int count, Action onComplete)
        {
            // Pairs the item with how many the common inventory can provide and how many are
            // required.
            var consumeDataArray = new ConsumeItemData[]
            {
                new ConsumeItemData(itemId, InventoryService.CommonInventory.GetCanProvideCount(itemId), count),
            };
	        bool? result = null;
	        UIService.OpenProvideMaterialWindow(
	            consumeDataArray,
	            string.Empty, 
	            string.Empty, 
                () =>
		        {
                    Debug.Log("OK");
			        // Confirm stores whether the items were taken, and cancel stores false.
			        // $ProvideMaterialResult is set either way before the wait below ends.
			        if (ProvidePackage(consumeDataArray, out var itemInfos))
			        {
				        result = true;
			        }
			        else
			        {
				        result = false;
			        }
                    yarnRunner.variableStorage.SetValue("$ProvideMaterialResult", result.Value);
		        }, 
                () =>
		        {
                    Debug.Log("Cancel");
			        result = false;
                    yarnRunner.variableStorage.SetValue("$ProvideMaterialResult", result.Value);
                });
            yield return new WaitUntil(() => result.HasValue);

            onComplete?.Invoke();

            // Items with a consume count of zero or less are skipped. The first item that cannot
            // be provided logs an error and makes the result false.
            bool ProvidePackage(ConsumeItemData[] materials, out ItemInfo[] providedItems)
            {
                providedItems = null;
                var provided = new List<ItemInfo>();
                foreach (var material in materials)
                {
                    if (material.consumeCount > 0)
                    {
                        if (!InventoryService.TryProvideInventoryItem(material.itemId, material.consumeCount, null, out var itemInfo))
                        {
                            Debug.LogError("消耗物品" + material.itemId + "失败");
                            return false;
                        }
                        provided.Add(itemInfo);
                    }
                }
                providedItems = provided.ToArray();
                return true;
            }
        }

        #endregion

        private void RunLineImmediately()
        {
            this.TextAutotype.DoRunLineImmediately();
        }

        /// <summary>
        /// Clears the wait flag first, so the DoRunOptions loop ends on its next frame, then runs
        /// the handler with the id.
        /// </summary>
        private void SelectOption(int optionId, Action<int> currentOptionSelectionHandler)
        {
            waitingForOptionSelection = false;
            currentOptionSelectionHandler(optionId);
        }
        /// <summary>
        /// Plays a switch animation and raises a holder only when the side changes. It always shows
        /// just the matching dialogue box and stores the side.
        /// </summary>
        private void SetSide(Side side)
        {
            if (currentSide != side)
            {
                if(side == Side.Left)
                {
                    _animator.Play("DialogAnim_YarnC_SwitchToLeft");
                    leftHolder.transform.SetAsLastSibling();
                }
                else
                {
                    _animator.Play("DialogAnim_YarnC_SwitchToRight");
                    rightHolder.transform.SetAsLastSibling();
                }
            }

            normalDialogue_L.SetActive(side == Side.Left);
            normalDialogue_R.SetActive(side == Side.Right);
            currentSide = side;
        }
        
        /// <summary>
        /// PreConvert runs before Text is read. Picking the option hides the warning, jumps to
        /// jumpToNode if one is set, runs the immediate action and then makes the option's
        /// after-dialogue action the new actionAfterClose.
        /// </summary>
        private Option ConvertToOption(IConversationInteractOption interactOption)
        {
            interactOption.PreConvert();
            Option convertedOption = new Option()
            {
                text = interactOption.Text,
                action = () =>
                {
                    SelectOption(0, y =>
                    {
                        if (WarningPanel.activeSelf)
                            WarningPanel.SetActive(false);
                        if (!string.IsNullOrEmpty(interactOption.jumpToNode))
                        {
                            yarnRunner.Dialogue.SetNode(interactOption.jumpToNode);
                        }

                        interactOption.ActionImmediately?.Invoke();
                        actionAfterClose = interactOption.ActionAfterDialogueComplete;
                    });
                },
                icon = interactOption.iconName
            };
            return convertedOption;
        }

        private Sprite LoadRoleSpriteById(string characterId, string state)
        {
            // Key is "id_state", for example "Cody_Normal".
            string key = characterId + "_" + state;

            // 运行时动态加载
            if (_headSpriteTable.TryGetValue(key, out var sprite))
            {
                return sprite;
            }
            // 动态加载
            AsyncOperationHandle<Sprite> handle = CharacterService.LoadRoleSprite(key);
            // An invalid handle returns null without caching, so the next request tries to load
            // again.
            if (!handle.IsValid())
            {
                return null;
            }
            _dynamicLoadHandles.Add(handle);
            Sprite result = handle.Result;
            // Sprites are cached by "id_state" until the end of each conversation, when the cache
            // is cleared and their handles are released.
            _headSpriteTable.Add(key, result);
            return result;
        }

        #region TestAffection
        private float _testAffection;
        private void TestAffection()
        {
            CodyAffection(new string[1] { _testAffection.ToString() });
        }

        /// <summary>
        /// Anling's portrait depends on her state: mad gives "AnlingZombie" and is checked first,
        /// weak gives "AnlingHalfZombieWeak", otherwise "Anling". Every other tag is returned
        /// unchanged.
        /// </summary>
        private string GetTalkerSpriteId(string speakerTag)
        {
            string characterTag;
            switch (speakerTag)
            {
                case "Anling":
                {
                    var player = CharacterService.GetAnling();
                    if (player is IAnling anling && anling.IsMad)
                    {
                        characterTag = "AnlingZombie";
                    }else if (player != null && player.IsWeak)
                    {
	                    characterTag = "AnlingHalfZombieWeak";
                    }
                    else
                    {
                        characterTag = "Anling";
                    }
                    break;
                }
                default:
                {
                    characterTag = speakerTag;
                    break;
                }
            }
            return characterTag;
        }
        #endregion
    }
#endregion

}
