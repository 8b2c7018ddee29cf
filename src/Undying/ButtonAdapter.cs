/*
 * Adapts a button's look and sounds to the platform and input device. Awake sets UIPlatform to PC,
 * deactivates NoButton objects on Mobile, and otherwise runs Init and then AdapteUI. AdapteUI
 * toggles the button image, key icon and text background. While enabled on a non-Mobile platform,
 * the component listens for input-device changes and swaps the key icon sprite for its ButtonType.
 * Pointer down and pointer enter play confirm, error or hover sounds chosen by ButtonType.
 */
using MiniUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Undying;
using Undying.Service;

namespace Undying
{
[DisallowMultipleComponent]
public class ButtonAdapter : MonoBehaviour, IInputDeviceChangeListener, IPointerEnterHandler, IPointerDownHandler
{
    public Transform keyIcon;

    public Transform textBg;

    public RectTransform buttonText;
    
    [Header("==== 修改以下值只作用于编辑器中 ===")] 
    public UI_Platform UIPlatform = UI_Platform.PC; 

    // 组件
    private Image buttonImage;
    private Image inputImage;
    private Vector2 buttonTextInitPos;

    [Header("没有按钮功能，按主机样式显示, 手机平台自动隐藏")] public bool NoButton;
    
    [Header("选择按钮提示图标的类型，会自动根据平台设置图片")] 
    public ButtonDefine ButtonType;

    void Awake()
    {
        // UIPlatform is overwritten with PC on every Awake, before the platform checks below read
        // it, so the Inspector value does not carry into runtime.
        UIPlatform = UI_Platform.PC;

        // A deactivated NoButton object returns before Init, so its cached Image fields and text
        // position stay unassigned.
        if (NoButton && UIPlatform == UI_Platform.Mobile)
        {
            gameObject.SetActive(false);
            return;
        }

        // Init must come first, because AdapteUI reads buttonImage and buttonTextInitPos.
        Init();
        AdapteUI();
    }

    private void OnEnable()
    {
        // On Mobile the key icon is hidden by AdapteUI, so no device listener is registered and
        // the sprite is never swapped.
        if (UIPlatform != UI_Platform.Mobile)
        {
            // Calling the handler right away sets the icon for the current device instead of
            // waiting for the next device change; inputImage is already set because Awake runs
            // before OnEnable.
            this.OnSwitchInputDevice(InputService.CurrentInputDevice);    
            InputService.RegisterInputDeviceChangeListener(this);
        }
    }

    private void OnDisable()
    {
        if (UIPlatform != UI_Platform.Mobile)
        {
            // This mirrors the registration in OnEnable under the same platform condition, so each
            // enable and disable pair stays balanced.
            InputService.UnregisterInputDeviceChangeListener(this);
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    private void Init()
    {
        // 获取组件
        buttonImage = gameObject.GetComponent<Image>();
        // keyIcon must carry an Image; OnSwitchInputDevice writes its sprite.
        inputImage = keyIcon.GetComponent<Image>();
        // The starting text position is kept so that the Mobile layout can reset x to 0 while
        // keeping the original y.
        this.buttonTextInitPos = this.buttonText.anchoredPosition;
    }

    public void OnPointerDown(PointerEventData data)
    {
        // All submit-type values and Cancel play the confirm sound, WrongKey plays the error
        // sound, and any other ButtonType stays silent.
        switch (ButtonType)
        {
            case ButtonDefine.Submit:
            case ButtonDefine.Cancel:
            case ButtonDefine.Submit_Event:
            case ButtonDefine.Submit_Dialogue:
            case ButtonDefine.Submit_BuildingFurnitureSpin: // 旋转
            case ButtonDefine.Submit_Restore:
            case ButtonDefine.Submit_BuildingPutDown:
                SoundService.PlaySFX2D("event:/SFX Sam/UI/Confirm");
                break;
            case ButtonDefine.WrongKey:
                SoundService.PlaySFX2D("event:/SFX Sam/UI/Error");
                break;

        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        // Submit_Dialogue plays the confirm sound on press but is not listed here, so it has no
        // hover sound.
        switch (ButtonType)
        {
            case ButtonDefine.Submit:
            case ButtonDefine.Cancel:
            case ButtonDefine.WrongKey:
            case ButtonDefine.Submit_Event:
            case ButtonDefine.Submit_Restore:
            case ButtonDefine.Submit_BuildingPutDown: // 放下
            case ButtonDefine.Submit_BuildingFurnitureSpin: // 旋转
                SoundService.PlaySFX2D("event:/SFX Sam/UI/Scroll-Hover");
                break;
        }
    }

    /// <summary>
    /// 设置按钮UI
    /// </summary>
    private void AdapteUI()
    {
        // NoButton uses console-style display on every platform: the button image is hidden, the
        // key icon and text background are shown, and the platform switch is skipped.
        if (NoButton)
        {
            if (this.buttonImage) this.buttonImage.enabled = false;
            this.keyIcon.gameObject.SetActive(true);
            this.textBg.gameObject.SetActive(true);
            return;
        }

        // PC shows the image and key icon; Console hides the image but keeps the icon; Mobile
        // shows the image, hides the icon and centers the text horizontally. The text background
        // is hidden in all three cases.
        switch (UIPlatform)
        {
            case UI_Platform.PC:
            {
                if (this.buttonImage) this.buttonImage.enabled = true;
                this.keyIcon.gameObject.SetActive(true);
                this.textBg.gameObject.SetActive(false);
            }
                break;
            case UI_Platform.Console:
            {
                if (this.buttonImage) this.buttonImage.enabled = false;
                this.keyIcon.gameObject.SetActive(true);
                this.textBg.gameObject.SetActive(false);
            }
                break;
            case UI_Platform.Mobile:
            {
                if (this.buttonImage) this.buttonImage.enabled = true;
                keyIcon.gameObject.SetActive(false);
                this.textBg.gameObject.SetActive(false);
                this.buttonText.anchoredPosition = new Vector2(0f, buttonTextInitPos.y);
            }
            break;
        }

    }
    
    public void OnSwitchInputDevice(InputDeviceModel deviceModel) {
        // The sprite is looked up from PlatformInputService by ButtonType alone.
        this.inputImage.sprite = PlatformInputService.GetButtonSprite(ButtonType);
    }
}
}
