/*
 * On Start, stores the Camera on this GameObject, if there is one, as UIService.CameraCache. The
 * last such object to start wins.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
    public class UICameraRegister : MonoBehaviour
    {
        private void Start()
        {
            if(TryGetComponent<Camera>(out var cam))
            {
                Undying.Service.UIService.CameraCache = cam;
            }
        }      
    }
}
