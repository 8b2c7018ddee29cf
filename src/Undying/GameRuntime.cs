/*
 * Scene-level runtime component that registers itself as the static instance, makes sure a
 * persistent DOTween host exists, and keeps the scene's canvases disabled until Active is called.
 * On destruction it destroys that DOTween host, disables behavior trees, clears the in-memory save
 * and clears the event bus. It also finds and caches the NPC and actor root objects on first use
 * and forwards the current level id.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using SF;
using Undying;
using UnityEngine.Playables;

namespace Undying
{
    public class GameRuntime : MonoBehaviour
    {
        [SerializeField] private bool active = true;

        public static GameRuntime Instance;

        /// <summary>
        /// Instance is set before the active check, so an inactive runtime still becomes the
        /// instance but skips all setup.
        /// </summary>
        protected void Awake()
        {
            Instance = this;

            if(!active) return;
                
            // Creates the DOTween host only when none exists and keeps it across scene loads;
            // OnDestroy destroys it again.
            if(DOTween.instance == null) 
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                DOTween.instance = go.AddComponent<DOTweenComponent>();
            }

            Deactive();
        }

        protected void OnDestroy()
        {
            if(!active) return;
                
            if (DOTween.instance != null)
            {
                Destroy(DOTween.instance.gameObject);
                DOTween.instance = null;
            }
            
            OnSceneEnd();
            Undying.Service.SaveService.ClearMemorySave();
            
            if(Undying.EventBus.EventBusSystem.Instance != null)
                Undying.EventBus.EventBusSystem.Instance.Clear();
            
            Instance = null;
        }

        public static string currentLevelId =>
            Undying.Service.LevelService.GetCurrentLevelId();

        /// <summary>
        /// Uses the serialized object when set; otherwise finds NPCLayer among the level scene's
        /// root objects and caches it. With no level scene it logs and returns null, and a failed
        /// lookup is tried again on the next access.
        /// </summary>
        public GameObject NpcLayer
        {
            get
            {
                if (npcLayer == null)
                {
                    var scene = Undying.Service.LevelService.FindLevelScene();
                    if(!scene.HasValue)
                    {
                        SLog.Error(nameof(GameRuntime),"not found levelScene !");
                        return null;
                    }
                    var go = Undying.Service.LevelService.FindRootNode(scene.Value, "NPCLayer");
                    npcLayer = go;
                }
                return npcLayer;
            }
        }

        [UnityEngine.Serialization.FormerlySerializedAs("_mainCamera")]
        public Camera mainCamera;
        
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("_npcLayer")] 
        private GameObject npcLayer;
        
        private UnityEngine.EventSystems.EventSystem _eventSystem;

        [SerializeField] private Canvas[] canvases;

        #region Actor
        private GameObject _actorNode;
        public GameObject ActorNode
        {
            get
            {
                if (_actorNode == null)
                {
                    _actorNode = SUtils.FindInSceneRootNode("Actors");
                }
                return _actorNode;
            }
        }
        #endregion

        private PlayableDirector _currentDirector;
        public void OnSceneEnd()
        {
            if (BehaviorManager.instance)
                BehaviorManager.instance.enabled = false;
        }

        public void Active()
        {
            foreach (var c in canvases)
            {
                c.enabled = true;
            }
        }

        public void Deactive()
        {
            foreach (var c in canvases)
            {
                c.enabled = false;
            }
        }

    }
}
