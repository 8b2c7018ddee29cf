/*
 * Wraps one VideoPlayer. SetVideo assigns a clip, keeps the two callbacks and starts preparing.
 * When preparation completes, the camera cr is enabled and the prepare callback runs. When the
 * clip reaches its loop point, the camera is disabled and the loop-point callback runs. Each
 * SetVideo replaces the earlier callbacks, and playback is not started here.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Undying
{
    public class VideoController : MonoBehaviour
    {
        private static VideoController _instance;
        public static VideoController Instance;

        public VideoPlayer player;
        [SerializeField]
        private Camera cr;
        private System.Action<VideoPlayer> callBack_prepare;
        private System.Action<VideoPlayer> callBack_loopPoint;
        void Awake()
        {
            Instance = this;
            player.prepareCompleted += Prepare;
            player.loopPointReached += LoopPointReached;
        }

        private void LoopPointReached(VideoPlayer source)
        {
            cr.enabled = false;
            if (callBack_loopPoint != null)
                callBack_loopPoint(source);
        }

        private void Prepare(VideoPlayer source)
        {
            cr.enabled = true;
            if (callBack_prepare != null)
                callBack_prepare(source);
        }

        public void SetVideo(VideoClip tempClip,System.Action<VideoPlayer> t_prepare, System.Action<VideoPlayer> t_loopPoint)
        {
            player.clip = tempClip;
            callBack_prepare = t_prepare;
            callBack_loopPoint = t_loopPoint;
            player.Prepare();
        }
    }
}
