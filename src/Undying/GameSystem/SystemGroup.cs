using UnityEngine;

namespace Undying.GameSystem
{
    /// <summary>
    /// A system that loads, starts and unloads a list of systems with itself.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/SystemGroup")]
    public class SystemGroup : GameSystemBase
    {
        [SerializeField] private GameSystemBase[] systems;

        protected override void OnLoad()
        {
            foreach (var system in Systems)
            {
                system.Load();
            }
        }

        protected override void OnStartRunning()
        {
            foreach (var system in Systems)
            {
                system.StartRunning();
            }
        }

        /// <summary>
        /// Unloads in the reverse order of loading.
        /// </summary>
        protected override void OnUnload()
        {
            var list = Systems;
            for (int i = list.Length - 1; i >= 0; i--)
            {
                list[i].Unload();
            }
        }

        private GameSystemBase[] Systems => systems ?? System.Array.Empty<GameSystemBase>();
    }
}
