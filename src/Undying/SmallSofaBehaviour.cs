/*
 * Sofa interaction target that is available only while a main player exists and is of member type
 * Antling. It exposes an anchor transform and a public CodyOnSofa flag, which this class never
 * reads or writes.
 */
using UnityEngine;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class SmallSofaBehaviour :  MonoBehaviour, IInteractTarget
    {
        [SerializeField]
        private Transform anchor;

        #region IInteractTarget
        public bool Available
        {
            get
            {
                var player = CharacterService.GetMainPlayer();
                if (player == null)
                {
                    return false;
                }

                return player.GetMemberType() == MemberType.Antling;
            }
        }

        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return string.Empty;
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
        /// Inspector-set transform exposed for other code to use as the sofa position.
        /// </summary>
        public Transform Anchor => anchor;
        public bool CodyOnSofa;
    }
}
