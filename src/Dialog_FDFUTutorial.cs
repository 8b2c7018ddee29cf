/*
 * Tutorial dialog that, while enabled, keeps the FaceDownFaceUp input map off and moves a
 * scrollbar from the TutorialScroll input. Closing it turns that map back on and fires
 * onPlayFirstly one time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Undying;
using Undying.Service;

public class Dialog_FDFUTutorial : MonoBehaviour 
{
    [SerializeField] Scrollbar scrollbar;
    [SerializeField] float scrollSpeed = 0.15f;

    public Action onPlayFirstly;

    void Start() 
    {

    }

    void OnEnable()
    {
        InputService.PlayerInput.FaceDownFaceUp.Disable();
    }
    void OnDisable()
    {
        InputService.PlayerInput.FaceDownFaceUp.Enable();
        // The callback is invoked before it is cleared, so subscribers run once per close. Later
        // closes do nothing until someone subscribes again.
        onPlayFirstly?.Invoke();
        ClearAction(ref onPlayFirstly);
    }

    void Update()
    {
        // The map is disabled again on each frame, so it stays off for as long as the tutorial
        // shows, whatever enables it in the meantime.
        if(InputService.PlayerInput.FaceDownFaceUp.enabled)
            InputService.PlayerInput.FaceDownFaceUp.Disable();

        OnTutorialScroll();
    }


    void OnTutorialScroll()
    {
        Vector2 dir = InputService.PlayerInput.UI.TutorialScroll.ReadValue<Vector2>();
        // Only pushes beyond half deflection scroll. Unscaled time keeps scrolling when timeScale
        // is zero: at 0.15 and 60 fps, each frame adds 0.0025.
        if(dir.y > 0.5f )
        {
            scrollbar.value += scrollSpeed * Time.unscaledDeltaTime;
            return;
        }
        else if(dir.y < - 0.5f)
        {
            scrollbar.value -= scrollSpeed * Time.unscaledDeltaTime;
        }
    }

    void ClearAction(ref Action action)
    {
        if (action == null) return;

        Delegate[] delegates = action.GetInvocationList();

        for (int i = 0; i < delegates.Length; i++)
        {
            action -= delegates[i] as Action;
        }

        action = null;
    }
}
