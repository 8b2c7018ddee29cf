using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions: the action maps of the player (MainPlayer), the menus (UI), the bag
/// (BagUI) and the card game (FaceDownFaceUp), built in code, with the control schemes whose
/// groups the bindings use. Each map is reached through its *Actions wrapper.
/// </summary>
public class PlayerInput
{
    /// <summary>
    /// A control scheme: the binding group of a kind of device.
    /// </summary>
    public struct ControlScheme
    {
        public string name;

        public ControlScheme(string name)
        {
            this.name = name;
        }
    }

    public InputActionAsset asset { get; }

    private readonly InputActionMap m_MainPlayer;
    private readonly InputActionMap m_UI;
    private readonly InputActionMap m_BagUI;
    private readonly InputActionMap m_FaceDownFaceUp;

    public PlayerInput()
    {
        asset = UnityEngine.ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "PlayerInput";
        m_MainPlayer = asset.AddActionMap("MainPlayer");
        m_MainPlayer.AddAction("AICommand", InputActionType.Button);
        m_MainPlayer.AddAction("AimDirection", InputActionType.Value);
        m_MainPlayer.AddAction("AimSwitchTarget", InputActionType.Button);
        m_MainPlayer.AddAction("AimSwitchTarget_ConsoleOnly", InputActionType.Button);
        m_MainPlayer.AddAction("AnlingSkill_Whistling", InputActionType.Button);
        m_MainPlayer.AddAction("AvailableControls", InputActionType.Button);
        m_MainPlayer.AddAction("Bag", InputActionType.Button);
        m_MainPlayer.AddAction("CallPartnerHelp", InputActionType.Button);
        m_MainPlayer.AddAction("Cancel", InputActionType.Button);
        m_MainPlayer.AddAction("CheckMiniMap", InputActionType.Button);
        m_MainPlayer.AddAction("CheckMission", InputActionType.Button);
        m_MainPlayer.AddAction("CheckNote", InputActionType.Button);
        m_MainPlayer.AddAction("CheckSkill", InputActionType.Button);
        m_MainPlayer.AddAction("CodySkill_Whistling", InputActionType.Button);
        m_MainPlayer.AddAction("ControllerEquipItem", InputActionType.Button);
        m_MainPlayer.AddAction("ControllerEquipmentNavigate", InputActionType.Value);
        m_MainPlayer.AddAction("Equipment1", InputActionType.Button);
        m_MainPlayer.AddAction("Equipment2", InputActionType.Button);
        m_MainPlayer.AddAction("Equipment3", InputActionType.Button);
        m_MainPlayer.AddAction("Equipment4", InputActionType.Button);
        m_MainPlayer.AddAction("Equipment5", InputActionType.Button);
        m_MainPlayer.AddAction("Equipment6", InputActionType.Button);
        m_MainPlayer.AddAction("FirstAction", InputActionType.Button);
        m_MainPlayer.AddAction("ForceHoldHands", InputActionType.Button);
        m_MainPlayer.AddAction("FourthAction", InputActionType.Button);
        m_MainPlayer.AddAction("HudMenuModifier", InputActionType.Button);
        m_MainPlayer.AddAction("Map", InputActionType.Button);
        m_MainPlayer.AddAction("Move", InputActionType.Value);
        m_MainPlayer.AddAction("Pause", InputActionType.Button);
        m_MainPlayer.AddAction("PointerAim", InputActionType.Button);
        m_MainPlayer.AddAction("QTE", InputActionType.Button);
        m_MainPlayer.AddAction("Reload", InputActionType.Button);
        m_MainPlayer.AddAction("Rescue", InputActionType.Button);
        m_MainPlayer.AddAction("SecondAction", InputActionType.Button);
        m_MainPlayer.AddAction("Shoot", InputActionType.Button);
        m_MainPlayer.AddAction("Sneak", InputActionType.Button);
        m_MainPlayer.AddAction("ThirdAction", InputActionType.Button);
        m_MainPlayer.AddAction("TryLockOn", InputActionType.Button);
        m_UI = asset.AddActionMap("UI");
        m_UI.AddAction("AIWheelDirection", InputActionType.Value);
        m_UI.AddAction("ArrowButton", InputActionType.Button);
        m_UI.AddAction("Cancel", InputActionType.Button);
        m_UI.AddAction("ComboInput_01", InputActionType.Button);
        m_UI.AddAction("Navigate", InputActionType.Value);
        m_UI.AddAction("NavigateButton", InputActionType.Button);
        m_UI.AddAction("NavigatePressing", InputActionType.Button);
        m_UI.AddAction("NavigatePressRelease", InputActionType.Button);
        m_UI.AddAction("NavigationButtonDown", InputActionType.Button);
        m_UI.AddAction("NavigationButtonUp", InputActionType.Button);
        m_UI.AddAction("PageLeft", InputActionType.Button);
        m_UI.AddAction("PageLeft2", InputActionType.Button);
        m_UI.AddAction("PageRight", InputActionType.Button);
        m_UI.AddAction("PageRight2", InputActionType.Button);
        m_UI.AddAction("Rescue", InputActionType.Button);
        m_UI.AddAction("ScrollWheel", InputActionType.Value);
        m_UI.AddAction("Submit", InputActionType.Button);
        m_UI.AddAction("Submit2", InputActionType.Button);
        m_UI.AddAction("Submit3", InputActionType.Button);
        m_UI.AddAction("Submit_Sort", InputActionType.Button);
        m_UI.AddAction("Track", InputActionType.Button);
        m_UI.AddAction("TutorialScroll", InputActionType.Value);
        m_UI.AddAction("Upgrade", InputActionType.Button);
        m_BagUI = asset.AddActionMap("BagUI");
        m_BagUI.AddAction("DropSlot", InputActionType.Button);
        m_BagUI.AddAction("OpenOptionMenu", InputActionType.Button);
        m_BagUI.AddAction("PickSlot", InputActionType.Button);
        m_FaceDownFaceUp = asset.AddActionMap("FaceDownFaceUp");
        m_FaceDownFaceUp.AddAction("Discard", InputActionType.Button);
        m_FaceDownFaceUp.AddAction("Giveup", InputActionType.Button);
        m_FaceDownFaceUp.AddAction("Raise", InputActionType.Value);
        m_FaceDownFaceUp.AddAction("RaiseHold", InputActionType.Button);
        m_FaceDownFaceUp.AddAction("RaiseSubmit", InputActionType.Button);
        m_FaceDownFaceUp.AddAction("Selected", InputActionType.Value);
        m_FaceDownFaceUp.AddAction("Skip", InputActionType.Button);
        m_FaceDownFaceUp.AddAction("Submit", InputActionType.Button);
        m_FaceDownFaceUp.AddAction("Trick", InputActionType.Button);
    }

