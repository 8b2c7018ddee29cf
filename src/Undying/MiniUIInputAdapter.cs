/*
 * Forwards Input System UI actions to MiniUI.UIManager. OnEnable subscribes twelve handlers to
 * PlayerInput.UI, and OnDisable removes the same twelve. Every handler acts only while a MiniUI
 * page is open. Submit, cancel and single-step navigation also require window focus and both Atom
 * flags, screen translation and movie mode, to be false. Stick and d-pad vectors are reduced to
 * steps of -1, 0 or 1 per axis before being passed on.
 */
using MiniUI;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityAtoms.BaseAtoms;

/// <summary>
/// [ミニUI用アダプター クラス] Input-System 1.0.0対応
/// Mini UIで利用する入力受付UIを処理するスクリプト
/// この項目は必須ではありません。入力処理に依存する場合は入力処理作成後に作成してください
/// </summary>
namespace Undying
{
    public class MiniUIInputAdapter : MonoBehaviour
    {
        /// <summary>
        /// These Atom values are read each time an event fires, so changes take effect immediately.
        /// </summary>
        [SerializeField] private BoolReference isMovieMode;
        [SerializeField] private BoolReference inScreenTranslation;
        
        void OnEnable()
        {
            // PlayerInput must already exist when this component is enabled, because it is
            // dereferenced here without a null check.
            var ui = Service.InputService.PlayerInput.UI;
            ui.Submit.performed += OnSubmit;                        // 決定ボタン
            ui.Cancel.performed += OnCancel;                        // キャンセルボタン
            ui.Track.performed += OnResetButton;                    // X
            ui.Submit2.performed += OnApplyButton;                  // Y
            ui.NavigateButton.performed += OnNavigate;              // アイテム移動
            ui.NavigatePressing.performed += OnNavigationPressing;  // スライダー移動長押し
            ui.NavigatePressing.canceled += OnNavigationPressingCancelled;  // スライダー移動長押し中止
            ui.PageLeft.performed += OnPageLeft;                    // LB
            ui.PageRight.performed += OnPageRight;                  // RB
            ui.PageLeft2.performed += OnPageLeft2;                   // LT
            ui.PageRight2.performed += OnPageRight2;                 // RT
            ui.Submit_Sort.performed += OnRButton;                   // R3
        }
        
        void OnDisable()
        {
            // When PlayerInput is gone by disable time, the method returns without unsubscribing.
            if(Service.InputService.PlayerInput == null) return;
            var ui = Service.InputService.PlayerInput.UI;
            // Each removal must name the same action, phase and method as its addition in
            // OnEnable, or that handler stays subscribed.
            ui.Submit.performed -= OnSubmit;
            ui.Cancel.performed -= OnCancel;
            ui.Track.performed -= OnResetButton;
            ui.Submit2.performed -= OnApplyButton;
            ui.NavigateButton.performed -= OnNavigate;
            ui.NavigatePressing.performed -= OnNavigationPressing;
            ui.NavigatePressing.canceled -= OnNavigationPressingCancelled;
            ui.PageLeft.performed -= OnPageLeft;
            ui.PageRight.performed -= OnPageRight;
            ui.PageLeft2.performed -= OnPageLeft2;
            ui.PageRight2.performed -= OnPageRight2;
            ui.Submit_Sort.performed -= OnRButton;
        }
        
        /// <summary>
        ///  [ミニUI用入力受付関数] 決定
        ///  "Enter" キー
        /// </summary>
        public void OnSubmit(InputAction.CallbackContext context)
        {
            // ウインドウがフォーカスされなくなったか
            if (!Application.isFocused) return;

            // The checks run in this order: focus, translation, movie mode, then whether a page is
            // open. Any failing check drops the press.
            if (inScreenTranslation.Value) return;
            if (isMovieMode.Value) return;
            
            // [FOR 決定入力]
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
            {
                MiniUI.UIManager.Instance.OnSubmitButton();
            }
        }

        /// <summary>
        ///  [ミニUI用入力受付関数] キャンセル
        ///  "Backspace" キー・"Esc" キー
        /// </summary>
        public void OnCancel(InputAction.CallbackContext context)
        {
            // ウインドウがフォーカスされなくなったか
            if (!Application.isFocused) return;


            // Cancel is gated by the same focus and flag checks as submit.
            if (inScreenTranslation.Value) return;
            if (isMovieMode.Value) return;
            
            // [FOR キャンセル入力]
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
            {
                MiniUI.UIManager.Instance.OnCancelButton();
            }
        }

