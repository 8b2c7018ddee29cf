using UnityEngine;

namespace Undying.GameSystem
{
    /// <summary>
    /// A game system asset. Load registers it with SystemManager and calls OnLoad; once
    /// StartRunning has run, the manager's frames reach its update hooks, and the game-time
    /// drivers its per-sixty-tick hook. Unload calls OnUnload and takes it out again.
    /// </summary>
    public abstract class GameSystemBase : ScriptableObject
    {
        /// <summary>
        /// True while the system is loaded.
        /// </summary>
        protected bool loaded;
        private bool _isRunning;
        private bool _monoStarted;

        public string Name => name;

        /// <summary>
        /// True once the system has started running, until it is unloaded.
        /// </summary>
        protected bool started => _isRunning;

        public void Load()
        {
            if (loaded)
            {
                return;
            }

            loaded = true;
            _monoStarted = false;
            SystemManager.Register(this);
            OnLoad();
        }

        public void Unload()
        {
            if (!loaded)
            {
                return;
            }

            OnUnload();
            loaded = false;
            _isRunning = false;
            SystemManager.Unregister(this);
        }

        public void StartRunning()
        {
            if (!loaded || _isRunning)
            {
                return;
            }

            _isRunning = true;
            OnStartRunning();
        }

        /// <summary>
        /// The first frame after loading gives OnMonoStart once.
        /// </summary>
        internal void MonoStart()
        {
            if (_monoStarted)
            {
                return;
            }

            _monoStarted = true;
            OnMonoStart();
        }

        internal void PreUpdate()
        {
            if (_isRunning) OnPreUpdate();
        }

        internal void Update()
        {
            if (_isRunning) OnUpdate();
        }

        internal void FixedUpdate()
        {
            if (_isRunning) OnFixedUpdate();
        }

        internal void LateUpdate()
        {
            if (_isRunning) OnLateUpdate();
        }

        internal void DrawGUI()
        {
            OnDrawGUI();
        }

        internal void ApplicationQuit()
        {
            OnApplicationQuit();
        }

        public void UpdatePerSixtyTicks()
        {
            if (_isRunning) OnUpdatePerSixtyTick();
        }

        protected virtual void OnLoad()
        {
        }

        protected virtual void OnUnload()
        {
        }

        protected virtual void OnStartRunning()
        {
        }

        protected virtual void OnMonoStart()
        {
        }

        protected virtual void OnPreUpdate()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        protected virtual void OnFixedUpdate()
        {
        }

        protected virtual void OnLateUpdate()
        {
        }

        protected virtual void OnUpdatePerSixtyTick()
        {
        }

        protected virtual void OnDrawGUI()
        {
        }

        protected virtual void OnDrawGizmos()
        {
        }

        protected virtual void OnApplicationQuit()
        {
        }
    }
}
