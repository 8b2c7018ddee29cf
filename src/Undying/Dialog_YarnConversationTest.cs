/*
 * Runs a Yarn Spinner dialogue UI with two portrait holders, one on each side, and types each line
 * into the text box of the side that is speaking. The DialogueRunner calls RunLine and RunOptions,
 * which start coroutines. These turn the tag before a line's first colon into a role, give that
 * role a side, and then wait for a submit from the button or the input action, which arrives
 * through the shared submitAction delegate. OnReceiveData starts one node from a list of titles.
 * When the close animation reaches AnimEvent_End, roles and loaded sprites are cleared and the
 * next title starts; once the list runs out, the runner is destroyed. SetupDialogueRunner must run
 * first, because every later step reads yarnRunner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ludiq;
using UnityEngine.Serialization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using Yarn;
using Yarn.Unity;
using Button = UnityEngine.UI.Button;
using Debug = UnityEngine.Debug;

namespace Undying
{
    /// <summary>
    /// Acts as the Yarn dialogue view. Yarn lines, options and commands arrive through the
    /// overrides below, and the custom commands are registered in SetCommand.
    /// </summary>
    public class Dialog_YarnConversationTest : DialogueUIBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the most recently awakened instance is the one reachable here.
        /// </summary>
        public static Dialog_YarnConversationTest Instance;
        const string TAG = "[Dialog_YarnConversation] ";

        /// <summary>
        /// Used as the per-character interval when the game language is Simplified or Traditional
        /// Chinese.
        /// </summary>
        [Header("文字刷新速度（每个字符出现的时间间隔）")]
        public float textSpeed = .1f;
        /// <summary>
        /// Per-character interval for every other language; DoRunLine passes one of the two speeds
        /// to TextAutotype.DoRunLine.
        /// </summary>
        public float otherTextSpeed = .1f;
        //角色头像框架
        [FormerlySerializedAs("leftHodler"), Header("Drawing")]
        [SerializeField] private Transform leftHolder;
        [SerializeField] private Transform rightHolder;
        //角色图片
        [SerializeField] private Image img_firstSpeaker;
        [SerializeField] private Image img_secSpeaker;
        //角色背景框
        [SerializeField] private Image bg_firstSpeaker;
        [SerializeField] private Image bg_secSpeaker;
        //角色文本
        [SerializeField] private Text text_firstSpeaker;
        [SerializeField] private Text text_secSpeaker;
        /// <summary>
        /// Subscribed in OnEnable and removed in OnDisable; it fires the same submitAction as
        /// nextBtn.
        /// </summary>
        [SerializeField] private InputActionProperty submit;

        [Header("Button")]
        [SerializeField] Button cancelBtn;
        [SerializeField] Button nextBtn;
        [SerializeField] Image img_next;
        [SerializeField] Text curNode;
        [SerializeField] Text copyTip;
        private Animator _animator;
        //底图
        [Header("FadeFactors")]
        [SerializeField] private Image background;
        //文本框
        [SerializeField] private GameObject normalDialogue_L;
        [SerializeField] private GameObject normalDialogue_R;

        [Header("OptionBranch")]
        //分支组件
        [SerializeField] private BranchOptions ob_OptionBranchesLeft;
        [SerializeField] private BranchOptions ob_OptionBranchesRight;

        [Header("DialogWarning")]
        [SerializeField] private GameObject WarningPanel;
        [SerializeField] private Text warningText;

        [SerializeField] private GameObject yarnRunnerPrefab;
        [SerializeField] private DialogueSystem dialogueSystem;
        /// <summary>
        /// Stays true until the first line of a conversation has been shown. Close and CloseTest
        /// reset it through onDialogComplete and OnDialogFinish.
        /// </summary>
        private bool isFirstLine = true;

        private Text[] text_OptionBranchesLeft;
        private Text[] text_OptionBranchesRight;

        private Image touchAreaImg;
        string tempHoldContent;
        int lineCount;

        public bool CodyCaveDiscovering = false;//第一次潜入地堡的阿宁


        string cancelJumpTarget;


        /// <summary>
        /// Set to BranchOption while an option panel is open; DoConfirmOption does nothing in any
        /// other state.
        /// </summary>
        YarnState currentState;
        /// <summary>
        /// Holds the open panel's Confirm method. When it returns true, it is cleared so that a
        /// second submit cannot confirm again.
        /// </summary>
        private Func<bool> confirmOption = null;
        TextAutotype _textAutotype;
        public Animator Animator => _animator;
        public TextAutotype TextAutotype => _textAutotype;

        public DialogueRunner YarnRunner => yarnRunner;
        public string CurrentYarnNode => yarnRunner.Dialogue.currentNode;
        DialogueRunner yarnRunner;
        global::YarnProgram temp;
        private bool _yarnProgramLoaded;
        /// <summary>
        /// Invoked by AnimEvent_End after the closing animation, before roles are cleared.
        /// </summary>
        private Action actionAfterClose;
        /// <summary>
        /// When set, it replaces onLineComplete for the next confirmed line and is then cleared, so
        /// the runner is not told that line finished.
        /// </summary>
        private Action actionBeforeClose;
        /// <summary>
        /// The single target for both submit sources. A waiting coroutine sets it and sets it back
        /// to null when done, so a submit with no coroutine waiting does nothing.
        /// </summary>
        private Action submitAction = null;
        private Action cancelAction = null;
        /// <summary>
        /// Maps character tags to scene GameObjects. Before each line, every key gets a role, and
        /// AnimEvent_End sets it to null.
        /// </summary>
        private AotDictionary _characterTable;
        /// <summary>
        /// Decides which text box receives the typed text and which start or switch animation
        /// plays.
        /// </summary>
        private Side currentSide;
        private float _testAffection;
        private enum YarnState
        {
            Normal,
            BranchOption
        }

        public enum Side
        {
            Left = 0,
            Right
        }
        /// <summary>
        /// 替换默认表情符号
        /// </summary>
        private Dictionary<string, Sprite> _headSpriteTable = new Dictionary<string, Sprite>();

        /// <summary>
        /// Addressables handles for sprites loaded by LoadRoleSpriteById, kept so AnimEvent_End can
        /// release them; the table above caches the same sprites by their "{id}_{state}" key.
        /// </summary>
        private List<AsyncOperationHandle<Sprite>> _dynamicLoadHandles = new List<AsyncOperationHandle<Sprite>>();
        
        /// <summary>
        /// One choice shown on a BranchOptions panel. The action runs when the choice is picked,
        /// and icon is passed through to SetOptions.
        /// </summary>
        public class Option
        {
            public string text;
            public UnityEngine.Events.UnityAction action;
            public string icon;
        }

        /// <summary>
        /// A participant in the current conversation. roleId is the resolved speaker tag, and go is
        /// the scene object found for that tag, if any.
        /// </summary>
        public class ConversationRole
        {
            public string roleId;
            public Sprite roleSprite;
            public Side side;
            public GameObject go;
        }
        
        /// <summary>
        /// Roles in creation order. The order matters, because FindOrCreateRole and
        /// CalculateSideAndUpdateRoleSprites both search this list.
        /// </summary>
        private List<ConversationRole> _roles = new List<ConversationRole>();
        /// <summary>
        /// Polled each frame by DoRunOptions; SelectOption clears it when the player picks an
        /// option.
        /// </summary>
        private bool waitingForOptionSelection;
        BoltInstructionEnumerator _instructionEnumerator;

        /// <summary>
        /// Pausing holds the runner on this line until DoRunLine invokes onLineComplete after a
        /// confirming submit, unless actionBeforeClose takes its place.
        /// </summary>
        public override Yarn.Dialogue.HandlerExecutionType RunLine(Yarn.Line line,
            Yarn.Unity.ILineLocalisationProvider localisationProvider, System.Action onLineComplete)
        {
            // Get the localised text for this line, and copy it into the dialogue UI.

            string localisedText = localisationProvider.GetLocalisedTextForLine(line);

            // Show the text to the user.
            StartCoroutine(DoRunLine(localisedText, onLineComplete));

            // Signal to the DialogueRunner that it should halt execution
            // (stop running nodes) until this line is marked as complete.
            return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
        }

        /// <summary>
        /// Each option's action captures its own optionString, because a C# foreach variable is
        /// fresh on every iteration. Picking an option therefore reports that option's ID through
        /// SelectOption.
        /// </summary>
        public override void RunOptions(Yarn.OptionSet optionSet,
            Yarn.Unity.ILineLocalisationProvider localisationProvider, System.Action<int> onOptionSelected)
        {
            var options = new List<Option>();
            foreach (var optionString in optionSet.Options)
            {
                string optionText = localisationProvider.GetLocalisedTextForLine(optionString.Line);
                Debug.Log("[Option] " + optionText);
                options.Add(new Option
                {
                    text = optionText,
                    action = () => SelectOption(optionString.ID, onOptionSelected)
                });
            }
            // Options always open on the left panel, and no completion callback is given, since
            // the runner is resumed through onOptionSelected.
            StartCoroutine(DoRunOptions(ob_OptionBranchesLeft, options.ToArray(), null));
        }

        /// <summary>
        /// Logs the command text and lets the runner go on at once, without waiting on any UI.
        /// </summary>
        public override Yarn.Dialogue.HandlerExecutionType RunCommand(Yarn.Command command, System.Action onCommandComplete)
        {
            Debug.Log("[Command] " + command.Text);
            return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
        }

        /// <summary>
        /// Example: "C:Hello" gives the tag "C" and the content "Hello", and the switch below maps
        /// "C" to "Cody". A line with no colon gives an empty tag, which becomes a role with an
        /// empty id.
        /// </summary>
        IEnumerator DoRunLine(string text, System.Action onLineComplete)
        {
            var speakerTag = GetCharacterTag(text);
            var content = RemoveCharacterTag(text);
            var useRainbow = false;
            if (speakerTag != null)
            {
                // Maps short tags to role ids. "Actor" becomes the main player's type name,
                // "Partner" the other of Anling and Cody, and "AnlingZ" becomes Anling with
                // rainbow text. Any other tag is kept unchanged.
                switch (speakerTag)
                {
                    case "A":
                        speakerTag = "Anling";
                        break;
                    case "C":
                        speakerTag = "Cody";
                        break;
                    case "Actor":
                        //本体
                        speakerTag = WorldService.GetMainPlayerType().ToString();
                        break;
                    case "AnlingZ":
                        speakerTag = "Anling";
                        useRainbow = true;
                        break;
                    case "Partner":
                        //另一个玩家
                        speakerTag = WorldService.GetMainPlayerType() == MemberType.Anling ? MemberType.Cody.ToString() : MemberType.Anling.ToString();
                        break;
                    case "TV":
                        speakerTag = "TV";

                        break;
                    default:
                        break;
                }
            }

            // Roles for the character table are created before the speaker's role, so they take
            // sides in table order.
            if (_characterTable != null)
            {
                foreach (var key in _characterTable.Keys)
                {
                    FindOrCreateRole((string)key);
                }
            }
            
            var role = FindOrCreateRole(speakerTag);
            // On the first line, currentSide is set to the speaker's side, so SetSide sees no
            // change and plays no switch animation.
            if (isFirstLine)
            {
                currentSide = role.side;
            }
            CalculateSideAndUpdateRoleSprites(role);

            var useContent = content;

            GameSetting gameSetting = SingletonData.GameSetting;
            // Languages other than Chinese get curly double quotes replaced with straight ones.
            if (gameSetting._language != GameLanguage.TraditionalChinese && gameSetting._language != GameLanguage.SimpleChinese)
            {
                useContent = useContent.Replace('“', '"');
                useContent = useContent.Replace('”', '"');
            }

            useContent = DialogueService.GetInputText(useContent);

            float playerTextSpeed = otherTextSpeed;
            if (gameSetting._language == GameLanguage.TraditionalChinese || gameSetting._language == GameLanguage.SimpleChinese)
            {
                playerTextSpeed = textSpeed;
            }
            Coroutine coroutine = null;
            var waitConfirm = false;
            // The first line places the speaker with an empty box, then waits one second in real
            // time, which ignores timeScale, before typing starts.
            if (isFirstLine)
            {
                SetSentenceTalker(speakerTag, "", false);
                yield return new WaitForSecondsRealtime(1);
                isFirstLine = false;
            }
            else
                SetSentenceTalker(speakerTag, "", true);
            coroutine = StartCoroutine(TextAutotype.DoRunLine(speakerTag, useContent, playerTextSpeed, useRainbow));
            waitConfirm = true;
            // While typing, nextBtn is not interactable: OnPreReceiveLine disables it and
            // OnReceiveLineEnd enables it again. The first submit stops the typing coroutine and
            // shows the whole line; the next submit ends the wait.
            submitAction = () =>
            {
                if (!nextBtn.interactable)
                {
                    if (coroutine != null)
                        StopCoroutine(coroutine);
                    RunLineImmediately();
                }
                else
                    waitConfirm = false;
            };
            yield return new WaitUntil(() => !waitConfirm);
            submitAction = null;
            // The before-close callback is used in place of onLineComplete, not in addition to it.
            if (actionBeforeClose != null)
            {
                actionBeforeClose?.Invoke();
                actionBeforeClose = null;
            }
            else
                onLineComplete?.Invoke();
        }

        /// <summary>
        /// A null role leaves that side's holder and image unchanged; a holder is only activated
        /// when that side has a role.
        /// </summary>
        void UpdateRoleSprites(ConversationRole leftRole, ConversationRole rightRole)
        {
            if (leftRole != null)
            {
                if (!leftHolder.gameObject.activeSelf)
                    leftHolder.gameObject.SetActive(true);
                img_firstSpeaker.sprite = leftRole.roleSprite;
            }
            if (rightRole != null)
            {
                if (!rightHolder.gameObject.activeSelf)
                    rightHolder.gameObject.SetActive(true);
                img_secSpeaker.sprite = rightRole.roleSprite;
            }
        }

        /// <summary>
        /// Example: the first new role goes on the Left. Every later new role goes on the Right,
        /// because a Left role already exists. The sprite is the tag's "Normal" state.
        /// </summary>
        ConversationRole FindOrCreateRole(string characterTag)
        {
            var role = _roles.FirstOrDefault(x => x.roleId == characterTag);
            if (role == null)
            {
                // Only new roles get a side here; SetTalkers can later move a role to either side.
                var side = _roles.Any(x => x.side == Side.Left) ? Side.Right : Side.Left;
                GameObject go = null;
                if(characterTag == "Anling")
                {
                    var player = CharacterService.GetAnling();
                    if (player != null)
                        go = player.Entity;
                }
                else if(characterTag == "Cody")
                {
                    var player = CharacterService.GetCody();
                    if (player != null)
                        go = player.Entity;
                }
                else if(_characterTable != null && _characterTable.Contains(characterTag))
                    go = _characterTable[characterTag] as GameObject;

                var roleSprite = (Sprite)null;
                if (roleSprite == null)
                {
                    var curAttr = characterTag;
                    // Loads "{characterTag}_Normal", for example "Cody_Normal", from the cache or
                    // through CharacterService.
                    roleSprite = LoadRoleSpriteById(curAttr);
                }

                role = new ConversationRole { roleId = characterTag, roleSprite = roleSprite, side = side, go = go};
                _roles.Add(role);
            }
            return role;
        }


        /// <summary>
        /// The main player's role is treated as the chooser and placed on its side. Both normal
        /// boxes are hidden, and the options are filled in index order. The coroutine then polls
        /// until SelectOption clears waitingForOptionSelection.
        /// </summary>
        IEnumerator DoRunOptions(BranchOptions useBranchOption, Option[] options, System.Action onComplete)
        {
            
            var speakerTag = WorldService.GetMainPlayerType().ToString();
            var role = FindOrCreateRole(speakerTag);
            CalculateSideAndUpdateRoleSprites(role);
            normalDialogue_L.SetActive(false);
            normalDialogue_R.SetActive(false);
            currentState = YarnState.BranchOption;
            useBranchOption.SetActive(true);
            // Clears any text left from the previous line so it does not show behind the options.
            text_firstSpeaker.text = text_secSpeaker.text = null;
            confirmOption = useBranchOption.Confirm;
            for (var i = 0; i < options.Length; i++)
            {
                var option = options[i];
                useBranchOption.SetOptions(i, option.text, option.icon, option.action);
            }

            waitingForOptionSelection = true;
            // Submit now confirms the highlighted option instead of advancing a line.
            submitAction = DoConfirmOption;
            while (waitingForOptionSelection)
            {
                yield return null;
            }
            submitAction = null;

            useBranchOption.SetActive(false);
            currentState = YarnState.Normal;
            onComplete?.Invoke();
        }
        /// <summary>
        /// Only asks the panel to confirm. The wait in DoRunOptions ends when the chosen option's
        /// action calls SelectOption.
        /// </summary>
        void DoConfirmOption()
        {
            if(currentState == YarnState.BranchOption && confirmOption != null)
            {
                if(confirmOption.Invoke())
                {
                    confirmOption = null;
                    currentState = YarnState.Normal;
                }
            }
        }


        /// <summary>
        /// 每次重设左侧右侧角色立绘图片
        /// </summary>
        void CalculateSideAndUpdateRoleSprites(ConversationRole speakerRole)
        {
            // For the side that is not speaking, OrderBy puts false before true, so LastOrDefault
            // picks the role whose sprite is already shown there, or else the last-created role on
            // that side. Example: a right side that already shows Cody's sprite keeps Cody.
            SetSide(speakerRole.side);
            var leftRole = speakerRole.side == Side.Left ? speakerRole : _roles.Where(x => x.side == Side.Left).OrderBy(x => x.roleSprite == img_firstSpeaker.sprite).LastOrDefault();
            var rightRole = speakerRole.side == Side.Right ? speakerRole : _roles.Where(x => x.side == Side.Right).OrderBy(x => x.roleSprite == img_secSpeaker.sprite).LastOrDefault();
            UpdateRoleSprites(leftRole, rightRole);
        }

        /// <summary>
        /// Listens to TextAutotype.onDialogComplete, so the next conversation opens with the
        /// first-line delay and no side-switch animation.
        /// </summary>
        void OnDialogFinish()
        {
            isFirstLine = true;
        }

        /// <summary>
        /// Deactivating the object here also runs OnDisable, so the submit action stays off until
        /// the dialog is shown.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            RegisterServiceImpl();
            _textAutotype = new TextAutotype();
            _animator = GetComponent<Animator>();
            nextBtn.onClick.AddListener(OnSubmit);
            cancelBtn.onClick.AddListener(OnCancel);

            text_firstSpeaker.text = text_secSpeaker.text = null;
            gameObject.SetActive(false);
            text_OptionBranchesLeft = ob_OptionBranchesLeft.GetComponentsInChildren<Text>();
            text_OptionBranchesRight = ob_OptionBranchesRight.GetComponentsInChildren<Text>();
        }

        /// <summary>
        /// Also adds a VariableExtension to the runner's object if it has none, so repeated setups
        /// never add a second one.
        /// </summary>
        public void SetupDialogueRunner(DialogueRunner runner)
        {
            // A previous runner that differs from the new one is destroyed.
            // The same runner is kept and its listeners are not added twice.
            if (yarnRunner != null && yarnRunner != runner)
            {
                UnregisterDialogRunner(yarnRunner);
            }
            yarnRunner = runner;
            yarnRunner.onNodeComplete.RemoveListener(OnNodeComplete);
            yarnRunner.onDialogueComplete.RemoveListener(OnDialogueComplete);
            
            yarnRunner.onNodeComplete.AddListener(OnNodeComplete);
            yarnRunner.onDialogueComplete.AddListener(OnDialogueComplete);

            if (yarnRunner.GetComponent<VariableExtension>() == null)
            {
                yarnRunner.gameObject.AddComponent<VariableExtension>();
            }
        }

        /// <summary>
        /// Needs yarnRunner from SetupDialogueRunner. It registers the three custom commands after
        /// DialogueSystem has set up the runner.
        /// </summary>
        public void SetCommand()
        {
            dialogueSystem.SetupTestYarnRunner(yarnRunner);
            yarnRunner.AddCommandHandler(
                "ConversationSet",     // the name of the command
                SetTalkers // the method to run
            );
            yarnRunner.AddCommandHandler("AnimationSet", SetAnimation);
            yarnRunner.AddCommandHandler("DrawEnding", DrawEnding);
        }

        /// <summary>
        /// Only acts when the given runner is the current one; it destroys the runner's whole
        /// GameObject and clears the reference.
        /// </summary>
        public void UnregisterDialogRunner(DialogueRunner runner)
        {
            if(yarnRunner == null || yarnRunner != runner)
            {
                return;
            }

            Destroy(yarnRunner.gameObject);
            yarnRunner = null;
        }

        /// <summary>
        /// Paired with OnDisable, so the input callback is attached only while the dialog is
        /// visible.
        /// </summary>
        private void OnEnable()
        {
            submit.action.performed += OnSubmit;
            submit.action.Enable();
        }

        private void OnDisable()
        {
            submit.action.performed -= OnSubmit;
            submit.action.Disable();
        }

        // Start is called before the first frame update
        void Start()
        {
            // Paired with the removal in OnDestroy.
            TextAutotype.onDialogComplete.AddListener(OnDialogFinish);
        }

        private void OnDestroy()
        {
            TextAutotype.onDialogComplete.RemoveListener(OnDialogFinish);
            UnregisterServiceImpl();
        }

        /// <summary>
        /// Routes DialogueService conversation requests to this dialog; OnDestroy sets the hook
        /// back to null.
        /// </summary>
        void RegisterServiceImpl()
        {
            DialogueService.StartConversationImpl = ShowConversation;
        }

        void UnregisterServiceImpl()
        {
            DialogueService.StartConversationImpl = null;
        }

        /// <summary>
        /// Opens the dialog by its registered name and hands it the program and start title.
        /// </summary>
        void ShowConversation(global::YarnProgram yarnProgram, string title)
        {
            GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(yarnProgram, title);
        }

        /// <summary>
        /// The program and title list being worked through. curNodeIndex points at the next title
        /// to run once OnReceiveData has started one.
        /// </summary>
        YarnProgram pendingYarnProgram;
        string pendingStartNode;
        string[] nodeList;
        int curNodeIndex;
        int nodeCount;

        /// <summary>
        /// Example: titles {"N1","N2"} with startIndex 0 runs N1 and leaves curNodeIndex at 1.
        /// AnimEvent_End then calls back with index 1 and runs N2, and index 2 equals nodeCount, so
        /// the dialog closes. startIndex must be a valid index into titles.
        /// </summary>
        public void OnReceiveData(YarnProgram yarn, string[] titles, int startIndex)
        {
            cancelBtn.gameObject.SetActive(false);
            nodeList = titles;
            _textAutotype.onLinePreStart.AddListener(OnPreReceiveLine);
            _textAutotype.onLineUpdate.AddListener(OnReceiveLineGradually);
            _textAutotype.onLineEnd.AddListener(OnReceiveLineEnd);
            _textAutotype.onFirstLine.AddListener(OnFirstLine);
            lineCount = 0;
            currentState = YarnState.Normal;
            _animator.Play("DialogAnim_YarnC_Start");
            curNodeIndex = startIndex;

            DialogueService.StartDialogYarnConversation();

            pendingYarnProgram = yarn;
            pendingStartNode = nodeList[curNodeIndex];
            nodeCount = nodeList.Length;
            AddYarnProgramIfNotExist(pendingYarnProgram);
            yarnRunner.StartDialogue(pendingStartNode);
            curNode.text = "当前对话节点：" + pendingStartNode;
            curNodeIndex++;
        }

        /// <summary>
        /// The first use of a program adds it to the runner. On later uses only its string table is
        /// reloaded, after the old strings are cleared.
        /// </summary>
        void AddYarnProgramIfNotExist(global::YarnProgram yarnProgram)
        {
            if(!yarnRunner.yarnScripts.Contains(yarnProgram))
            {
                yarnRunner.Add(yarnProgram);
            }
            else
            {
                yarnRunner.ClearString();
                yarnRunner.AddStringTable(yarnProgram);
            }
        }

        /// <summary>
        /// Starts the end animation; the cleanup and the step to the next title happen in
        /// AnimEvent_End. Invoking onDialogComplete resets isFirstLine through OnDialogFinish.
        /// </summary>
        public void Close()
        {
            _textAutotype.onLinePreStart.RemoveListener(OnPreReceiveLine);
            _textAutotype.onLineUpdate.RemoveListener(OnReceiveLineGradually);
            _textAutotype.onLineEnd.RemoveListener(OnReceiveLineEnd);
            text_firstSpeaker.text = text_secSpeaker.text = null;
            _animator.Play("DialogAnim_YarnC_End");
            TextAutotype.onDialogComplete?.Invoke();
            DialogueService.StopDialogYarnConversation();
        }

        /// <summary>
        /// Uses curNodeIndex - 1 because OnReceiveData has already moved past the node that is
        /// running. The tip fades to clear over three unscaled seconds.
        /// </summary>
        public void CopyNodeName()
        {
            GUIUtility.systemCopyBuffer = nodeList[curNodeIndex-1];
            copyTip.color = Color.white;
            DOTween.To(() => copyTip.color, x => copyTip.color = x, Color.clear, 3).SetUpdate(true);
        }

        /// <summary>
        /// Unlike SetNode, this also resumes the dialogue, so the target node starts running at
        /// once.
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

        void OnFirstLine(string firstSpeaker)
        {

        }

        /// <summary>
        /// Disabling the button is the signal submitAction in DoRunLine reads to skip the typing.
        /// </summary>
        public void OnPreReceiveLine(string characterTag)
        {
            nextBtn.interactable = false;
        }

        /// <summary>
        /// Replaces &lt;GameHighScore&gt; with the highest of the three saved scores, clamped to
        /// 30..99999. Scores 12, 45 and 7 give "45"; 5, 10 and 0 give "30". The text then goes to
        /// the current side's box.
        /// </summary>
        public void OnReceiveLineGradually(string text)
        {
            var regex = new Regex("<GameHighScore>");
            if (regex.IsMatch(text))
            {
                if (PublicSave.Instance != null)
                {
                    int r1 = PublicSave.Instance.highScore_GunRabbit;
                    int r2 = PublicSave.Instance.highScore_RabbitApocalyse;
                    int r3 = PublicSave.Instance.highScore_SuperBombFarmer;
                    int highest = Mathf.Clamp(Mathf.Max(r1, r2, r3), 30, 99999);
                    text = regex.Replace(text, highest.ToString());
                }
                else
                    text = 0.ToString();
            }
                
            if (currentSide == Side.Left)
                text_firstSpeaker.text = text;
            else
                text_secSpeaker.text = text;
        }

        public void OnReceiveLineEnd()
        {
            nextBtn.interactable = true;
        }

        /// <summary>
        /// Splits at the first colon only: "C:a:b" gives "C" here, and RemoveCharacterTag gives
        /// "a:b".
        /// </summary>
        string GetCharacterTag(string text)
        {
            int index = text.IndexOf(":", StringComparison.Ordinal);
            if (index == -1)
            {
                return string.Empty;
            }

            return text.Substring(0, index);
        }

        string RemoveCharacterTag(string text)
        {
            int index = text.IndexOf(":", StringComparison.Ordinal);
            if (index == -1)
            {
                return text;
            }

            return text.Substring(index + 1);
        }

        #region 自定义对话YarnSpinner命令

        /// <summary>
        /// Resolves "Actor" and "Partner" from dialogueSystem.test_CurPlayer. "AnlingCody" gives
        /// Actor Anling and Partner Cody, and "CodyAnling" the reverse. Values that do not match
        /// fall through and return the tag unchanged.
        /// </summary>
        string GetSpeakerTag(string speakerTag)
        {
            switch (speakerTag)
            {
                case "Actor":
                {
                    switch (dialogueSystem.test_CurPlayer)
                    {
                        case "AnlingCody":
                            return "Anling";
                        case "CodyAnling":
                            return "Cody";
                        case "Anling":
                            return "Anling";
                        case "Cody":
                            return "Cody";
                    }
                }
                    break;
                case "Partner":
                {
                    //另一个玩家
                    switch (dialogueSystem.test_CurPlayer)
                    {
                        case "AnlingCody":
                            return "Cody";
                        case "CodyAnling":
                            return "Anling";
                    }
                }
                    break;
            }
            return speakerTag;
        }

        //会话信息
        public void SetTalkers(string[] talkerMsg)
        {
            // The first argument is a comma list, left then right; "Anling,TV" puts Anling on the
            // Left and TV on the Right. An empty entry, as in ",TV", leaves that side's role as it
            // was.
            var talkers = talkerMsg[0].Split(new []{ ',' });
            if(talkers.Length > 2)
                Debug.LogErrorFormat($"Has {talkers.Length} talkers In Conversation");
            var leftTalkId = talkers[0];
            var rightTalkId = talkers[1];
            if(!string.IsNullOrEmpty(leftTalkId))
            {
                leftTalkId = GetSpeakerTag(leftTalkId);
                var leftTalker = FindOrCreateRole(leftTalkId);
                // This overrides the side FindOrCreateRole assigned. The sprite is reloaded so the
                // portrait follows the talker's current form.
                leftTalker.side = Side.Left;
                leftTalker.roleSprite = LoadRoleSpriteById(GetTalkerSpriteId(leftTalkId));
            }
            if(!string.IsNullOrEmpty(rightTalkId))
            {
                rightTalkId = GetSpeakerTag(rightTalkId);
                var rightTalker = FindOrCreateRole(rightTalkId);
                rightTalker.side = Side.Right;
                rightTalker.roleSprite = LoadRoleSpriteById(GetTalkerSpriteId(rightTalkId));
            }
        }

        /// <summary>
        /// For Anling the form is chosen by state, and IsMad is checked before IsWeak.
        /// "AnlingZombie" wins over "AnlingHalfZombieWeak", and any other tag keeps its own id.
        /// </summary>
        string GetTalkerSpriteId(string speakerTag)
        {
            var spriteId = speakerTag;
            if(spriteId == "Anling")
            {
                var player = CharacterService.GetAnling();
                var anling = player as IAnling;
                if ((anling != null) && anling.IsMad)
                    spriteId = "AnlingZombie";
                else if (player != null && player.IsWeak) 
                    spriteId = "AnlingHalfZombieWeak";
                else
                    spriteId = "Anling";
            }
            else
            {
                //应该另一个没有形态变化
                spriteId = speakerTag;
            }
            return spriteId;
        }

        /// <summary>
        /// Example: "Cody,Smile" loads "Cody_Smile" and puts it on the portrait of the side Cody's
        /// role is on, creating the role first if needed.
        /// </summary>
        void SetAnimation(string[] animationMsg)
        {
            var animCmd = animationMsg[0].Split(new []{','});
            if (animCmd.Length > 2)
            {
                Debug.LogErrorFormat("Animation Command Error:" + animationMsg);
                return;
            }
            var characterTag = animCmd[0];
            var state = animCmd[1];
            var roleSprite = LoadRoleSpriteById(characterTag, state);
            var isFirstRole = FindOrCreateRole(characterTag).side == Side.Left;
            if(isFirstRole)
            {
                img_firstSpeaker.sprite = roleSprite;
            }
            else
            {
                img_secSpeaker.sprite = roleSprite;
            }
        }

        /// <summary>
        /// The cache key is "{characterId}_{state}". An invalid handle returns null and is not
        /// cached, so the next call tries again. Valid handles are kept for release in
        /// AnimEvent_End.
        /// </summary>
        Sprite LoadRoleSpriteById(string characterId, string state = "Normal")
        {
            string spriteId = $"{characterId}_{state}";
            if (_headSpriteTable.TryGetValue(spriteId, out var sprite))
            {
                return sprite;
            }

            var op = CharacterService.LoadRoleSprite(spriteId);
            if (!op.IsValid())
            {
                return null;
            }
            
            _dynamicLoadHandles.Add(op);
            // LoadRoleSprite has already waited for the load, so Result holds the loaded sprite.
            sprite = op.Result;
            _headSpriteTable.Add(spriteId, sprite);
            return sprite;
        }

        //跳跃取消
        public void JumpCancel(string[] cancelMsg)
        {
            // Shows the cancel button and stores the first argument as the jump target.
            cancelBtn.gameObject.SetActive(true);
            cancelJumpTarget = cancelMsg[0];
        }

        /// <summary>
        /// 半隐藏对话界面
        /// </summary>
        public void HalfHideConversation()
        {
            // Plays the half-hidden state of the dialog.
            _animator.Play("DialogAnim_YarnC_HalfHide");
        }

        /// <summary>
        /// "JumpTo,Node" jumps straight to Node. "GetQuestion" asks MiniGameCtrlSystem for the next
        /// node and closes the dialog when it gets none. "End" does nothing, and anything else is
        /// logged argument by argument.
        /// </summary>
        void DrawEnding(string[] msg)
        {
            var ending = msg[0].Split(new []{','});
            switch(ending[0])
            {
                case "End":
                    break;
                case "JumpTo":
                    var target = ending[1];
                    JumpToNode(target);
                    break;
                case "GetQuestion":
                    var node = MiniGameCtrlSystem.Instance.GetNextQuestion();
                    if(string.IsNullOrEmpty(node))
                        Close();
                    else
                        JumpToNode(node);
                    break;
                default:
                    for(int i=0; i<msg.Length; ++i)
                        Debug.LogError(i + "," + msg[i]);
                    break;
            }
        }

        //这个绕过YarnProgram中原来的setLine，把立绘加进去
        void SetSentenceTalker(string tag, string content, bool playAnimation)
        {
            // Clears both boxes, places the role's side, and writes content to that side's box.
            // DoRunLine passes empty content, so it mostly sets up the speaker before typing.
            text_firstSpeaker.text = text_secSpeaker.text = null;
            var regex = new Regex("<GameHighScore>");
            if (regex.IsMatch(content))
            {
                int r1 = PublicSave.Instance.highScore_GunRabbit;
                int r2 = PublicSave.Instance.highScore_RabbitApocalyse;
                int r3 = PublicSave.Instance.highScore_SuperBombFarmer;
                int highest = Mathf.Clamp(Mathf.Max(r1, r2, r3), 30, 99999);
                content = regex.Replace(content, highest.ToString());
            }
            //将角色加入到会话中
            var role = FindOrCreateRole(tag);
            // SetSide runs before the write below, so currentSide already points at this role's
            // box.
            SetSide(role.side);
            if (currentSide == Side.Left)
                text_firstSpeaker.text = content;
            else
                text_secSpeaker.text = content;
            tempHoldContent = content;
        }

        #endregion

        /// <summary>
        /// Returns the left panel, which is the one RunOptions fills.
        /// </summary>
        public BranchOptions GetBranchOptions()
        {
            return ob_OptionBranchesLeft;
        }

        #region 显示分支相关
        /// <summary>
        /// Button path; it does the same as the input-action overload below.
        /// </summary>
        void OnSubmit()
        {
            submitAction?.Invoke();
        }

        void OnSubmit(InputAction.CallbackContext context)
        {
            submitAction?.Invoke();
        }
        /// <summary>
        /// Forwards the cancel button to whatever cancelAction holds.
        /// </summary>
        void OnCancel()
        {
            cancelAction?.Invoke();
        }
        #endregion

        /// <summary>
        /// Plays the start variant for the opening side. SetAsLastSibling brings that holder to the
        /// front, since later siblings draw on top in the UI.
        /// </summary>
        public void AnimEvent_Start()
        {
            if(currentSide == Side.Left)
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
        /// The order matters: the after-close callback runs first, then roles and the character
        /// table are cleared, holders hidden and sprite handles released. Only after that does the
        /// next title start or the runner get destroyed.
        /// </summary>
        public void AnimEvent_End()
        {
            actionAfterClose?.Invoke();
            _characterTable = null;
            _roles.Clear();
            leftHolder.gameObject.SetActive(false);
            rightHolder.gameObject.SetActive(false);
            foreach (var handle in _dynamicLoadHandles)
            {
                Addressables.Release(handle);
            }
            _dynamicLoadHandles.Clear();

            // All titles have run, so the dialog hides and its runner is torn down; otherwise
            // OnReceiveData restarts the flow on the next title.
            if(curNodeIndex >= nodeCount)
            {
                gameObject.SetActive(false);
                UnregisterDialogRunner(yarnRunner);
            }
            else
            {
                pendingStartNode = nodeList[curNodeIndex];
                OnReceiveData(pendingYarnProgram, nodeList, curNodeIndex);
            }
        }

        /// <summary>
        /// Shuts the dialog at once, with no end animation and no move to the next title.
        /// </summary>
        public void CloseTest()
        {
            _characterTable = null;
            _roles.Clear();
            leftHolder.gameObject.SetActive(false);
            rightHolder.gameObject.SetActive(false);
            _dynamicLoadHandles.Clear();

            _textAutotype.onLinePreStart.RemoveListener(OnPreReceiveLine);
            _textAutotype.onLineUpdate.RemoveListener(OnReceiveLineGradually);
            _textAutotype.onLineEnd.RemoveListener(OnReceiveLineEnd);
            text_firstSpeaker.text = text_secSpeaker.text = null;
            TextAutotype.onDialogComplete?.Invoke();
            DialogueService.StopDialogYarnConversation();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces any callback set before; only one is held.
        /// </summary>
        public void SetActionAfterClose(Action action)
        {
            actionAfterClose = action;
        }

        /// <summary>
        /// Consumed by the next confirmed line in DoRunLine, which then clears it.
        /// </summary>
        public void SetActionBeforeClose(Action action)
        {
            actionBeforeClose = action;
        }

        private void OutPutLog(string content)
        {
        }

        #region yarn callback


        /// <summary>
        /// Raised with the node name each time the runner finishes a node.
        /// </summary>
        public event Action<string> OnNodeCompleteEvent;

        void OnNodeComplete(string node)
        {
            OnNodeCompleteEvent?.Invoke(node);
        }


        /// <summary>
        /// The end of the runner's dialogue starts the normal animated close.
        /// </summary>
        void OnDialogueComplete()
        {
            Close();
        }
        #endregion

        /// <summary>
        /// Asks TextAutotype to show the rest of the line at once; DoRunLine stops the typing
        /// coroutine before calling this.
        /// </summary>
        void RunLineImmediately()
        {
            TextAutotype.DoRunLineImmediately();
        }
        /// <summary>
        /// The flag is cleared before the runner is told, so DoRunOptions leaves its loop on its
        /// next poll.
        /// </summary>
        void SelectOption(int optionId, Action<int> currentOptionSelectionHandler)
        {
            waitingForOptionSelection = false;
            currentOptionSelectionHandler(optionId);
        }

        /// <summary>
        /// The switch animation plays only when the side changes, but both dialogue boxes are set
        /// on every call.
        /// </summary>
        void SetSide(Side side)
        {
            if (currentSide != side)
            {
                //+播放切换时的特效动画
                if (side == Side.Left)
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
    }
}
