/*
 * Runs a betting panel where the player stakes or raises a count of one inventory item an NPC
 * wants, and the NPC answers by comparing a weighted bet with its wealth value. OnReceiveData
 * loads the NPC's name, icon, wanted item and weights, and OnEnable wires input actions and
 * buttons for the current _betState. The Counter setter rewrites the dialog, tips and submit text
 * on every change. Confirming branches to a call, a refusal or free play, and each branch rebinds
 * the submit action to the next step: stake calls start the game through _gamePanel, and raise
 * calls return it to the Trick state. Handlers added to InputService actions are removed in
 * OnDisable, OnConfirmButton and IntilizedBetPanel, so every add needs a matching removal.
 */
using System;
using DG.Tweening;
using SF;
using Undying;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Text;
using System.Threading.Tasks;
using System.Linq;

public class Dialog_FDFUBet : MonoBehaviour
{
    /// <summary>
    /// Chooses the branch taken by OnEnable, OnConfirmButton and the counter handlers;
    /// IntilizedBetPanel sets it back to Stake.
    /// </summary>
    public enum BetState
    {
        Stake, Raise,
    }

    public Text _playerNameText;
    public Text _npcNameText;
    public Text _title;
    public Image _playerIcon;
    public Image _npcIcon;
    public Text _playerDialogText;
    public Text _npcDialogText;
    public Text _playerBet;
    public Text _npcBet;
    public Text _totleBet;
    public Transform _totleBg;
    public Transform _npcDialog;
    public Image _itemIcon;
    public Text _itemCounter;
    public Text _betInfo; //显示当前面板上的典藏估价及财产信息
    public BetState _betState; // 下注状态

    public GameObject _imagePrefab;
    public Transform _playerSlot;
    public Transform _npcSlot;

    public Transform _warningPanel;

    public GamePanel _gamePanel;

    /// <summary>
    /// Set by OnReceiveData, which falls back to a fixed id when the NPC data gives an empty one.
    /// </summary>
    public string _npcWantedItemId;
    /// <summary>
    /// Multiplies the stake before it is compared with _npcWealthValue. With weight 2 and wealth
    /// 12, a Counter of 5 gives 10 &lt; 12 and the NPC calls, while 6 gives 12, which is not below
    /// 12, so the NPC refuses.
    /// </summary>
    public float _stakeWealthMultipleWeight;
    /// <summary>
    /// Multiplies the running raise total, Counter plus _totelCounter, before it is compared with
    /// _npcWealthValue.
    /// </summary>
    public float _raiseWealthMultipleWeight;
    public float _giveupRaiseRate;
    public float _giveupRaiseRateChangedValue;

    /// <summary>
    /// The amount being offered this round, on top of the _totelCounter already called. Each set
    /// redraws the player's line, the tips and the submit text.
    /// </summary>
    public int Counter
    {
        get
        {
            return _counter;
        }

        set
        {
            // A nonzero bet shows the submit button, and in Raise it also re-enables both submit
            // actions that a zero bet disabled.
            if (value != 0)
            {
                int counter = 0;
                _counter = value;
                _submitBtn.transform.parent.gameObject.SetActive(true);
                if (_betState == BetState.Raise)
                {
                    InputService.PlayerInput.FaceDownFaceUp.Submit.Enable();
                    InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.Enable();
                }
                StringBuilder NPCTalk = new StringBuilder();
                StringBuilder tips = new StringBuilder();
                NPCTalk.Append(Language.GetTheTranslation("FDFU/UI/Bet/Player1Talk"));
                // Formats the bet count together with the translated name of the wanted item.
                NPCTalk.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Bet/Player1Num"), _counter, Language.GetTheTranslation("Item/" + _npcWantedItemId)));
                tips.Append("<color=#FF7A00>");
                try
                {
                    counter = InventoryService.CommonInventory.GetCanProvideCount(_npcWantedItemId); //得到该类型物品存储的数量
                }
                catch
                {
                    // If the inventory lookup throws, stock counts as zero, so the remaining-stock
                    // figure in the tips goes negative by the bet.
                    counter = 0;
                }
                // Arguments are the total bet, the doubled pot and the stock left. With
                // _totelCounter 3, Counter 2 and stock 10, they are 5, 10 and 5.
                tips.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Bet/Currency"), (_totelCounter + Counter), (2 * (_totelCounter + Counter)), (counter - (_totelCounter + Counter))));
                tips.Append("</color>");
                _playerDialogText.text = NPCTalk.ToString();
                _betInfo.text = tips.ToString();
                _itemCounter.text = Counter.ToString();
                OnPlayerButton();
            }
            else
            {
                int counter = 0;
                _counter = value;
                // Only Raise hides the submit button at zero. In Stake it stays visible, so a zero
                // bet can be confirmed and leads to FreeCall.
                if (_betState == BetState.Raise)
                {
                    _submitBtn.transform.parent.gameObject.SetActive(false);
                    InputService.PlayerInput.FaceDownFaceUp.Submit.Disable();
                    InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.Disable();
                }
                StringBuilder NPCTalk = new StringBuilder();
                StringBuilder tips = new StringBuilder();
                NPCTalk.Append(Language.GetTheTranslation("FDFU/UI/Bet/Player1Talk"));
                NPCTalk.Append("···");
                tips.Append("<color=#FF7A00>");
                try
                {
                    counter = InventoryService.CommonInventory.GetCanProvideCount(_npcWantedItemId); //得到该类型物品存储的数量
                }
                catch
                {
                    counter = 0;
                }
                tips.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Bet/Currency"), (_totelCounter + Counter), (2 * (_totelCounter + Counter)), (counter - (_totelCounter + Counter))));
                tips.Append("</color>");

                _betInfo.text = tips.ToString();
                _playerDialogText.text = NPCTalk.ToString();
                _itemCounter.text = Counter.ToString();
                // A zero bet relabels the submit button with the free-play text.
                OnFreePlayButton();
            }

        }

    }

