/*
 * OnChangeText steps a zombie transformation sequence by index. Indexes 0, 1, 3 and 4 show
 * translated lines, index 2 swaps the background and text-box sprites, and index 5 hides the
 * object and opens the game over dialog. StartAnimation and StopAnimation play the
 * "zombie_transfer" and "none" states.
 */
using Undying;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class ZombieTransfer : MonoBehaviour
    {
        public Text _text;
        public Animator _animator;
        public Image BG;
        public Image textBG;

        public void OnChangeText(int index)
        {
            switch (index)
            {
                case 0:
                    _text.text = Language.GetTheTranslation("zombie_transfer_1");
                    break;
                case 1:
                    _text.text = Language.GetTheTranslation("zombie_transfer_2");
                    break;
                case 2:
                    // WaitForCompletion blocks until each sprite has loaded. Indexes outside 0 to
                    // 5 do nothing.
                    BG.sprite = SF.PureSingleton<SF.SAssetsManager>.Instance.LoadAsset<Sprite>("arts/sprites/ui/zombieBG").WaitForCompletion();
                    textBG.sprite = SF.PureSingleton<SF.SAssetsManager>.Instance.LoadAsset<Sprite>("arts/sprites/ui/zombie_rect").WaitForCompletion();
                    break;
                case 3:
                    _text.text = Language.GetTheTranslation("zombie_transfer_3");
                    break;
                case 4:
                    _text.text = Language.GetTheTranslation("zombie_transfer_4");
                    break;
                case 5:
                    gameObject.SetActive(false);
                    GameUI.Instance.Dialog
						.Show("Dialog_GameOver")
						.SendData(null);
                    break;
            }
        }

        public void StartAnimation()
        {
            _animator.Play("zombie_transfer");
        }

        public void StopAnimation()
        {
            _animator.Play("none");
        }

        public bool IsRunning()
        {
            // Play takes effect on the animator's next update, so IsRunning can still return true
            // right after StopAnimation.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("none"))
                return false;
            return true;
        }
    }
}
