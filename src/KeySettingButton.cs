/*
 * Shows one rebindable input binding, identified by bindingPath, as a key sprite with a cover
 * overlay that marks its state. RefreshKeySprite reads the current binding through InputService. A
 * missing name or sprite gives the Empty state. A binding that differs from the saved one gives
 * Changed, and an equal one gives Normal. Clicking the button runs an interactive rebind. It marks
 * the button Changing, tells the parent KeySettingPage, listens for invalid-key events and pauses
 * input while InputService.Rebind is awaited.
 */
using MiniUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Undying;
using Undying.Service;
using Language = Undying.Language;

public class KeySettingButton : MonoBehaviour
{
    /// <summary>
    /// Selects which overlay sprite imgCorver shows. Normal shows none.
    /// </summary>
    public enum KeySettingState
    {
        Normal,
        Changing,
        Changed,
        Empty
    }

    [SerializeField]
    private string bindingPath = "MainPlayer/FirstAction";
    [SerializeField]
    private Image imgKey;
    [SerializeField]
    private Image imgCorver;
    [SerializeField]
    private KeySettingSprites _keySprites;
    [SerializeField]
    private Button button;
    /// <summary>
    /// Taken from the nearest parent in Awake. The button must sit under a KeySettingPage for
    /// OnClick to work.
    /// </summary>
    private KeySettingPage _keySettingPage;
    private KeySettingState _state = KeySettingState.Normal;

    private void Awake()
    {
        _keySettingPage = GetComponentInParent<KeySettingPage>();
        button.onClick.AddListener(this.OnClick);
    }

    private void OnEnable()
    {
        RefreshKeySprite();
    }

    public void SetState(KeySettingState state)
    {
        _state = state;
        switch (_state)
        {
            case KeySettingState.Normal:
                imgCorver.sprite = null;
                break;
            case KeySettingState.Changing:
                imgCorver.sprite = _keySprites.ChangingKeySprite;
                break;
            case KeySettingState.Changed:
                imgCorver.sprite = _keySprites.ChangedKeySprite;
                break;
            case KeySettingState.Empty:
                imgCorver.sprite = _keySprites.EmptyKeySprite;
                break;
        }

        // The cover is hidden only in Normal. Every other state shows its sprite from _keySprites.
        imgCorver.enabled = _state != KeySettingState.Normal;
    }

    public KeySettingState GetState()
    {
        return _state;
    }

    public void RefreshKeySprite()
    {
        // The Empty check comes before the sprite lookup, and the lookup's result is checked for
        // null, so both an unbound action and a name without a sprite end as Empty.
        var inputButtonName = InputService.GetInputBindValue(bindingPath);
        if (inputButtonName == string.Empty)
        {
            SetState(KeySettingState.Empty);
            return;
        }

        var sprite = InputService.GetButtonSpriteByName(inputButtonName);
        if (sprite == null)
        {
            SetState(KeySettingState.Empty);
            return;
        }

        SetKeySprite(sprite);

        // The current binding is compared with the saved one. A rebind that has not been saved yet
        // therefore shows the Changed overlay.
        var savedButtonName = InputService.GetSavedInputBindValue(bindingPath);
        if (inputButtonName != savedButtonName)
        {
            SetState(KeySettingState.Changed);
        }
        else
        {
            SetState(KeySettingState.Normal);
        }
    }

    public void SetKeySprite(Sprite sprite)
    {
        imgKey.sprite = sprite;
    }

    /// <summary>
    /// Registered only for the time of a rebind in OnClick. It shows a toast that the pressed key
    /// cannot be used.
    /// </summary>
    private void OnInvalidKey(object[] args)
    {
        var tip = Language.GetTheTranslation("UI/KetboardSetting/WarningNotUseKey");
        UIManager.Instance.ShowToast(tip);
    }
    
    private void OnInvalidKeyController(object[] args)
    {
        var tip = Language.GetTheTranslation("UI/KetboardSetting/WarningNotSupport");
        UIManager.Instance.ShowToast(tip);
    }

    /// <summary>
    /// async void click handler. The steps after the await run only once InputService.Rebind
    /// completes.
    /// </summary>
    private async void OnClick()
    {
        SetState(KeySettingState.Changing);
        _keySettingPage.OnBindStart();
        EventService.Register("InvalidKey", OnInvalidKey);
        EventService.Register("InvalidKeyController", OnInvalidKeyController);
        // Player and UI action assets are disabled so that the key pressed to rebind does not also
        // trigger game or menu actions.
        InputService.PlayerInput?.Disable();
        EventSystem.current.GetComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>().actionsAsset.Disable();
        await InputService.Rebind(bindingPath);
        EventSystem.current.GetComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>().actionsAsset.Enable();
        // The invalid-key handlers are removed after the rebind, so toasts appear only while this
        // button is rebinding.
        EventService.UnRegister("InvalidKey", OnInvalidKey);
        EventService.UnRegister("InvalidKeyController", OnInvalidKeyController);
        _keySettingPage.OnBindFinish();
    }
}
