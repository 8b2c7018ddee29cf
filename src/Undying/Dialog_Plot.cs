/*
 * Shows a plot note dialog fed through BaseUI: OnReceiveData reads the open type, a PlotInfo and a
 * callback, lays out the first page as photo and text or as photo or text alone, and opens the
 * content panel. <pwdId...> placeholders in the text become digits from the password table.
 * Confirm comes from either button, UISystem's submit event or OnInput; in TakeIt mode the first
 * confirm swaps to the take-it panel and the second runs the callback and closes with a HUD note,
 * while Page mode runs its callback and closes at once. Submit and scroll input are hooked 0.2
 * seconds after opening and unhooked in OnDisable.
 */
using UnityEngine;
using SF;
using UnityEngine.UI;
using System.Threading.Tasks;
using UnityEngine.InputSystem;
using System;
using Undying.UI;
using Undying.Service;
using Undying.GameCharacter.Player;
using Undying.World;


namespace Undying
{
    public class Dialog_Plot : MonoBehaviour , IInputDeviceChangeListener
    {
        [SerializeField]
        private Image mask;
        [SerializeField]
        private GameObject content;
        [SerializeField]
        private GameObject takeIt;
        
        [Header("Page2")]
        [SerializeField]
        private Button okButton;
        [SerializeField]
        private Image okButtonImg;
        [SerializeField]
        private Text context;
        [SerializeField]
        private RectTransform contextContent;
        [SerializeField]
        private Text pt_note;
        [SerializeField]
        private Image photo;

        //照片未全开放时，照片位置和文本的位置
        private Vector2 contextMove;
        private Vector2 ptNodeMove;

        [Header("Page1")]
        [SerializeField]
        private Text pt_explain;
        [SerializeField]
        private Text title;
        [SerializeField]
        private Button okButton2;
        [SerializeField]
        private Image okButton2Img;

        [SerializeField]
        private InputActionProperty navigateInput; // Vertical轴输入,用于滚动
        [SerializeField]
        private Scrollbar _scrollbar;
        [SerializeField]
        private GameObject scrollTipBtn;


        private System.Action _okCall;  //点击确认时，会执行的方法
        private System.Action _takeItOver; //领取物品完成时的操作

        private RectTransform photoRect;
        /// <summary>
        /// Set on every OnReceiveData; it decides whether the first confirm swaps panels (TakeIt)
        /// or closes the dialog (Page).
        /// </summary>
        private OpenPlotType openType;
        /// <summary>
        /// Bumped by every RegistryInput call and every OnDisable; a waiting RegistryInput hooks
        /// input only if the value still matches the one it took.
        /// </summary>
        private int registryInputVersion;

        void Awake()
        {
            // photoRect and the two positions below are read once here; ShowAll puts the text back
            // at these captured positions after ShowText has moved it.
            photoRect= photo.GetComponent<RectTransform>();
            okButton.onClick.AddListener(onOkButton);
            okButton2.onClick.AddListener(OkButton2);
            // Dialog data arrives through BaseUI, so OnReceiveData is the entry point each time
            // the dialog is opened.
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);

            contextMove = contextContent.localPosition;
            ptNodeMove = pt_note.rectTransform.localPosition;
        }

        private void Start()
        {
            OnInitInputDeviceListen();
        }

