/*
 * Shows a tutorial panel and runs a callback when the player confirms it. Show activates the panel
 * and blocks closing for one second, so a confirm press already held when it opens does not
 * dismiss it at once. After that, the confirm input action or a direct OnConfirm call runs the
 * stored callback and hides the panel.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class CommentWallTutorial : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;

    [SerializeField]
    private InputActionProperty confirm;

    private Action confirmCallback;

    private bool canClose;

    private void OnEnable()
    {
        
        confirm.action.performed += OnConfirm;
        confirm.action.Enable();
    }

    private void OnDisable()
    {
        confirm.action.performed -= OnConfirm;
        confirm.action.Disable();

    }
    /// <summary>
    /// Show is async void, so callers cannot await it. It returns at the first await, while
    /// canClose is still false.
    /// </summary>
    public async void Show(Action callback)
    {
        canClose = false;
        confirmCallback = callback;
        this.gameObject.SetActive(true);
        // For the first 1000 ms both OnConfirm overloads return early and the panel stays open.
        await Task.Delay(1000);
        canClose = true;
    }

    public void OnConfirm()
    {
        if (canClose == false)
        {
            return;
        }
        confirmCallback?.Invoke();
        this.gameObject.SetActive(false);
    }
    /// <summary>
    /// Same check as the parameterless overload. This one is bound to the confirm input action in
    /// OnEnable.
    /// </summary>
    public void OnConfirm(InputAction.CallbackContext context)
    {
        if (canClose == false)
        {
            return;
        }
        confirmCallback?.Invoke();
        this.gameObject.SetActive(false);
    }
}
