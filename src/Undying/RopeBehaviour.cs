/*
 * Interaction target for a rope that is always available. It exposes a destination level id, a
 * spawn point name, start and end transforms and an interact id for other code to read. Its dialog
 * title is the translation of interactTitleTerm.
 */
using System.Collections.Generic;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class RopeBehaviour : MonoBehaviour, IInteractTarget
    {
        [field: SerializeField]
        private string targetLevelId;

        [field: SerializeField]
        private string targetSpawnPoint;

        [field: SerializeField]
        private string interactTitleTerm;

        /// <summary>
        /// Public endpoints of the rope, set in the inspector.
        /// </summary>
        [SerializeField]
        public Transform endPoint;

        [SerializeField]
        public Transform startPoint;

        #region IInteractTarget

        [SerializeField]
        private string interactId;

        

        public bool Available => true;


        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            // Translates the inspector-set term on each call.
            return LanguageService.GetTranslation(interactTitleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        #endregion

        /// <summary>
        /// Builds a new two-entry list on every read, so changes made to the returned list are not
        /// kept.
        /// </summary>
        private List<string> InteractIdList => new List<string>{
            "InteractData_Common_IntoDoorway",
            "InteractData_Common_Treehouse_Enter"
            };

        /// <summary>
        /// Read-only accessors for the serialized destination and interact id.
        /// </summary>
        public string TargetLevelId => targetLevelId;

        public string TargetSpawnPoint => targetSpawnPoint;

        public string InteractId => interactId;
    }
}
