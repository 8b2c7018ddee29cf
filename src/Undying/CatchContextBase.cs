using UnityEngine;

namespace Undying
{
    /// <summary>
    /// One catch of a target by a catcher. CatchStart tells both sides; while it runs the catcher
    /// updates it; an exit animator (pushing free, exploding) starts the exit, and once that
    /// animation has finished the catch ends and both sides are told.
    /// </summary>
    public abstract class CatchContextBase
    {
        public float startTime;

        public ICatcher Catcher { get; set; }

        public ICatcherTarget CatcherTarget { get; set; }

        public ICatchExitAnimator CatchExitAnimator { get; private set; }

        public bool Exiting { get; private set; }

        public bool Ended { get; private set; }

        public virtual void CatchStart()
        {
            startTime = Time.time;
            Exiting = false;
            Ended = false;
            Catcher?.OnCatchStart(this);
            CatcherTarget?.OnCatchStart(this);
        }

        public virtual void CatchUpdate(float deltaTime)
        {
            if (Ended)
            {
                return;
            }
            if (!Exiting)
            {
                return;
            }
            CatchExitAnimator?.Update(deltaTime);
            if (CatchExitAnimator == null || CatchExitAnimator.Finished)
            {
                CatchEnd();
            }
        }

        public virtual void CatchEnd()
        {
            if (Ended)
            {
                return;
            }
            Ended = true;
            Catcher?.OnCatchEnd();
            CatcherTarget?.OnCatchEnd();
        }

        /// <summary>
        /// The animator is played by the caller; the catch ends when it has finished.
        /// </summary>
        public void AddCatchExitAnimator(ICatchExitAnimator animator)
        {
            CatchExitAnimator = animator;
            if (!Exiting)
            {
                CatchStartExit();
            }
        }

        protected virtual void CatchStartExit()
        {
            Exiting = true;
            Catcher?.OnCatchStartExit();
            CatcherTarget?.OnCatchStartExit();
        }
    }
}
