namespace Undying
{
    /// <summary>
    /// A step of loading, run by the preloader: started once, updated each frame until it says
    /// it is done, then finished. Its weight is its share of the whole loading, its progress
    /// runs from 0 to 1.
    /// </summary>
    public interface ILoadingTask
    {
        void OnStart();

        /// <summary>
        /// True once the step is done.
        /// </summary>
        bool OnUpdate();

        void OnFinished();

        float GetWeight();

        float GetProgress();
    }
}