        private void OnInitInputDeviceListen()
        {
            // Sets the button sprites for the device already in use, then registers for changes;
            // OnDestroy removes the listener.
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        private void OnEnable()
        {

        }

        #region Input Logic

        /// <summary>
        /// scrolling and dirValue are written by the navigate callbacks and read by Update, which
        /// moves the scrollbar while the direction is held.
        /// </summary>
        private bool scrolling = false;
        private float dirValue = 0;
        private void Update()
        {
            if (!scrolling) return;
            // Moves by 1% of the range per frame per unit of vertical tilt, clamped to 0..1; with
            // dirValue 1 and a value of 0.5, the bar reaches 1 after 50 frames.
            _scrollbar.value = Mathf.Clamp(_scrollbar.value + dirValue * 0.01f, 0, 1);
        }

        private async void RegistryInput()
        {
            
            var timer = 0f;
            var version = ++registryInputVersion;
            // If the dialog is disabled or input is registered again before the delay ends, this
            // call does not add the handlers.
            while (timer < 0.2f)
            {
                // Counts unscaled time, so the 0.2 s delay still passes while Time.timeScale is 0;
                // Task.Yield hands control back between checks.
                timer += Time.unscaledDeltaTime;
                await Task.Yield();
            }
            if (version != registryInputVersion)
            {
                return;
            }
            // A Submit pressed within the first 0.2 s after opening is therefore not handled
            // through this event.
            UISystem.SubmitEvent += OnSubmit;
            navigateInput.action.performed += OnNavigatePressed;
            navigateInput.action.canceled += OnNavigateReleased;
            navigateInput.action.Enable();
            // The scroll hint follows whether the scrollbar object itself is active.
            scrollTipBtn.SetActive(_scrollbar.gameObject.activeSelf);
        }

        private void OnDisable()
        {
            // Invalidates any RegistryInput that is still waiting, so it will not hook input after
            // the dialog is disabled.
            registryInputVersion++;
            UISystem.SubmitEvent -= OnSubmit;
            navigateInput.action.performed -= OnNavigatePressed;
            navigateInput.action.canceled -= OnNavigateReleased;
            navigateInput.action.Disable();
            
        }
        
        private void OnNavigatePressed(InputAction.CallbackContext context)
        {
            scrolling = true;
            // Reads the action's current value rather than the callback context, and keeps only
            // the y component as the scroll direction.
            var dir = navigateInput.action.ReadValue<Vector2>();
            dirValue = dir.y;
        }

        private void OnNavigateReleased(InputAction.CallbackContext context)
        {
            // dirValue is left as is but is ignored until the next press sets scrolling again.
            scrolling = false;
        }

        private void OnSubmit()
        {
            // An active content panel means the first panel is up, so submit goes to okButton;
            // otherwise it goes to the take-it panel's button.
            if (content.activeSelf)
                okButton.onClick.Invoke();
            else
                okButton2.onClick.Invoke();
            SoundsManager.PlayMenuHighLightSound();
        }

        #endregion

        /// <summary>
        /// 关闭
        /// </summary>
        public void closeDialog(bool hudWillShowNote)
        {
            // Only the take-it path passes true; the HUD note repeats the title and the
            // explanation, which holds the cannot-read text if that buff was active.
            if (hudWillShowNote)
                HUD_MenuV2.Instance.ShowNote(title.text, pt_explain.text);
            GameUI.Instance.Dialog.Hide("Dialog_Plot");
        }

        private void OnReceiveData(object[] val)
        {
            // Adds OnInput to BaseUI and clears SGameUI's button handler on each open.
            GetComponent<BaseUI>().AddInputHandle(OnInput);
            SSingleton<SGameUI>.Instance.SetButtonInputHandler(null);
            // val is positional: [0] is the OpenPlotType, [1] the PlotInfo and [2] the callback
            // for that mode, which TakeIt stores in _takeItOver and Page stores in _okCall.
            openType = (OpenPlotType)val[0];
            var config = val[1] as PlotInfo;
            if (openType == OpenPlotType.TakeIt)
            {
                scaleRatio = 1;
                _takeItOver = val[2] as System.Action;
            }
            else if (openType == OpenPlotType.Page)
            {
                scaleRatio = 1;
                _okCall = val[2] as System.Action;
            }
            gameObject.SetActive(true);
            // Only the first page of the PlotInfo is shown.
            var firstContent = config.pages[0];
            switch (firstContent.pageType)
            {
                case PlotInfoType.All:
                    ShowAll(firstContent.picture, firstContent.text);
                    break;
                case PlotInfoType.OnlyPhoto:
                    ShowPhoto(firstContent.picture);
                    // ShowPhoto does not touch the enabled flags, so the photo-only case turns the
                    // photo on and the text off here.
                    SetEnabled(true, false);
                    break;
                case PlotInfoType.OnlyTxt:
                    ShowText(firstContent.text);
                    break;
            }
            pt_note.text = Language.GetTheTranslation(firstContent.pt_note);
            // The explanation is used as stored, while the note and title go through translation.
            pt_explain.text = firstContent.pt_explain;
            title.text = Language.GetTheTranslation(firstContent.title);

            //伊巫巫看不了
            if (CharacterService.GetMainPlayer().HasBuff("CantTalk"))
                context.text = pt_explain.text = Language.GetTheTranslation("UI/Plot/CantRead");
            mask.enabled = true;
            SetActiveObject(true);   //总是确保第一次显示的界面
            SoundService.PlaySFX2D("event:/SFX/UI/MenuHighlight");

            // Starts the delayed hookup of submit and scroll; as an async void method it returns
            // at its first await, so opening does not wait for it.
            RegistryInput();
        }
        public void OnInput(int ev)
        {
            // Only event code 4 is acted on; unlike OnSubmit, it checks takeIt explicitly and
            // plays no sound.
            if (ev == 4)
            {
                if(content.activeSelf)
                {
                    okButton.onClick?.Invoke();
                }
                else if(takeIt.activeSelf)
                {
                    okButton2.onClick?.Invoke();
                }
            }
        }
        float scaleRatio;
        private void ShowAll(Sprite image, string contentText)
        {
            ShowPhoto(image);
            contentText = GetContentTextWithPassword(contentText);
            context.text = contentText;
            // Restores the layout captured in Awake and a text box 237 high, undoing ShowText's
            // changes.
            contextContent.localPosition=contextMove;
            contextContent.sizeDelta = new Vector2(contextContent.sizeDelta.x, 237);
            pt_note.rectTransform.localPosition = ptNodeMove;
            SetEnabled(true, true);
        }
        private void ShowPhoto(Sprite image)
        {
            // Scales the sprite's pixel rect, so a 400x300 sprite at scaleRatio 1 gets a 400x300
            // sizeDelta; enabling the photo is left to the caller.
            photoRect.sizeDelta = new Vector2(image.rect.width * scaleRatio, image.rect.height * scaleRatio);
            photo.sprite = image;
        }

        //纯文本显示，文本内的<pwdId>01<pwdId>会被替换成密码
        private void ShowText(string contentText)
        {
            contentText = GetContentTextWithPassword(contentText);
            //没有photo显示
            context.text = contentText;
            SetEnabled(false, true);
            // Without a photo, the note sits at the parent's origin, the text starts 100 units
            // below it, and the text box grows to 531 to use the freed space.
            pt_note.rectTransform.localPosition = Vector2.zero;
            contextContent.localPosition = pt_note.rectTransform.localPosition + new Vector3(0, -100, 0);
            contextContent.sizeDelta = new Vector2(contextContent.sizeDelta.x, 531);

        }
        private void onOkButton()
        {
            // TakeIt takes two steps: this only swaps to the take-it panel, and OkButton2
            // finishes.
            if (openType == OpenPlotType.TakeIt)
            {
                SetActiveObject(false);
            }
            else if (openType == OpenPlotType.Page)
            {
                // Page mode calls _okCall without a null check, then closes without a HUD note.
                _okCall();

                closeDialog(false);
            }

        }

        private void OkButton2()
        {
            // Runs the take-it callback if one was given, then closes and shows the note on the
            // HUD.
            _takeItOver?.Invoke();
            closeDialog(true);
        }

        private void SetActiveObject(bool active)
        {
            // content and takeIt are always set opposite to each other, so exactly one panel is
            // active.
            content.SetActive(active);
            takeIt.SetActive(!active);
        }
        //决定两张图是否开启
        private void SetEnabled(bool photoen,bool contentb)
        {
            photo.enabled = photoen;
            context.enabled = contentb;
        }
        //处理密码
        private string GetContentTextWithPassword(string noteStr)
        {
            string strAfter = noteStr;
            // Placeholders come in pairs around an id, so splitting on the tag gives [before, id,
            // after]. For "Code <pwdId>01<pwdId>." with an entry holding 4, 0 and 7, the result is
            // "Code 407."; a numbered tag keeps only one digit, so <pwdId2> with that id yields
            // "0".
            if (noteStr.Contains("<pwdId>"))
            {
                string[] spilStr = System.Text.RegularExpressions.Regex.Split(noteStr, "<pwdId>");
                string pwdStr = GetPasswordStr(spilStr[1]);
                strAfter = spilStr[0] + pwdStr + spilStr[2];
            }
            else if (noteStr.Contains("<pwdId1>"))
            {
                string[] spilStr = System.Text.RegularExpressions.Regex.Split(noteStr, "<pwdId1>");
                string pwdStr = GetPasswordStr(spilStr[1]);
                strAfter = spilStr[0] + pwdStr[0] + spilStr[2];
            }
            else if (noteStr.Contains("<pwdId2>"))
            {
                string[] spilStr = System.Text.RegularExpressions.Regex.Split(noteStr, "<pwdId2>");
                string pwdStr = GetPasswordStr(spilStr[1]);
                strAfter = spilStr[0] + pwdStr[1] + spilStr[2];
            }
            else if (noteStr.Contains("<pwdId3>"))
            {
                string[] spilStr = System.Text.RegularExpressions.Regex.Split(noteStr, "<pwdId3>");
                string pwdStr = GetPasswordStr(spilStr[1]);
                strAfter = spilStr[0] + pwdStr[2] + spilStr[2];
            }

            // Any tag left after this pass, such as a second placeholder of a different kind, is
            // handled by recursing on the new string.
            if(strAfter.Contains("<pwdId"))
                return GetContentTextWithPassword(strAfter); // 解决套娃密码的问题
            
            return strAfter;
        }
        //获取密码
        private string GetPasswordStr(string pwdId)
        {
            // Outside play mode the table is not consulted, and a fixed "123" is returned.
            if (!Application.isPlaying)
            {
                return "123";
            }
      
            var hasValue = GameWorldBase.Instance.passwordDic.TryGetValue(pwdId, out var wordConfig);
            if (hasValue)
            {
                // The three numbers are joined as text, so num1 2, num2 5 and num3 9 give "259".
                return wordConfig.num1.ToString() + wordConfig.num2.ToString() + wordConfig.num3.ToString();
            }
            Debug.LogError("找不到pwdId为" + pwdId + "的密码");

            // An unknown id logs an error and yields "000" instead of failing.
            return 0.ToString()+0.ToString()+0.ToString();
           
        }

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            // Both confirm buttons get the Submit sprite for whatever device is current; the
            // deviceModel argument itself is not read.
            okButtonImg.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.Submit, false);
            okButton2Img.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.Submit, false);
        }
    }
}
