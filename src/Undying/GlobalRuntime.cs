/*
 * Creates one persistent GlobalRuntime object before the first scene loads, then sets the AI layer
 * names and a cancellation token that is cancelled when that object is destroyed. While enabled it
 * recomputes light probe tetrahedralization whenever Unity reports it is needed.
 */
using UnityEngine;
using System.Threading;
using SF;
using Undying;
using Cysharp.Threading.Tasks;

namespace Undying
{
    public class GlobalRuntime : MonoBehaviour
    {
        public static GlobalRuntime Instance;

        private static CancellationTokenSource _tokenSource;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Load()
        {
            // The token source is created in Awake, which runs during AddComponent below.
            _tokenSource = null;

            var go = new GameObject("GlobalRuntime");
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<GlobalRuntime>();

            GraphicsSettingPage.SaveQualitySettings();
        }

        /// <summary>
        /// Reads the source made in Awake; OnDestroy cancels it, so work waiting on this token
        /// stops when the global object goes away.
        /// </summary>
        public static CancellationToken Token => _tokenSource.Token;

        protected void Awake()
        {
            AIHelper.LayerPlayer = "Character";
            AIHelper.LayerInteraction = "Interact";
            AIHelper.LayerEnemy = "Enemy";

            AIHelper.LayerSearchTarget = "HumanTarget";

            _tokenSource = new CancellationTokenSource();
        }
        private void OnDestroy()
        {
            _tokenSource?.Cancel();
        }


        private void LightProbesTetrahedralize()
        {
            Debug.Log("[probe] Tetrahedralization Start");
            LightProbes.Tetrahedralize();
        }

        private void OnEnable()
        {
            Debug.Log("[probe] add event");
            // Recomputes tetrahedralization on demand, for example after scenes with light probes
            // are loaded or unloaded.
            LightProbes.needsRetetrahedralization += NeedsTetrahedralization;
            LightProbes.tetrahedralizationCompleted += TetrahedralizationCompleted;
        }

        private void OnDisable()
        {
            Debug.Log("[probe] remove event");
            LightProbes.needsRetetrahedralization -= NeedsTetrahedralization;
            LightProbes.tetrahedralizationCompleted -= TetrahedralizationCompleted;
        }

        private void TetrahedralizationCompleted()
        {
            Debug.Log("[probe] Tetrahedralization Completed!");
        }

        private void NeedsTetrahedralization()
        {
            Debug.Log($"[probe] Calling NeedsTetrahedralization");
            LightProbes.Tetrahedralize();
        }
    }

}
