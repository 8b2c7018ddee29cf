/*
 * Shows a QTE marker that follows a bound transform in UI space, with an icon chosen by QTE type
 * and two fill images that callers set. It hides itself whenever the game state is no longer QTE.
 * ShowQTE sets the binding and resets both fills before showing.
 */
using DG.Tweening;
using Undying.Service;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class HUD_QTE : HUDBase
    {
        [Header("图片")]
        [SerializeField] private Sprite zombieSprite;
        [SerializeField] private Sprite gatherSprite;

        [Header("引用")]
        [SerializeField]    GameObject root;
        [SerializeField]    Image mainIcon;
        [SerializeField]    Image image_progressInner;
        [SerializeField]    Image image_progressOutter;

        Transform bindTran;
        Vector3 offset;

        public void ShowQTE(Transform _bindTran, Vector3 _offset, QTEType qteType)
        {
            // A type that matches no case keeps the previous icon.
            switch (qteType)
            {
                case QTEType.Zombie:
                    mainIcon.sprite = zombieSprite;
                    break;
                case QTEType.GatherRobust:
                    mainIcon.sprite = gatherSprite;
                    break;
            }
            SetOuterProgress(1);
            SetInnerProgress(0);

            bindTran = _bindTran;
            offset = _offset;
            Show();
        }

        public void SetOuterProgress(float _progress)
        {
            // The fill is inverted, so progress 0.25 gives a fill of 0.75, and ShowQTE's value of
            // 1 leaves the outer ring empty.
            image_progressOutter.fillAmount = 1 - _progress;
        }

        public void SetInnerProgress(float _progress)
        {
            image_progressInner.fillAmount = _progress;
        }

        private void Update()
        {
            // The position is updated before the state check on every frame.
            updatePos();

            if (GameStateService.CurrentGameState != GameState.QTE)
            {
                Hide();
                
            }
        }

        private void updatePos()
        {
            // This is Unity's null check, so once the transform is destroyed the marker stops
            // following and keeps its last position.
            if (bindTran)
            {
                Vector3 _position = bindTran.position + offset;
                transform.localPosition = UIService.WorldToUIPoint(_position);
            }
        }
    }

}
