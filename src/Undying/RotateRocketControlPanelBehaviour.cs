/*
 * The rocket's control panel, exposed as an interaction target. It provides the rocket and three
 * localization terms: the title, plus separate get-in and get-off prompts.
 * RotateRocketControlPanelInteract picks between the two prompts by whether the rocket is running.
 */
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using UnityEngine;
using Undying.Interaction;

namespace Undying
{
    public class RotateRocketControlPanelBehaviour : MonoBehaviour, IInteractTarget
    {
        [SerializeField]
        RotateRocketBehaviour rotateRocket;
        [SerializeField]
        string titleTerm;
        [SerializeField]
        string getInInteractTerm;
        [SerializeField]
        string getOffInteractTerm;

        /// <summary>
        /// Always available, because the same panel both starts and ends the ride.
        /// </summary>
        public bool Available => true;
        
        public float InteractDistance => 10f;
        
        public int Priority => 0;
        
        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }
        
        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }
        
        public bool TryCast<T>(out T target) where T : class
        {
            target =  null;
            return false;
        }

        public RotateRocketBehaviour RotateRocket => rotateRocket;
        public string GetInInteractTerm => getInInteractTerm;
        public string GetOffInteractTerm => getOffInteractTerm;
    }
}
