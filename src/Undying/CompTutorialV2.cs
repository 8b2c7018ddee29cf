/*
 * Shows the tutorial prompt set in _currentState while the main player stays in the trigger, and
 * closes it when they leave. On disable it closes the HUD only if the HUD still shows this prompt,
 * so another component's prompt is left open.
 */
using UnityEngine;

namespace Undying
{
    public class CompTutorialV2 : MonoBehaviour
    {
        [SerializeField] private HUD_Tutorial.TutorialType _currentState;
        
        [SerializeField] private LayerMask triggerLayers;

        private void OnTriggerStay(Collider other)
        {
            if (((1 << other.gameObject.layer) & triggerLayers.value) > 0)
            {
                if (!other.gameObject.TryGetComponent(out IMainPlayer _))
                {
                    return;
                }
                
                HUD_Tutorial.Instance.Show(_currentState);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (((1 << other.gameObject.layer) & triggerLayers.value) > 0)
            {
                if (!other.gameObject.TryGetComponent(out IMainPlayer _))
                {
                    return;
                }
                
                HUD_Tutorial.Instance.Close();
            }
        }

        private void OnDisable()
        {
            if (HUD_Tutorial.Instance._currentType == _currentState)
            {
                HUD_Tutorial.Instance.Close();
            }
        }
    }
}
