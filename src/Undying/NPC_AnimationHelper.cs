/*
 * Alternates an Animator between a default clip and a clip picked at random from a list,
 * cross-fading over a fixed time and waiting a random interval, drawn between the two components
 * of _intervals, between switches.
 */
using UnityEngine;

namespace Undying
{
    public class NPC_AnimationHelper : MonoBehaviour
    {
        [SerializeField]private Animator _animator;
        [SerializeField] private string _animDefaultAnim;
        [SerializeField]  private string[] _animNames;
        [SerializeField] private Vector2 _intervals;
        [SerializeField] private float crossFadeSerializeTime = 0.2f;
        float timeCount;
        bool inDefaultAnim = true;
        [SerializeField]private string _currentAnim;
        private void Update()
        {
            // timeCount starts at zero, so the first Update immediately leaves the default clip
            // for a random one.
            timeCount -= Time.deltaTime;
            if (timeCount <= 0f)
            {
                if (inDefaultAnim)
                {
                    // The integer overload of Random.Range excludes its maximum, so every index
                    // falls inside _animNames.
                    int index = UnityEngine.Random.Range(0, _animNames.Length);
                    string clip = _animNames[index];
                    // When the pick equals the current clip, no new interval is set, so on the
                    // next frame the timer is still expired and the default clip plays at once.
                    if (clip != _currentAnim)
                    {
                        _currentAnim = clip;
                        _animator.CrossFadeInFixedTime(clip, crossFadeSerializeTime);
                        timeCount = UnityEngine.Random.Range(_intervals.x, _intervals.y);
                    }
                    
                    inDefaultAnim = false;
                    return;
                }
                _currentAnim = _animDefaultAnim;
                _animator.CrossFadeInFixedTime(_currentAnim, crossFadeSerializeTime);
                timeCount = UnityEngine.Random.Range(_intervals.x, _intervals.y);
                inDefaultAnim = true;
            }
        }
    }
}
