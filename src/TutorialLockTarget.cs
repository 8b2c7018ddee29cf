/*
 * Shows the keyboard group when the current input device is PC and the controller group otherwise.
 * It refreshes on start, on each enable, and whenever InputService reports a device switch.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying;
using Undying.Service;
using UnityEngine.EventSystems;

public class TutorialLockTarget :MonoBehaviour, IInputDeviceChangeListener
{
    [SerializeField] private GameObject GroupKeyBoard;
    [SerializeField] private GameObject GroupController;
   
    void Start()
    {
        OnSwitchInputDevice(InputService.CurrentInputDevice);
        InputService.RegisterInputDeviceChangeListener(this);
    }

    void OnDestroy() {
        InputService.UnregisterInputDeviceChangeListener(this);
    }

    private void OnEnable()
    {
        
        SetImage();
    }

    /// <summary>
    /// Ignores the passed model and rereads InputService.CurrentInputDevice.
    /// </summary>
    public void OnSwitchInputDevice(InputDeviceModel deviceModel) => SetImage();

    void SetImage()
    {
        if (InputService.CurrentInputDevice == InputDeviceModel.PC)
        {
            GroupKeyBoard.SetActive(true);
            GroupController.SetActive(false);
        }
        else
        {
            GroupKeyBoard.SetActive(false);
            GroupController.SetActive(true);
        }
    }
}