    /// <summary>
    /// Only the bindings of these groups are used; null uses all.
    /// </summary>
    public InputBinding? bindingMask { get; set; }

    public ControlScheme PCScheme => new ControlScheme("PC");
    public ControlScheme PS4Scheme => new ControlScheme("PS4");
    public ControlScheme XboxScheme => new ControlScheme("Xbox");
    public ControlScheme SwitchScheme => new ControlScheme("Switch");

    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    public MainPlayerActions MainPlayer => new MainPlayerActions(this);

    public struct MainPlayerActions
    {
        private readonly PlayerInput m_Wrapper;

        public MainPlayerActions(PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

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

        public InputActionMap Get()
        {
            return m_Wrapper.m_MainPlayer;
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

    public UIActions UI => new UIActions(this);

    public struct UIActions
    {
        private readonly PlayerInput m_Wrapper;

        public UIActions(PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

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

        public InputActionMap Get()
        {
            return m_Wrapper.m_UI;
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

    public BagUIActions BagUI => new BagUIActions(this);

    public struct BagUIActions
    {
        private readonly PlayerInput m_Wrapper;

        public BagUIActions(PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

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

    public FaceDownFaceUpActions FaceDownFaceUp => new FaceDownFaceUpActions(this);

    public struct FaceDownFaceUpActions
    {
        private readonly PlayerInput m_Wrapper;

        public FaceDownFaceUpActions(PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction Discard => m_Wrapper.m_FaceDownFaceUp.FindAction("Discard");
        public InputAction Giveup => m_Wrapper.m_FaceDownFaceUp.FindAction("Giveup");
        public InputAction Raise => m_Wrapper.m_FaceDownFaceUp.FindAction("Raise");
        public InputAction RaiseHold => m_Wrapper.m_FaceDownFaceUp.FindAction("RaiseHold");
        public InputAction RaiseSubmit => m_Wrapper.m_FaceDownFaceUp.FindAction("RaiseSubmit");
        public InputAction Selected => m_Wrapper.m_FaceDownFaceUp.FindAction("Selected");
        public InputAction Skip => m_Wrapper.m_FaceDownFaceUp.FindAction("Skip");
        public InputAction Submit => m_Wrapper.m_FaceDownFaceUp.FindAction("Submit");
        public InputAction Trick => m_Wrapper.m_FaceDownFaceUp.FindAction("Trick");

        public InputActionMap Get()
        {
            return m_Wrapper.m_FaceDownFaceUp;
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
}
