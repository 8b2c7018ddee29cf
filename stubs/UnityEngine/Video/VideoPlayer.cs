// Stand-in for UnityEngine.Video: VideoPlayer plays a clip's length on the engine's frames (no picture), raising its prepare and loop-point events.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        bool hooked;

        public VideoClip clip { get; set; }
        bool isPrepared;
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public double length => clip == null ? 0d : clip.length;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public void Prepare()
        {
            if (clip == null || isPrepared) return;
            isPrepared = true;
            // Raised at once inside Prepare, while Unity prepares asynchronously and raises this
            // on a later frame.
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (clip == null) return;
            Prepare();
            isPlaying = true;
            Hook(true);
        }

        public void Pause()
        {
            isPlaying = false;
            Hook(false);
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            time = 0d;
            Hook(false);
        }

        void Hook(bool on)
        {
            if (on == hooked) return;
            hooked = on;
            if (on) StandIn.Engine.OnFrame += Tick;
            else StandIn.Engine.OnFrame -= Tick;
        }

        void Tick()
        {
            if (this == null)
            {
                Hook(false);
                return;
            }
            if (!isPlaying || !isActiveAndEnabled) return;
            time += Time.deltaTime;
            if (time < length) return;
            time = length;
            // Always stops at the end, since this stub has no isLooping to restart playback.
            isPlaying = false;
            Hook(false);
            loopPointReached?.Invoke(this);
        }
    }
}
