/*
 * Shows a notice object only on the first EANoticeInfo Awake of a game session, and defines a
 * serializable pair of task id and information term.
 */
using Undying;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Undying
{
    public class EANoticeInfo : MonoBehaviour
    {
        public GameObject NoticeRoot;

        private void Awake()
        {
            // The static flag is set on the first Awake, so later instances, for example after a
            // scene reload, keep the notice hidden.
            if (!EANoticeManager.HasShownNotice)
            {
                EANoticeManager.HasShownNotice = true;
                NoticeRoot.SetActive(true);
            }
            else
            {
                NoticeRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Resets the flag at subsystem registration, so each play session starts with the notice
        /// not yet shown.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Init() => EANoticeManager.HasShownNotice = false;
    }

    internal class EANoticeManager
    {
        public static bool HasShownNotice = false;
    }

    [System.Serializable]
    public class EndShowKeyInfo
    {
        [SerializeField] private string taskId;
        [SerializeField] private string informationTerm;

        public string TaskId
        {
            get => taskId;
            set => taskId = value;
        }

        public string InformationTerm
        {
            get => informationTerm;
            set => informationTerm = value;
        }
    }
}
