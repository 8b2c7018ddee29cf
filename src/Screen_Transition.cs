/*
 * Drives a full-screen fade overlay by copying the _dark flag into the Animator's Dark bool every
 * frame. It is reached through public methods, two event assets and awaitable delegates installed
 * on UIService. Enter and exit wait a fixed real time with a Stopwatch, not the animation itself,
 * then run an optional callback. _dark starts true, so the scene stays covered until something
 * calls ExitDark.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Undying;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.UI;

public class Screen_Transition : MonoBehaviour
{
    public static Screen_Transition Instance;
    
    [SerializeField] private VoidEvent enterDarkCommand;
    [SerializeField] private VoidEvent exitDarkCommand;
    [SerializeField] private bool exitOnStart = false;
    
    public Animator animator;
    public Text text;

    private bool _dark = true;
    
    private static readonly int Dark = Animator.StringToHash("Dark");

    /// <summary>
    /// Runs before the first scene loads, which drops an Instance left from an earlier play session
    /// when domain reload is skipped.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Reload()
    {
        Instance = null;
    }
    
    /// <summary>
    /// True while base layer 0 plays TransitionOut or TransitionIn. It is refreshed in Update, so
    /// it can lag by a frame.
    /// </summary>
    public static bool InTranslation { get; private set; }

    private void Awake()
    {
        Instance = this;
        RegisterServiceImpl();
        enterDarkCommand.Register(OnEnterDarkCommand);
        exitDarkCommand.Register(OnExitDarkCommand);
    }

    private void Start()
    {
        if (exitOnStart)
        {
            ExitDark();
        }
    }
    
    
    private void RegisterServiceImpl()
    {
        UIService.DarkScreenImpl = DarkScreen;
        UIService.ExitDarkScreenImpl = ExitDarkScreen;
    }

    async Task DarkScreen()
    {
        // This early return matters: EnterDark ignores calls while dark and then never runs its
        // callback, so the wait loop below would never end.
        if (_dark)
        {
            return;
        }

        bool finish = false;
        
        EnterDark(string.Empty, ()=>
        {
            finish = true;
        });

        while (!finish)
        {
            await Task.Yield();
        }
    }

    async Task ExitDarkScreen()
    {
        bool finish = false;
        
        ExitDark(0.5f ,()=>
        {
            finish = true;
        });

        while (!finish)
        {
            await Task.Yield();
        }
    }
    
    private void Update()
    {
        var state = animator.GetCurrentAnimatorStateInfo(0);
        InTranslation = state.IsName("TransitionOut") || state.IsName("TransitionIn");
        animator.SetBool(Dark, _dark);
    }

    private void OnDestroy()
    {
        enterDarkCommand.Unregister(OnEnterDarkCommand);
        exitDarkCommand.Unregister(OnExitDarkCommand);
    }

    /// <summary>
    /// This is async void, so callers cannot await it; use the callback or DarkScreen instead.
    /// speed only scales the animation, while waitTime is real seconds: with speed 2 and waitTime
    /// 0.5 the clip plays twice as fast, but the callback still fires after 0.5 s.
    /// </summary>
    public async void EnterDark(string tip = "", System.Action enterDarkCallback = null, float waitTime = 0.5f, float speed = 1)
    {
        if (_dark)
        {
            return;
        }
        _dark = true;
        gameObject.SetActive(true);
        text.text = tip;
        animator.speed = speed;
        
        var sw = new Stopwatch();
        sw.Start();
        
        // Elapsed.TotalSeconds includes the fractional part, so a waitTime of 0.5 waits half a
        // second.
        while (sw.Elapsed.TotalSeconds < waitTime)
        {
            await Task.Yield();
        }
        
        enterDarkCallback?.Invoke();
    }

    /// <summary>
    /// Unlike EnterDark there is no early return, so every call starts its own timer and runs its
    /// own callback. speed goes back to 1, which undoes a custom EnterDark speed.
    /// </summary>
    public async void ExitDark(float time = 0.5f, System.Action exitCallback = null)
    {
        _dark = false;
        gameObject.SetActive(true);
        animator.speed = 1;
        
        var sw = new Stopwatch();
        sw.Start();
        
        while (sw.Elapsed.TotalSeconds < time)
        {
            await Task.Yield();
        }
        exitCallback?.Invoke();
    }

    /// <summary>
    /// Jumps straight to the Dark state with no wait or callback. Play is skipped when the Animator
    /// is already there, so the state is not restarted.
    /// </summary>
    public void ForceDark()
    {
        _dark = true;
        var state = animator.GetCurrentAnimatorStateInfo(0);
        if (!state.IsName("Dark"))
        {
            animator.Play("Dark");
        }
    }
    
    private void OnEnterDarkCommand()
    {
        EnterDark(string.Empty, null);
    }

    private void OnExitDarkCommand()
    {
        ExitDark();
    }
}
