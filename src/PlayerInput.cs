/*
 * Loads the game's input actions from a JSON resource embedded in this assembly and wraps them for
 * typed access. The constructor parses the JSON into a new InputActionAsset and looks up the four
 * action maps once, keeping them in read-only fields. Each map property returns a new small struct
 * that only holds this PlayerInput; its action properties call FindAction by name on every read.
 * Enabling can be done for the whole asset or for a single map through its wrapper.
 */
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions: the action maps of the player (MainPlayer), the menus (UI), the bag
/// (BagUI) and the card game (FaceDownFaceUp), read from PlayerInput.inputactions, with the control
/// schemes whose groups the bindings use. Each map is reached through its *Actions wrapper.
/// </summary>
public class PlayerInput
{
    /// <summary>
    /// A control scheme: the binding group of a kind of device.
    /// </summary>
    public struct ControlScheme
    {
        /// <summary>
        /// The binding group string that this scheme's bindings are tagged with.
        /// </summary>
        public string name;

        /// <summary>
        /// Each scheme property below builds a new value, so two reads of the same scheme give
        /// equal but separate structs.
        /// </summary>
        public ControlScheme(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// Set only in the constructor.
    /// </summary>
    public InputActionAsset asset { get; }

    private readonly InputActionMap m_MainPlayer;
    private readonly InputActionMap m_UI;
    private readonly InputActionMap m_BagUI;
    private readonly InputActionMap m_FaceDownFaceUp;

    /// <summary>
    /// Every instance parses the JSON into its own asset, so enabling actions on one PlayerInput
    /// leaves those of any other instance unchanged. If the resource is not embedded, the stream is
    /// null and the StreamReader constructor throws.
    /// </summary>
    public PlayerInput()
    {
        // The actions with their default bindings, read from the input actions file shipped with the game.
        using (var file = typeof(PlayerInput).Assembly.GetManifestResourceStream("PlayerInput.inputactions"))
        using (var reader = new System.IO.StreamReader(file))
        {
            asset = InputActionAsset.FromJson(reader.ReadToEnd());
        }
        // Passing true makes a missing map throw here, so the four map fields are never null after
        // construction.
        m_MainPlayer = asset.FindActionMap("MainPlayer", true);
        m_UI = asset.FindActionMap("UI", true);
        m_BagUI = asset.FindActionMap("BagUI", true);
        m_FaceDownFaceUp = asset.FindActionMap("FaceDownFaceUp", true);
    }

    /// <summary>
    /// Only the bindings of these groups are used; null uses all.
    /// </summary>
    public InputBinding? bindingMask { get; set; }

    public ControlScheme PCScheme => new ControlScheme("PC");
    public ControlScheme PS4Scheme => new ControlScheme("PS4");
    public ControlScheme XboxScheme => new ControlScheme("Xbox");
    public ControlScheme SwitchScheme => new ControlScheme("Switch");

    /// <summary>
    /// Enables every action in every map of this asset.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    /// <summary>
    /// A new wrapper on every access; it keeps no state of its own, so a map enabled through one
    /// wrapper shows as enabled through any other.
    /// </summary>
    public MainPlayerActions MainPlayer => new MainPlayerActions(this);

    public struct MainPlayerActions
    {
        private readonly PlayerInput m_Wrapper;

        public MainPlayerActions(PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        /// <summary>
        /// Looked up by name on each read rather than cached. FindAction returns null for a name
        /// the map lacks, so a renamed action in the JSON shows up as a null here.
        /// </summary>
        public InputAction AICommand => m_Wrapper.m_MainPlayer.FindAction("AICommand");
        public InputAction AimDirection => m_Wrapper.m_MainPlayer.FindAction("AimDirection");
        public InputAction AimSwitchTarget => m_Wrapper.m_MainPlayer.FindAction("AimSwitchTarget");
        public InputAction AimSwitchTarget_ConsoleOnly => m_Wrapper.m_MainPlayer.FindAction("AimSwitchTarget_ConsoleOnly");
        public InputAction AnlingSkill_Whistling => m_Wrapper.m_MainPlayer.FindAction("AnlingSkill_Whistling");
        public InputAction AvailableControls => m_Wrapper.m_MainPlayer.FindAction("AvailableControls");
        public InputAction Bag => m_Wrapper.m_MainPlayer.FindAction("Bag");
        public InputAction CallPartnerHelp => m_Wrapper.m_MainPlayer.FindAction("CallPartnerHelp");
        public InputAction Cancel => m_Wrapper.m_MainPlayer.FindAction("Cancel");
        public InputAction CheckMiniMap => m_Wrapper.m_MainPlayer.FindAction("CheckMiniMap");
        public InputAction CheckMission => m_Wrapper.m_MainPlayer.FindAction("CheckMission");
        public InputAction CheckNote => m_Wrapper.m_MainPlayer.FindAction("CheckNote");
        public InputAction CheckSkill => m_Wrapper.m_MainPlayer.FindAction("CheckSkill");
        public InputAction CodySkill_Whistling => m_Wrapper.m_MainPlayer.FindAction("CodySkill_Whistling");
        public InputAction ControllerEquipItem => m_Wrapper.m_MainPlayer.FindAction("ControllerEquipItem");
        public InputAction ControllerEquipmentNavigate => m_Wrapper.m_MainPlayer.FindAction("ControllerEquipmentNavigate");
        public InputAction Equipment1 => m_Wrapper.m_MainPlayer.FindAction("Equipment1");
        public InputAction Equipment2 => m_Wrapper.m_MainPlayer.FindAction("Equipment2");
        public InputAction Equipment3 => m_Wrapper.m_MainPlayer.FindAction("Equipment3");
        public InputAction Equipment4 => m_Wrapper.m_MainPlayer.FindAction("Equipment4");
        public InputAction Equipment5 => m_Wrapper.m_MainPlayer.FindAction("Equipment5");
        public InputAction Equipment6 => m_Wrapper.m_MainPlayer.FindAction("Equipment6");
        public InputAction FirstAction => m_Wrapper.m_MainPlayer.FindAction("FirstAction");
        public InputAction ForceHoldHands => m_Wrapper.m_MainPlayer.FindAction("ForceHoldHands");
        public InputAction FourthAction => m_Wrapper.m_MainPlayer.FindAction("FourthAction");
        public InputAction HudMenuModifier => m_Wrapper.m_MainPlayer.FindAction("HudMenuModifier");
        public InputAction Map => m_Wrapper.m_MainPlayer.FindAction("Map");
        public InputAction Move => m_Wrapper.m_MainPlayer.FindAction("Move");
        public InputAction Pause => m_Wrapper.m_MainPlayer.FindAction("Pause");
        public InputAction PointerAim => m_Wrapper.m_MainPlayer.FindAction("PointerAim");
        public InputAction QTE => m_Wrapper.m_MainPlayer.FindAction("QTE");
        public InputAction Reload => m_Wrapper.m_MainPlayer.FindAction("Reload");
        public InputAction Rescue => m_Wrapper.m_MainPlayer.FindAction("Rescue");
        public InputAction SecondAction => m_Wrapper.m_MainPlayer.FindAction("SecondAction");
        public InputAction Shoot => m_Wrapper.m_MainPlayer.FindAction("Shoot");
        public InputAction Sneak => m_Wrapper.m_MainPlayer.FindAction("Sneak");
        public InputAction ThirdAction => m_Wrapper.m_MainPlayer.FindAction("ThirdAction");
        public InputAction TryLockOn => m_Wrapper.m_MainPlayer.FindAction("TryLockOn");

        /// <summary>
        /// Returns the map field shared by all wrappers of this PlayerInput.
        /// </summary>
        public InputActionMap Get()
        {
            return m_Wrapper.m_MainPlayer;
        }

        public bool enabled => Get().enabled;

        /// <summary>
        /// Enables only this map; the other maps keep their current state.
        /// </summary>
        public void Enable()
        {
            Get().Enable();
        }

        public void Disable()
        {
            Get().Disable();
        }
    }

    /// <summary>
    /// Built fresh on each access, like MainPlayer.
    /// </summary>
    public UIActions UI => new UIActions(this);

    public struct UIActions
    {
        private readonly PlayerInput m_Wrapper;

        public UIActions(PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        /// <summary>
        /// Looked up by name in the UI map on each read, returning null if the JSON lacks it.
        /// </summary>
        public InputAction AIWheelDirection => m_Wrapper.m_UI.FindAction("AIWheelDirection");
        public InputAction ArrowButton => m_Wrapper.m_UI.FindAction("ArrowButton");
        public InputAction Cancel => m_Wrapper.m_UI.FindAction("Cancel");
        public InputAction ComboInput_01 => m_Wrapper.m_UI.FindAction("ComboInput_01");
        public InputAction Navigate => m_Wrapper.m_UI.FindAction("Navigate");
        public InputAction NavigateButton => m_Wrapper.m_UI.FindAction("NavigateButton");
        public InputAction NavigatePressing => m_Wrapper.m_UI.FindAction("NavigatePressing");
        public InputAction NavigatePressRelease => m_Wrapper.m_UI.FindAction("NavigatePressRelease");
        public InputAction NavigationButtonDown => m_Wrapper.m_UI.FindAction("NavigationButtonDown");
        public InputAction NavigationButtonUp => m_Wrapper.m_UI.FindAction("NavigationButtonUp");
        public InputAction PageLeft => m_Wrapper.m_UI.FindAction("PageLeft");
        public InputAction PageLeft2 => m_Wrapper.m_UI.FindAction("PageLeft2");
        public InputAction PageRight => m_Wrapper.m_UI.FindAction("PageRight");
        public InputAction PageRight2 => m_Wrapper.m_UI.FindAction("PageRight2");
        public InputAction Rescue => m_Wrapper.m_UI.FindAction("Rescue");
        public InputAction ScrollWheel => m_Wrapper.m_UI.FindAction("ScrollWheel");
        public InputAction Submit => m_Wrapper.m_UI.FindAction("Submit");
        public InputAction Submit2 => m_Wrapper.m_UI.FindAction("Submit2");
        public InputAction Submit3 => m_Wrapper.m_UI.FindAction("Submit3");
        public InputAction Submit_Sort => m_Wrapper.m_UI.FindAction("Submit_Sort");
        public InputAction Track => m_Wrapper.m_UI.FindAction("Track");
        public InputAction TutorialScroll => m_Wrapper.m_UI.FindAction("TutorialScroll");
        public InputAction Upgrade => m_Wrapper.m_UI.FindAction("Upgrade");

        /// <summary>
        /// Returns the UI map shared by all UIActions wrappers of this PlayerInput.
        /// </summary>
        public InputActionMap Get()
        {
            return m_Wrapper.m_UI;
        }

        public bool enabled => Get().enabled;

        public void Enable()
        {
            Get().Enable();
        }

        /// <summary>
        /// Disables only the UI map, leaving the player and card game maps running.
        /// </summary>
        public void Disable()
        {
            Get().Disable();
        }
    }

    /// <summary>
    /// Built fresh on each access, like MainPlayer.
    /// </summary>
    public BagUIActions BagUI => new BagUIActions(this);

    public struct BagUIActions
    {
        private readonly PlayerInput m_Wrapper;

        public BagUIActions(PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        /// <summary>
        /// The bag map has three actions, each looked up by name on each read.
        /// </summary>
        public InputAction DropSlot => m_Wrapper.m_BagUI.FindAction("DropSlot");
        public InputAction OpenOptionMenu => m_Wrapper.m_BagUI.FindAction("OpenOptionMenu");
        public InputAction PickSlot => m_Wrapper.m_BagUI.FindAction("PickSlot");

        public InputActionMap Get()
        {
            return m_Wrapper.m_BagUI;
        }

        public bool enabled => Get().enabled;

        public void Enable()
        {
            Get().Enable();
        }

        public void Disable()
        {
            Get().Disable();
        }
    }

    /// <summary>
    /// Built fresh on each access, like MainPlayer.
    /// </summary>
    public FaceDownFaceUpActions FaceDownFaceUp => new FaceDownFaceUpActions(this);

    public struct FaceDownFaceUpActions
    {
        private readonly PlayerInput m_Wrapper;

        public FaceDownFaceUpActions(PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        /// <summary>
        /// Looked up by name in the FaceDownFaceUp map on each read, returning null if the JSON
        /// lacks it.
        /// </summary>
        public InputAction Discard => m_Wrapper.m_FaceDownFaceUp.FindAction("Discard");
        public InputAction Giveup => m_Wrapper.m_FaceDownFaceUp.FindAction("Giveup");
        public InputAction Raise => m_Wrapper.m_FaceDownFaceUp.FindAction("Raise");
        public InputAction RaiseHold => m_Wrapper.m_FaceDownFaceUp.FindAction("RaiseHold");
        public InputAction RaiseSubmit => m_Wrapper.m_FaceDownFaceUp.FindAction("RaiseSubmit");
        public InputAction Selected => m_Wrapper.m_FaceDownFaceUp.FindAction("Selected");
        public InputAction Skip => m_Wrapper.m_FaceDownFaceUp.FindAction("Skip");
        public InputAction Submit => m_Wrapper.m_FaceDownFaceUp.FindAction("Submit");
        public InputAction Trick => m_Wrapper.m_FaceDownFaceUp.FindAction("Trick");

        /// <summary>
        /// Returns the card game map shared by all FaceDownFaceUpActions wrappers of this
        /// PlayerInput.
        /// </summary>
        public InputActionMap Get()
        {
            return m_Wrapper.m_FaceDownFaceUp;
        }

        public bool enabled => Get().enabled;

        public void Enable()
        {
            Get().Enable();
        }

        /// <summary>
        /// Disables only the card game map.
        /// </summary>
        public void Disable()
        {
            Get().Disable();
        }
    }
}
