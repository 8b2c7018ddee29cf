/*
 * Switches a difficulty icon between its highlighted and normal visuals. In the highlighted state,
 * each side arrow shows only when the Selectable has a navigation neighbor on that side.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class DifficultSelectIcon : MonoBehaviour
{
    [SerializeField] private GameObject root_HighLight;
    [SerializeField] private GameObject root_Normal;
    [SerializeField] private Image image_leftArrow;
    [SerializeField] private Image image_rightArrow;
    [SerializeField] private UnityEngine.UI.Selectable selectable;

    public void SetHighLight(bool highlight)
    { 
        root_HighLight.SetActive(highlight);
        root_Normal.SetActive(!highlight);
        if(highlight)
        {
          image_leftArrow.enabled =  selectable.navigation.selectOnLeft != null;
          image_rightArrow.enabled = selectable.navigation.selectOnRight  != null;
        }
        else
        {
            // Both arrows are hidden whenever the icon is not highlighted.
            image_leftArrow.enabled = image_rightArrow.enabled = false;
        }
       
    }
}
