using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undying
{
    public class CardButtonEvents : MonoBehaviour, IPointerDownHandler
    {
        public FaceDownFaceUpCard._cardType _type;
        public Button _button;
        public Vector3 _targetPos;
        public Image Icon;

        /// <summary>
        /// Pressing the card submits through the GamePanel instance; the card's own type, button
        /// and position are not passed.
        /// </summary>
        public void OnPointerDown(PointerEventData data)
        {
            var current = GamePanel.GetInstance();
            current.SubmitCard();
        }
        
    }
}
