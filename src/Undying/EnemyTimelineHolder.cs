/*
 * Wraps one timeline player that has one asset for each enemy body type and is labelled by a
 * serialized title. InitAsset picks the asset and binds the animator, and PlayAsset and Stop then
 * drive that player.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Timeline;

namespace Undying
{
    public class EnemyTimelineHolder : MonoBehaviour
    {
        [SerializeField] private string _title;
        [SerializeField] private TimelineAnimationPlayerV2 _currentPlayer;

        [SerializeField] private TimelineAsset[] _assets;

        public string GetTitle => _title;

        public void InitAsset(EnemyBodyType bodyType, Animator animator)
        {
            // The body type's integer value indexes _assets, so the array order must follow the
            // enum. For example, value 2 selects the third asset, and a value past the end of the
            // array throws.
            var asset = _assets[(int) bodyType];
            _currentPlayer.Director.playableAsset = asset;
            foreach (var VARIABLE in asset.GetOutputTracks())
            {
                // The animator is bound only to output tracks named exactly "Character"; all other
                // tracks keep their existing bindings.
                if (VARIABLE.name.Equals("Character"))
                {
                    _currentPlayer.Director.SetGenericBinding(VARIABLE, animator);
                }
            }
        }

        public async Task PlayAsset()
        {
            await _currentPlayer.Play();
        }

        public void Stop()
        {
            if (_currentPlayer.Playing)
            {
                _currentPlayer.Stop();
            }
        }
    }
}
