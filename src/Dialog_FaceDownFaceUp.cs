/*
 * Hosts the face-down/face-up game dialog. Incoming data goes to the bet and game panels, input
 * switches from the UI map to the FaceDownFaceUp map, and the raise panel opens in its Stake
 * state. Closing reverses the input switch, resets the bet panel, destroys the trick items in both
 * slots and refreshes the table. Result reads through to the game panel and is cleared on each
 * enable, and WaitResultCoroutine lets a caller yield until the dialog deactivates.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Undying;
using Undying.Service;
using System.Collections;



public class Dialog_FaceDownFaceUp : MonoBehaviour
{
    public int? Result { get => _gamePanel.Result; }

    public GamePanel _gamePanel;
    public Dialog_FDFUBet _betPanel;



    void Awake()
    {
        // Registers with the SF.BaseUI on the same object, so that component must be present when
        // Awake runs.
        GetComponent<SF.BaseUI>().AddReciveDataHandler(OnReceiveData);
    }

    void OnEnable()
    {
        _gamePanel.Result = null;
    }

    void OnDisable()
    {
        InputService.PlayerInput.UI.Enable();
        InputService.PlayerInput.FaceDownFaceUp.Disable();

        _gamePanel._raisePanel.GetComponent<Dialog_FDFUBet>().IntilizedBetPanel();
        // Unity's Destroy takes effect at the end of the frame, so childCount and the child
        // indexes stay stable while this loop runs.
        for(int i = 0; i < _gamePanel._activeTrickSlot.childCount; ++i)
        {

            Destroy(_gamePanel._activeTrickSlot.GetChild(i).gameObject);
        }
        for(int i = 0; i < _gamePanel._passiveTrickSlot.childCount; ++i)
        {
            Destroy(_gamePanel._passiveTrickSlot.GetChild(i).gameObject);
        }

        _gamePanel.RefreshTable();
        
    }

    public void OnReceiveData(params object[] args)
    {
        _betPanel.OnReceiveData(args);
        _gamePanel.OnReceiveData(args);

        InputService.PlayerInput.UI.Disable();
        InputService.PlayerInput.FaceDownFaceUp.Enable();

        _gamePanel._raisePanel.GetComponent<Dialog_FDFUBet>()._betState = Dialog_FDFUBet.BetState.Stake;
        _gamePanel._raisePanel.gameObject.SetActive(true);

        _gamePanel.RefreshTable();

    }

    /// <summary>
    /// Finishes on the first frame in which this object's own activeSelf is false. Inactive parents
    /// are not checked.
    /// </summary>
    public IEnumerator WaitResultCoroutine()
    {
        while (gameObject.activeSelf)
        {
            yield return null;
        }
    }

}
