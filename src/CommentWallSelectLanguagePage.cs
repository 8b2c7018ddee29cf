/*
 * Shows a list of language buttons and reports the chosen one to a caller-supplied listener.
 * OnOpen activates the page, rebuilds the MouseKeyButtonGroup from every child HorverButton,
 * selects the first one and stores the listener. Vertical input moves the selection, either
 * through the Navigate action or through OnNavigateButton. Submitting, by mouse click or the
 * Select action, passes the selected button's GameObject name to the listener and deactivates the
 * page. OnEnable and OnDisable tie the two input actions to the page's active state, so input is
 * only handled while it is shown.
 */
using System;
using MiniUI;
using UnityEngine;
using UnityEngine.InputSystem;
using Undying;
using Undying.Service;

public class CommentWallSelectLanguagePage : MonoBehaviour
{
    [SerializeField]
    private MouseKeyButtonGroup _buttonGroup;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private InputActionProperty Select;

    [SerializeField]
    private InputActionProperty Navigate;
    /// <summary>
    /// Set by OnOpen. It receives the selected button's GameObject name, so the button objects must
    /// be named with whatever value the caller expects.
    /// </summary>
    private Action<string> clickListener;

    private void OnEnable()
    {
        Select.action.Enable();
        Select.action.performed += OnSubmitButton;

        Navigate.action.Enable();
        Navigate.action.performed += OnNaviagate;
    }

    private void OnDisable()
    {
        // Deactivating the page after a submit runs this, which unhooks both actions so that
        // further presses do nothing until the page is opened again.
        Select.action.Disable();
        Select.action.performed -= OnSubmitButton;

        Navigate.action.Disable();
        Navigate.action.performed -= OnNaviagate;
    }

    private void InitButtonGroup()
    {
        // The group is rebuilt on every open, so buttons added or removed under this object
        // between opens are picked up.
        var buttons = gameObject.GetComponentsInChildren<HorverButton>();
        _buttonGroup.Clear();
        for (var i = 0; i < buttons.Length; ++i)
        {
            var button = buttons[i];
            _buttonGroup.AddButton(button);
            // Removes any earlier click listener before adding it, so each button has one.
            button.Button.onClick.RemoveListener(OnSubmitButton);
            button.Button.onClick.AddListener(OnSubmitButton);
        }
    }

    public void OnOpen(Action<string> listener)
    {
        // The page must be active before the buttons are collected, because
        // GetComponentsInChildren skips inactive children by default.
        gameObject.SetActive(true);
        _animator?.Play("open");

        InitButtonGroup();
        _buttonGroup.SelectFirst();
        // The listener given to the latest call to OnOpen replaces any earlier one.
        clickListener = listener;
    }

    /// <summary>
    /// dirx is ignored: only vertical movement changes the selection.
    /// </summary>
    public void OnNavigateButton(int dirx, int diry)
    {
        if (diry != 0)
        {
            _buttonGroup.OnNavigateButton(0, diry);
        }
    }

    /// <summary>
    /// Click path, wired to every button in InitButtonGroup. Unlike the Select-action overload
    /// below, it plays no confirm sound.
    /// </summary>
    public void OnSubmitButton()
    {
        clickListener?.Invoke(_buttonGroup.CurrentSelectedButton.name);
        gameObject.SetActive(false);
    }

    public void OnSubmitButton(InputAction.CallbackContext context)
    {
        clickListener?.Invoke(_buttonGroup.CurrentSelectedButton.name);
        SoundService.PlaySFX2D("event:/SFX Kim/UI/Confirm");
        gameObject.SetActive(false);
    }

    public void OnOpenAnimationFinish()
    {
    }

    public void OnNaviagate(InputAction.CallbackContext context)
    {
        // Stick or key input is turned into one step: negative y (down) passes 1 and positive y
        // (up) passes -1 as the group's vertical direction. For example, y = -0.7 gives 1.
        var vec = Navigate.action.ReadValue<Vector2>();
        if (vec.y != 0)
        {
            var dirx = 0;
            if (vec.y< 0)
            {
                dirx = 1;
            } 
                
            if (vec.y > 0)
            {
                dirx = -1;
            }
            
            _buttonGroup.OnNavigateButton(0, dirx);
        }
    }

    public void OnCancelButton()
    {
        gameObject.SetActive(false);
    }
}
