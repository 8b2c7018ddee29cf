using UnityEngine;
using UnityEngine.EventSystems;

namespace Undying
{
    /// <summary>
    /// A card in the player's hand of the card game: selecting it makes it the panel's current
    /// card, and clicking it plays it.
    /// </summary>
    public class HandCardClickEvents : MonoBehaviour, ISelectHandler, IPointerClickHandler
    {
        [SerializeField] private FaceDownFaceUpCard._cardType type;

        public FaceDownFaceUpCard._cardType Type => type;

        public void OnSelect(BaseEventData eventData)
        {
            var panel = GamePanel.GetInstance();
            if (panel != null)
            {
                panel._currentSelectCard = transform;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            var panel = GamePanel.GetInstance();
            if (panel != null)
            {
                panel._currentSelectCard = transform;
                panel.SubmitCard();
            }
        }
    }
}
