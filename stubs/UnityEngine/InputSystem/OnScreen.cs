// Stand-in for the Input System's OnScreenControl and InputSystemUIInputModule: on-screen controls feed a device control; the UI module drives the EventSystem from actions.
using System;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.OnScreen
{
    public abstract class OnScreenControl : MonoBehaviour
    {
        public string controlPath
        {
            get => controlPathInternal;
            set => controlPathInternal = value;
        }

        protected abstract string controlPathInternal { get; set; }

        // Sends the value to the control at controlPath, adding a device of that layout when none is there.
        protected void SendValueToControl<TValue>(TValue value) where TValue : struct
        {
            var path = controlPath;
            if (string.IsNullOrEmpty(path)) return;
            var control = InputSystem.FindControl(path);
            if (control == null)
            {
                var layout = path.TrimStart('/').Split('/')[0].Trim('<', '>');
                // Only a Gamepad, Keyboard or Mouse layout gets a device added here, so a path
                // naming any other layout sends nothing, whereas the Input System's
                // OnScreenControl adds a device for whatever layout its control path names.
                InputDevice device = layout switch
                {
                    "Gamepad" => new Gamepad(),
                    "Keyboard" => new Keyboard(),
                    "Mouse" => new Mouse(),
                    _ => null
                };
                if (device == null) return;
                InputSystem.AddDevice(device);
                control = InputSystem.FindControl(path);
                if (control == null) return;
            }
            StandIn.InputDriver.Set(control, value);
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    // Sends the UI actions to the EventSystem's selected object: navigate moves the selection, submit and cancel call its handlers.
    public class InputSystemUIInputModule : UIBehaviour
    {
        InputActionAsset actionsAsset_;

        internal override bool OnRect => false;

        public InputActionReference move { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }

        public InputActionAsset actionsAsset
        {
            get => actionsAsset_;
            set
            {
                Unhook();
                actionsAsset_ = value;
                InputActionReference Find(string n) => value?.FindAction("UI/" + n) is InputAction a ? InputActionReference.Create(a) : null;
                move = Find("Navigate");
                submit = Find("Submit");
                cancel = Find("Cancel");
                if (isActiveAndEnabled) Hook();
            }
        }

        // Without an asset of its own the module makes the default UI actions, as the engine's module does.
        protected override void Awake()
        {
            base.Awake();
            if (actionsAsset_ != null) return;
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            asset.name = "DefaultInputActions";
            var ui = asset.AddActionMap("UI");
            // Each default action here has a single binding, whereas the Input System's
            // DefaultInputActions bind navigation, submit and cancel to many more controls and
            // also add pointer actions such as point and click.
            ui.AddAction("Navigate", InputActionType.Value, "<Gamepad>/leftStick");
            ui.AddAction("Submit", InputActionType.Button, "<Keyboard>/enter");
            ui.AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape");
            actionsAsset = asset;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Hook();
            move?.action?.Enable();
            submit?.action?.Enable();
            cancel?.action?.Enable();
        }

        protected override void OnDisable()
        {
            Unhook();
            base.OnDisable();
        }

        bool hooked;

        void Hook()
        {
            if (hooked) return;
            hooked = true;
            if (move?.action != null) move.action.performed += OnMove;
            if (submit?.action != null) submit.action.performed += OnSubmit;
            if (cancel?.action != null) cancel.action.performed += OnCancel;
        }

        void Unhook()
        {
            if (!hooked) return;
            hooked = false;
            if (move?.action != null) move.action.performed -= OnMove;
            if (submit?.action != null) submit.action.performed -= OnSubmit;
            if (cancel?.action != null) cancel.action.performed -= OnCancel;
        }

        EventSystem System => GetComponent<EventSystem>();

        void OnMove(InputAction.CallbackContext ctx)
        {
            var es = System;
            if (es == null || !es.sendNavigationEvents) return;
            var v = ctx.ReadValue<Vector2>();
            if (v.sqrMagnitude < 0.01f) return;
            var dir = Mathf.Abs(v.x) > Mathf.Abs(v.y) ? (v.x > 0 ? MoveDirection.Right : MoveDirection.Left) : (v.y > 0 ? MoveDirection.Up : MoveDirection.Down);
            var data = new AxisEventData(es) { moveDir = dir };
            EventSystem.Send<IMoveHandler>(es.currentSelectedGameObject, h => h.OnMove(data));
        }

        void OnSubmit(InputAction.CallbackContext ctx)
        {
            var es = System;
            if (es == null || !es.sendNavigationEvents) return;
            var data = new BaseEventData(es);
            EventSystem.Send<ISubmitHandler>(es.currentSelectedGameObject, h => h.OnSubmit(data));
        }

        void OnCancel(InputAction.CallbackContext ctx)
        {
            var es = System;
            if (es == null || !es.sendNavigationEvents) return;
            var data = new BaseEventData(es);
            EventSystem.Send<ICancelHandler>(es.currentSelectedGameObject, h => h.OnCancel(data));
        }
    }
}