    private int _counter;

    private Vector2 _stickValue;
    /// <summary>
    /// The amount both sides have already called. Call and RaiseCall add Counter to it, and
    /// Intilized resets it.
    /// </summary>
    public int _totelCounter;
    public int _npcWealthValue; // npc财富积累值
    public Button _submitBtn;
    public Button _cancelBtn;
    public Button _freeConfirmBtn;
    public Button _freeCancelBtn;
    public Button _aBtn;
    public Button _dBtn;
    public Button _leftBtn;
    public Button _rightBtn;

    /// <summary>
    /// Only the first Awake sets this, so later instances never replace it. GetInstance returns the
    /// stored value, or null when it is unset.
    /// </summary>
    private static Dialog_FDFUBet _instance;
    /// <summary>
    /// True while the hold action is held down; ChangeCounterEvent keeps stepping the counter while
    /// it stays true.
    /// </summary>
    private bool betting;
    public static Dialog_FDFUBet GetInstance()
    {
        if (_instance != null)
        {
            return _instance;
        }

        return null;
    }
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }
    /// <summary>
    /// args[0] must be an NPCController. If it is not, the as-cast gives null and the next line
    /// throws.
    /// </summary>
    public void OnReceiveData(object[] args)
    {
        var npc = args[0] as NPCController;
        var data = npc.GetFaceDownFaceUpData();
        _playerNameText.text = Language.GetTheTranslation(WorldService.GetMainPlayerType().ToString());
        _playerIcon.sprite = GetTalkerSprite(WorldService.GetMainPlayerType().ToString());
        if (npc.IsRandomName)
        {
            _npcNameText.text = Language.GetTheTranslation(npc.PreNameTerm) + Language.GetTheTranslation(npc.BaseNameTerm);
        }
        else
        {
            _npcNameText.text = Language.GetTheTranslation(npc.NameTerm);
        }
        _npcIcon.sprite = npc.RoleSprite;
        // An empty wanted-item id falls back to a fixed default id, so the icon and inventory
        // lookups always get an id.
        if (data._npcWantedItemId != string.Empty)
        {
            _npcWantedItemId = data._npcWantedItemId;
            this._itemIcon.sprite = ItemService.GetItemIcon(data._npcWantedItemId);
        }
        else
        {
            _npcWantedItemId = "Item_Material_Bullet_Shell_T01";
            this._itemIcon.sprite = ItemService.GetItemIcon(_npcWantedItemId);
        }
        _npcWealthValue = data._wealthValue;
        _stakeWealthMultipleWeight = data._stakeWealthMultipleWeight;
        _raiseWealthMultipleWeight = data._raiseWealthMultipleWeight;
        _giveupRaiseRate = data._giveupRaiseRate;
        _giveupRaiseRateChangedValue = data._giveupRaiseRateChangedValue;
    }
    /// <summary>
    /// Setting Counter through its property, not the field, also refreshes the texts and the submit
    /// button.
    /// </summary>
    public void Intilized()
    {
        _totelCounter = 0;
        Counter = 0;
    }
    /// <summary>
    /// Stake clears both counters, and its cancel closes the dialog. Raise clears only Counter and
    /// keeps the amount already called, and its cancel returns to the game.
    /// </summary>
    private void OnEnable()
    {

        if (_betState == BetState.Stake)
        {
            Intilized();
            InputService.PlayerInput.FaceDownFaceUp.Giveup.performed += OnCancelButton;
            _cancelBtn.onClick.AddListener(OnCancelButton);
            _cancelBtn.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/Bet/FreePlay/Back");
            _title.text = Language.GetTheTranslation("FDFU/UI/Bet");
        }
        else
        {
            Counter = 0;
            InputService.PlayerInput.FaceDownFaceUp.Giveup.performed += BackToGame;
            _cancelBtn.onClick.AddListener(BackToGame);
            _cancelBtn.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/Raise/GiveUp");
            _title.text = Language.GetTheTranslation("FDFU/UI/Raise");
        }

        // Hides the NPC's speech bubble until the NPC answers a confirm.
        _npcDialog.localScale = Vector3.zero;
        // PlayerInput注册
        InputService.PlayerInput.FaceDownFaceUp.Raise.performed += ChangeCounter;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.started += ChangeCounter_Hold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled += ChangeCounter_EndHold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled += ChangeCounterEvent;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.performed += ChangeCounterEvent;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed += OnConfirmButton;
        _aBtn.interactable = true;
        _dBtn.interactable = true;
        _rightBtn.interactable = true;
        _leftBtn.interactable = true;
        // Clearing first keeps repeated enables from stacking OnConfirmButton on the button; Call,
        // RaiseCall and FreeCall later swap it out.
        _submitBtn.onClick.RemoveAllListeners();
        _submitBtn.onClick.AddListener(OnConfirmButton);
    }

    /// <summary>
    /// Removes every handler that any branch may have added. Removing a delegate that is not
    /// subscribed does nothing in C#.
    /// </summary>
    private void OnDisable()
    {
        _cancelBtn.onClick.RemoveAllListeners();
        _npcDialog.localScale = Vector3.zero;
        // PlayerInput注销
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= OnConfirmButton;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= OnGameStart;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= BackToGame;
        InputService.PlayerInput.FaceDownFaceUp.Raise.performed -= ChangeCounter;
        InputService.PlayerInput.FaceDownFaceUp.Submit.performed -= FreeGameStart;
        InputService.PlayerInput.FaceDownFaceUp.Giveup.performed -= OnCancelButton;
        InputService.PlayerInput.FaceDownFaceUp.Giveup.performed -= BackToGame;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.started -= ChangeCounter_Hold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled -= ChangeCounter_EndHold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.performed -= ChangeCounterEvent;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled -= ChangeCounterEvent;
        // Object.Destroy takes effect after the current frame, so childCount and the array indexes
        // stay stable while this loop runs.
        for (int i = 0; i < _npcSlot.childCount; i++)
        {
            GameObject.Destroy(_npcSlot.GetComponentsInChildren<Image>()[i].gameObject);
        }
        for (int i = 0; i < _playerSlot.childCount; i++)
        {
            GameObject.Destroy(_playerSlot.GetComponentsInChildren<Image>()[i].gameObject);
        }
        _playerBet.text = string.Empty;
        _npcBet.text = string.Empty;
        _totleBet.text = string.Empty;
        _npcDialog.transform.localScale = Vector3.zero;
        _aBtn.interactable = false;
        _dBtn.interactable = false;
        _rightBtn.interactable = false;
        _leftBtn.interactable = false;
        _totleBg.localScale = Vector3.zero;
        _warningPanel.transform.localScale = Vector3.zero;
        _warningPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// The continuation after the 500 ms delay runs on Unity's main thread, so the icon is read
    /// again from whatever _npcWantedItemId holds by then.
    /// </summary>
    private async void Start()
    {
        _freeConfirmBtn.onClick.AddListener(FreeGameStart);
        _freeCancelBtn.onClick.AddListener(FreeGameCancel);
        await Task.Delay(500);
        _itemIcon.sprite = ItemService.GetItemIcon(_npcWantedItemId);
    }

    /// <summary>
    /// Counter input and the arrow buttons are switched off while the NPC answers; WontCall
    /// switches them back on. In Raise, with weight 1.5, total 4 and Counter 2, the check is 9
    /// against the wealth value.
    /// </summary>
    public void OnConfirmButton()
    {
        InputService.PlayerInput.FaceDownFaceUp.Raise.performed -= ChangeCounter;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.started -= ChangeCounter_Hold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled -= ChangeCounter_EndHold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.performed -= ChangeCounterEvent;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled -= ChangeCounterEvent;
        _aBtn.interactable = false;
        _dBtn.interactable = false;
        _rightBtn.interactable = false;
        _leftBtn.interactable = false;

        switch (_betState)
        {
            case BetState.Stake:
                // A zero stake is not compared with the wealth value; it goes straight to the
                // free-play offer.
                if (Counter > 0)
                {
                    if (_stakeWealthMultipleWeight * Counter < _npcWealthValue)
                    {
                        Call();
                    }

                    else
                    {
                        WontCall();
                    }
                }
                else
                {
                    FreeCall();
                }
                break;
            case BetState.Raise:
                if (_raiseWealthMultipleWeight * (Counter + _totelCounter) < _npcWealthValue)
                {
                    RaiseCall();
                }

                else
                {
                    RaiseWontCall();
                }
                break;
        }
    }

    /// <summary>
    /// The input path tests the running total (Counter + _totelCounter) against the NPC's wealth.
    /// The button overload above tests Counter alone for a stake. The two give the same answer
    /// while _totelCounter is zero.
    /// </summary>
    public void OnConfirmButton(InputAction.CallbackContext context)
    {
        InputService.PlayerInput.FaceDownFaceUp.Raise.performed -= ChangeCounter;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.started -= ChangeCounter_Hold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled -= ChangeCounter_EndHold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.performed -= ChangeCounterEvent;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled -= ChangeCounterEvent;
        _aBtn.interactable = false;
        _dBtn.interactable = false;
        _rightBtn.interactable = false;
        _leftBtn.interactable = false;
        switch (_betState)
        {
            case BetState.Stake:
                Debug.Log("Stake");
                if (Counter > 0)
                {
                    if (_stakeWealthMultipleWeight * (Counter + _totelCounter) < _npcWealthValue)
                    {
                        Call();
                    }

                    else
                    {
                        WontCall();
                    }
                }
                else
                {
                    FreeCall();
                }
                break;
            case BetState.Raise:
                Debug.Log("Raiseeeee");
                if (_raiseWealthMultipleWeight * (Counter + _totelCounter) < _npcWealthValue)
                {
                    RaiseCall();
                }

                else
                {
                    RaiseWontCall();
                }
                break;
        }
    }

    /// <summary>
    /// When nothing is staked, this opens the warning panel and moves the next submit from
    /// OnGameStart to FreeGameStart. Otherwise it starts a paid game. SetUpdate(true) lets the
    /// DOTween tween run regardless of Time.timeScale.
    /// </summary>
    public void OnGameStart()
    {
        if (Counter + _totelCounter == 0)
        {
            _warningPanel.gameObject.SetActive(true);
            _warningPanel.transform.DOScale(Vector3.one, 0.5f).SetUpdate(true);
            InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= OnGameStart;
            InputService.PlayerInput.FaceDownFaceUp.Submit.performed += FreeGameStart;
            return;
        }
        _gamePanel.StartGame();
        // The game mode is written after StartGame has been called.
        GamePanel.GetInstance()._gameMode = GamePanel.GameMode.notFree;
    }

    public void OnGameStart(InputAction.CallbackContext context)
    {

        if (Counter + _totelCounter == 0)
        {
            _warningPanel.gameObject.SetActive(true);
            _warningPanel.transform.DOScale(Vector3.one, 0.5f).SetUpdate(true);
            InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= OnGameStart;
            InputService.PlayerInput.FaceDownFaceUp.Submit.performed += FreeGameStart;
            return;
        }
        _gamePanel.StartGame();
        GamePanel.GetInstance()._gameMode = GamePanel.GameMode.notFree;
    }
    /// <summary>
    /// Starts the game, shrinks the warning panel and marks the mode as free.
    /// </summary>
    public void FreeGameStart()
    {
        _gamePanel.StartGame();
        _warningPanel.transform.DOScale(Vector3.zero, 0.5f).SetUpdate(true);
        GamePanel.GetInstance()._gameMode = GamePanel.GameMode.free;
    }

    public void FreeGameStart(InputAction.CallbackContext context)
    {
        _gamePanel.StartGame();
        _warningPanel.transform.DOScale(Vector3.zero, 0.5f).SetUpdate(true);
        GamePanel.GetInstance()._gameMode = GamePanel.GameMode.free;
    }
    /// <summary>
    /// Only shrinks the warning panel. It stays active, and FreeGameStart stays bound to Submit.
    /// </summary>
    public void FreeGameCancel()
    {
        _warningPanel.transform.DOScale(Vector3.zero, 0.5f).SetUpdate(true);
    }
    public void FreeGameCancel(InputAction.CallbackContext context)
    {
        _warningPanel.transform.DOScale(Vector3.zero, 0.5f).SetUpdate(true);
    }
    /// <summary>
    /// Commits the stake to the total and shows the NPC matching it. The labels show this round's
    /// Counter, and the pot is shown as Counter times two, so a Counter of 5 shows 10.
    /// </summary>
    private void Call()
    {
        _totelCounter += Counter;
        _npcDialog.DOScale(Vector3.one, 0.5f).SetUpdate(true);
        _npcDialogText.text = Language.GetTheTranslation("FDFU/UI/Bet/Player2Call");
        // Spawns at most 24 images. IntilizedItemImage adds none when Counter is above 24.
        for (int i = 0; i < Mathf.Clamp(Counter, 0, 24); i++)
        {
            IntilizedItemImage(_npcSlot);
        }
        _playerBet.text = Counter.ToString();
        _npcBet.text = Counter.ToString();
        _totleBg.DOScale(Vector3.one, 0.5f).SetUpdate(true);
        _totleBet.text = (2 * Counter).ToString();
        _submitBtn.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/Bet/Button/Start");
        // From here, submit starts the game instead of confirming another bet.
        _submitBtn.onClick.RemoveAllListeners();
        _submitBtn.onClick.AddListener(OnGameStart);
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= OnConfirmButton;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed += OnGameStart;
    }

    /// <summary>
    /// Clears the panel and then hides the dialog registered under the Dialog_FaceDownFaceUp name.
    /// </summary>
    public void OnCancelButton(InputAction.CallbackContext context)
    {
        IntilizedBetPanel();
        GameUI.Instance.Dialog.Hide(nameof(Dialog_FaceDownFaceUp));
    }

    /// <summary>
    /// Clears the slots and labels, returns _betState to Stake and unbinds RaiseSubmit handlers.
    /// Counters are not reset here; OnEnable resets them.
    /// </summary>
    public void IntilizedBetPanel()
    {
        for (int i = 0; i < _npcSlot.childCount; i++)
        {
            GameObject.Destroy(_npcSlot.GetComponentsInChildren<Image>()[i].gameObject);
        }
        for (int i = 0; i < _playerSlot.childCount; i++)
        {
            GameObject.Destroy(_playerSlot.GetComponentsInChildren<Image>()[i].gameObject);
        }
        _playerBet.text = string.Empty;
        _npcBet.text = string.Empty;
        _totleBet.text = string.Empty;
        _npcDialog.transform.localScale = Vector3.zero;
        _submitBtn.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/Bet/Button/Start");
        _betState = BetState.Stake;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= OnConfirmButton;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= OnGameStart;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= FreeGameStart;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= BackToGame;
    }

    public void OnCancelButton()
    {
        IntilizedBetPanel();
        GameUI.Instance.Dialog.Hide(nameof(Dialog_FaceDownFaceUp));
    }

    /// <summary>
    /// Works like Call, but submit then leads to BackToGame instead of starting a game, and the
    /// submit label is left unchanged.
    /// </summary>
    private void RaiseCall()
    {
        _totelCounter += Counter;
        _npcDialog.DOScale(Vector3.one, 0.5f).SetUpdate(true);
        _npcDialogText.text = Language.GetTheTranslation("FDFU/UI/Bet/Player2Call");
        for (int i = 0; i < Mathf.Clamp(Counter, 0, 24); i++)
        {
            IntilizedItemImage(_npcSlot);
        }
        _playerBet.text = Counter.ToString();
        _npcBet.text = Counter.ToString();
        _totleBg.DOScale(Vector3.one, 0.5f).SetUpdate(true);
        _totleBet.text = (2 * Counter).ToString();
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= OnConfirmButton;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed += BackToGame;
        _submitBtn.onClick.RemoveAllListeners();
        _submitBtn.onClick.AddListener(BackToGame);
    }

    /// <summary>
    /// Swaps the game panel back in for the raise panel. It re-enables the submit actions the
    /// Counter setter disables at zero, then resumes play in the Trick state.
    /// </summary>
    private void BackToGame(InputAction.CallbackContext context)
    {
        _gamePanel._gamePanel.gameObject.SetActive(true);
        _gamePanel._raisePanel.gameObject.SetActive(false);
        InputService.PlayerInput.FaceDownFaceUp.Submit.Enable();
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.Enable();
        _gamePanel.ChangeGameState(GamePanel.FaceDownFaceUpGameState.Trick);
    }

    private void BackToGame()
    {
        _gamePanel._gamePanel.gameObject.SetActive(true);
        _gamePanel._raisePanel.gameObject.SetActive(false);
        InputService.PlayerInput.FaceDownFaceUp.Submit.Enable();
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.Enable();
        _gamePanel.ChangeGameState(GamePanel.FaceDownFaceUpGameState.Trick);
    }
    /// <summary>
    /// The NPC agrees to free play. OnGameStart is bound to RaiseSubmit, and with a zero total it
    /// opens the warning panel.
    /// </summary>
    private void FreeCall()
    {
        _npcDialogText.text = Language.GetTheTranslation("FDFU/UI/Bet/Player2FreePlay");
        _npcDialog.DOScale(Vector3.one, 0.5f).SetUpdate(true);
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed += OnGameStart;
        _submitBtn.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/Bet/Button/Start");
        _submitBtn.onClick.RemoveAllListeners();
        _submitBtn.onClick.AddListener(OnGameStart);
    }

    /// <summary>
    /// The NPC refuses, and betting is reopened so the player can change the amount and confirm
    /// again.
    /// </summary>
    private void WontCall()
    {
        _npcDialog.transform.DOScale(Vector3.one, 0.5f).SetUpdate(true);
        _npcDialogText.text = Language.GetTheTranslation("FDFU/UI/Bet/Player2WontCall");
        // Removing before adding stops repeated refusals from stacking OnConfirmButton calls.
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed -= OnConfirmButton;
        InputService.PlayerInput.FaceDownFaceUp.RaiseSubmit.performed += OnConfirmButton;

        InputService.PlayerInput.FaceDownFaceUp.Raise.performed += ChangeCounter;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.started += ChangeCounter_Hold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled += ChangeCounter_EndHold;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.performed += ChangeCounterEvent;
        InputService.PlayerInput.FaceDownFaceUp.RaiseHold.canceled += ChangeCounterEvent;
        _aBtn.interactable = true;
        _dBtn.interactable = true;
        _rightBtn.interactable = true;
        _leftBtn.interactable = true;
    }
    /// <summary>
    /// The NPC gives up. A tip naming the NPC is shown, and its callback closes the raise panel and
    /// calls FinallyWin.
    /// </summary>
    private void RaiseWontCall()
    {
        StringBuilder NPCTalk = new StringBuilder();
        NPCTalk.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Raise/GiveUp/Whom"), _npcNameText.text));
        _gamePanel.ShowGameoverTips(NPCTalk.ToString(), () =>
        {
            _gamePanel._raisePanel.gameObject.SetActive(false);
            _gamePanel._gamePanel.gameObject.SetActive(true);
            _gamePanel.FinallyWin();
        });
    }

    private void OnFreePlayButton()
    {
        _submitBtn.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/Bet/Player1FreePlay");
    }
    private void OnPlayerButton()
    {
        _submitBtn.GetComponent<ButtonController>().text = Language.GetTheTranslation("UI/Op/Confirm");
    }

    /// <summary>
    /// The bet is capped by stock. With stock 10 and total 7, Counter goes from 2 to 3 because 9
    /// &lt; 10, then stops because 10 is not below 10.
    /// </summary>
    public void IncreaseCounter()
    {
        if (Counter + _totelCounter < InventoryService.CommonInventory.GetCanProvideCount(_npcWantedItemId))
        {
            Counter += 1;
            SoundService.PlaySFX2D("event:/SFX Kit/UI/Scroll-Hover");
            IntilizedItemImage(_playerSlot);
        }
    }
    /// <summary>
    /// After the decrement, DestroyItemImage uses the new Counter as the index. Going from 3 to 2
    /// removes the image at index 2, the third one.
    /// </summary>
    public void DecreaseCounter()
    {
        if (Counter > 0)
        {
            Counter -= 1;
            SoundService.PlaySFX2D("event:/SFX Kit/UI/Scroll-Hover");
            DestroyItemImage();
        }
    }
    /// <summary>
    /// Callers change Counter before calling this, so the image count follows Counter up to 24.
    /// </summary>
    private void IntilizedItemImage(Transform parent)
    {
        if (Counter <= 24)
        {
            var item = Instantiate(_imagePrefab, parent);
            item.GetComponent<Image>().sprite = ItemService.GetItemIcon(_npcWantedItemId);
            // The int overload of Random.Range excludes its maximum, so the tilt is a whole number
            // of degrees from -30 to 14.
            float randomHight = UnityEngine.Random.Range(-30, 15);
            item.transform.Rotate(new Vector3(0, 0, randomHight));
        }
    }
    private void DestroyItemImage()
    {
        // When Counter drops from 25 to 24 no image is removed, which matches the 24 that were
        // created.
        if (Counter >= 0 && Counter < 24)
        {
            GameObject.Destroy(_playerSlot.GetComponentsInChildren<Image>()[Counter].gameObject);
        }
    }
    /// <summary>
    /// Stick input beyond 0.5 in either direction moves the bet by one; DecreaseCounter itself
    /// stops at zero.
    /// </summary>
    public void ChangeCounter(InputAction.CallbackContext context)
    {
        Vector2 counter = InputService.PlayerInput.FaceDownFaceUp.Raise.ReadValue<Vector2>();
        if (counter.x >= 0.5f)
        {
            IncreaseCounter();
        }
        else if (counter.x < -0.5f)
        {
            if (_betState == BetState.Stake)
            {
                DecreaseCounter();
            }
            else if (Counter > 0)
            {
                DecreaseCounter();
            }
        }
    }

    public void ChangeCounter_EndHold(InputAction.CallbackContext context)
    {
        betting = false;
        _stickValue = Vector2.zero;
    }

    /// <summary>
    /// The stick is read once when the hold starts, so the direction stays fixed until the hold is
    /// released.
    /// </summary>
    public void ChangeCounter_Hold(InputAction.CallbackContext context)
    {
        betting = true;
        _stickValue = InputService.PlayerInput.FaceDownFaceUp.Raise.ReadValue<Vector2>();
    }

    /// <summary>
    /// Bound to both performed and canceled. On performed, it steps the counter every 100 ms while
    /// betting stays true. On canceled, ChangeCounter_EndHold was added first, so it runs first and
    /// clears betting. A neutral stick also ends the loop.
    /// </summary>
    public async void ChangeCounterEvent(InputAction.CallbackContext context)
    {

        while (betting)
        {
            if (_stickValue.x >= 0.5f)
            {
                IncreaseCounter();
                await Task.Delay(100);
            }
            else if (_stickValue.x < -0.5f)
            {
                if (_betState == BetState.Stake)
                {
                    DecreaseCounter();
                    await Task.Delay(100);
                }
                else if (Counter > 0)
                {
                    DecreaseCounter();
                    await Task.Delay(100);
                }
                else
                {
                    await Task.Delay(100);
                }
            }
            else
            {
                betting = false;
            }
        }
    }


    /// <summary>
    /// Uses the text after the last underscore of the id, so "X_Y" loads
    /// "Head.spriteatlas[Dialog_Y_Normal]". An id without an underscore is used whole.
    /// WaitForCompletion blocks until the asset is loaded.
    /// </summary>
    private Sprite GetTalkerSprite(string id)
    {
        var idParts = id.Split('_');
        var path = $"Head.spriteatlas[Dialog_" + idParts.Last() + "_Normal]";
        return PureSingleton<SAssetsManager>.Instance.LoadAsset<Sprite>(path).WaitForCompletion();
    }
}