        private void OnNavigate(InputAction.CallbackContext context)
        {
            // ウインドウがフォーカスされなくなったか
            if (!Application.isFocused) return;
                
            // ページが開かれているかチェック
            if (!MiniUI.UIManager.Instance.IsAnyPageOpened()) return;

            // Here page-open is tested before the flags, which gives the same result as the order
            // in OnSubmit.
            if (inScreenTranslation.Value) return;
            if (isMovieMode.Value) return;
            
            
            // [FOR アイテム移動]
            var value = context.ReadValue<Vector2>();
            // Each axis uses a 0.5 threshold. For example, (0.7, -0.8) gives moveX 1 and moveY 1,
            // while exactly 0.5 on an axis gives 0 for that axis.
            var moveX = 0;
            var moveY = 0;
            // -1に近い=左へ移動させる, +1に近い=右へ移動させる
            if (value.x < -0.5f) moveX = -1;
            else if (value.x > 0.5f) moveX = 1;
            
            // -1に近い=上へ移動させる, +1に近い=下へ移動させる
            // ※右スティックの値が上が＋になるので、上下の方を逆にしている
            if (value.y < -0.5f) moveY = 1;
            else if (value.y > 0.5f) moveY = -1;

            // 移動あり
            if (moveX != 0 || moveY != 0) MiniUI.UIManager.Instance.OnNavigateButton(moveX, moveY);
        }
        
        // リセットボタン
        public void OnResetButton(InputAction.CallbackContext context)
        {
            // Reset, apply, page and R handlers check only that a page is open, not focus or the
            // Atom flags.
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
            {
                MiniUI.UIManager.Instance.OnResetButton();
            }
        }
            
        // 適用ボタン
        public void OnApplyButton(InputAction.CallbackContext context)
        {
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
            {
                MiniUI.UIManager.Instance.OnApplyButton();
            }
        }

        public void OnNavigationPressing(InputAction.CallbackContext context)
        {
            // Held navigation skips the focus and flag checks that OnNavigate applies.
            if (!MiniUI.UIManager.Instance.IsAnyPageOpened())
               return;
            
            var moveX = 0;
            var moveY = 0;

            var value = context.ReadValue<Vector2>();

            // The same 0.5 threshold and flipped y as OnNavigate apply, so held and single-step
            // input map identically.
            if (value.x < -0.5f) moveX = -1;
            else if (value.x > 0.5f) moveX = 1;
            
            if (value.y < -0.5f) moveY = 1;
            else if (value.y > 0.5f) moveY = -1;
            
            // A diagonal passes both steps in one call.
            if(moveX != 0 || moveY != 0) MiniUI.UIManager.Instance.OnNavigatePressingPerformed(moveX, moveY);
        }
        
        public void OnNavigationPressingCancelled(InputAction.CallbackContext context)
        {
            // If the page closes during a hold, the cancel is not forwarded to UIManager.
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
                MiniUI.UIManager.Instance.OnNavigatePressingCancelled();
        }

        public void OnPageLeft(InputAction.CallbackContext context)
        {
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
            {
                // The first argument is the direction, -1 for left and 1 for right. The second is
                // 1 for PageLeft/PageRight and 2 for PageLeft2/PageRight2.
                MiniUI.UIManager.Instance.OnPageNavigateButton(-1, 1);
            }
        }
        
        public void OnPageRight(InputAction.CallbackContext context)
        {
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
            {
                // This is the rightward counterpart of OnPageLeft, with a tier of 1.
                MiniUI.UIManager.Instance.OnPageNavigateButton(1, 1);
            }
        }
        
        public void OnPageLeft2(InputAction.CallbackContext context)
        {
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
            {
                // This is the second-tier left page, sending tier 2.
                MiniUI.UIManager.Instance.OnPageNavigateButton(-1, 2);
            }
        }
        
        public void OnPageRight2(InputAction.CallbackContext context)
        {
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
            {
                // This is the second-tier right page, sending tier 2.
                MiniUI.UIManager.Instance.OnPageNavigateButton(1, 2);
            }
        }
        
        public void OnRButton(InputAction.CallbackContext context)
        {
            if (MiniUI.UIManager.Instance.IsAnyPageOpened())
            {
                // This is bound to the Submit_Sort action in OnEnable.
                MiniUI.UIManager.Instance.OnRButton();
            }
        }
    }
}
