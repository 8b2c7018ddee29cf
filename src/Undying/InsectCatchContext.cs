/*
 * Runs one insect catch on a target. A countdown drains faster the more insects are attached,
 * while the target fills a QTE counter by pressing the QTE input. CatchStart resets the counters,
 * subscribes to the input and spawns the QTE widget only when the target is the main player.
 * CatchUpdate receives the elapsed time. It ends the catch once no sub-catchers remain, and
 * otherwise updates the countdown, the widget, the sound parameters and each insect's explode
 * progress. CatchEnd drops the sound and unsubscribes the input handler added in CatchStart.
 * Catcher is cast to InsectCatchProxy, which holds the attached insects.
 */
using FMOD.Studio;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using UnityEngine.InputSystem;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using Undying.Service;
namespace Undying
{
    public sealed class InsectCatchContext : CatchContextBase
    {
        /// <summary>
        /// Becomes true once the countdown reaches 0; the clamp in CatchUpdate keeps the countdown
        /// from going negative.
        /// </summary>
        public bool ExplodeProgressFull => _explodeRemainTime <= 0;
        /// <summary>
        /// The == comparison works because each press is clamped to _targetCount, so 10 presses
        /// fill the counter exactly.
        /// </summary>
        public bool QTEProgressFull => _currentCount == _targetCount;
        
        private QTEBehaviour _qteBehaviour;
        private int _currentCount;
        private int _targetCount;
        private float _explodeRemainTime;
        private GameObject _catchProxy;

        private const float CatchProgressIncreaseSpeed = 0.2f;
        private const bool PrintLog = true;

        private Transform CatcherTransform;
        /// <summary>
        /// The full countdown. CatchUpdate subtracts deltaTime times the number of attached
        /// insects, so with 2 insects it drains twice as fast and the 10 passes in the time 5 would
        /// take.
        /// </summary>
        private float _explodeDuration = 10;
        private string insectName;

        public InsectCatchContext(ICatcher catcher, ICatcherTarget catcherTarget, Transform CatcherTransform)
        {
            Catcher = catcher;
            CatcherTarget = catcherTarget;
            this.CatcherTransform = CatcherTransform;
            // Used as the owner key of the looping sound, both when it is created and when it is
            // dropped in CatchEnd.
            insectName = CatcherTransform.name;
        }

        public override void CatchStart()
        {
            base.CatchStart();

            if (CatcherTarget is IMainPlayer)
            {
                // WaitForCompletion blocks until the Addressables prefab is instantiated, so the
                // widget exists before the first update.
                _qteBehaviour = Addressables.InstantiateAsync("Assets/_GameAssets/Groups/DefaultLocalGroup/QTE.prefab")
                    .WaitForCompletion().GetComponent<QTEBehaviour>();
            }

            _currentCount = 0;
            _targetCount = 10;
            _explodeRemainTime = _explodeDuration;

            // Removed again in CatchEnd, which keeps presses from counting after the catch ends.
            InputService.PlayerInput.MainPlayer.QTE.performed += OnQTEInputButton;

            catchSound = SoundService.CreateAndPlaySFXInstance(insectName, "event:/SFXV2/Zombie/InsectBloodSucking",
                CatcherTransform.position);
            Debug.Log("InsectCatchContext.CatchStart");
        }

        private EventInstance catchSound;

        public override void CatchUpdate(float deltaTime)
        {
            base.CatchUpdate(deltaTime);

            if (!Ended)
            {
                // Ends the catch when every insect has been removed, before any countdown math
                // runs.
                if ((Catcher as InsectCatchProxy).SubCatcherCount == 0)
                {
                    CatchEnd();
                    return;
                }

                // For example, 9.5 remaining with deltaTime 0.25 and 2 insects gives 9.0. The
                // clamp keeps the value within 0 and _explodeDuration.
                _explodeRemainTime = Mathf.Clamp(
                    _explodeRemainTime - deltaTime * (Catcher as InsectCatchProxy).SubCatcherCount, 0,
                    _explodeDuration);

                // Starts at 1 and falls to 0 at explosion, so 9.0 of 10 gives 0.9.
                var explodeProgress = _explodeRemainTime / _explodeDuration;
                if (_qteBehaviour)
                {
                    // Keeps the widget floating 2.5 units above the target as it moves.
                    _qteBehaviour.transform.position = CatcherTarget.Position + new Vector3(0, 2.5f, 0);
                    var qteProgress = (float)_currentCount / _targetCount;
                    _qteBehaviour.SetQTEProgress(qteProgress);
                    _qteBehaviour.SetCountDownProgress(explodeProgress);
                }

                // Threat rises from 0 to 1 as the countdown drains, so an explodeProgress of 0.9
                // gives 0.1.
                catchSound.setParameterByName("Threat", 1f - explodeProgress);
                catchSound.getParameterByName("Threat", out float value);
                PLAYBACK_STATE playbackState;
                catchSound.getPlaybackState(out playbackState);
                // Starts the sound whenever it is found stopped, and seeds Progress with the same
                // rising value as Threat.
                if (playbackState == PLAYBACK_STATE.STOPPED)
                {
                    catchSound.setParameterByName("Progress", 1f - explodeProgress);
                    catchSound.start();
                }

                var catchProxy = Catcher as InsectCatchProxy;
                if (catchProxy != null)
                {
                    foreach (var catcher in catchProxy.SubCatchers)
                    {
                        if (catcher.IsExist())
                        {
                            if (catcher is InsectBehaviour insect)
                            {
                                // Each insect still present receives the rising value: 0 at the
                                // start and 1 at explosion.
                                insect.SetExplodeProgress(1 - explodeProgress);
                            }
                        }
                    }
                }
            }
        }

        public override void CatchEnd()
        {
            SoundService.DropSFXInstance(insectName, "event:/SFXV2/Zombie/InsectBloodSucking");
            base.CatchEnd();
            InputService.PlayerInput.MainPlayer.QTE.performed -= OnQTEInputButton;
            // Releases this context's sound instance after the SFX entry keyed by insectName has
            // been dropped.
            catchSound.release();
            
            if (_qteBehaviour)
            {
                // Only the widget's game object is destroyed. Unity's bool check on _qteBehaviour
                // reports false afterwards.
                GameObject.Destroy(_qteBehaviour.gameObject);
            }

            if (_catchProxy)
            {
                GameObject.Destroy(_catchProxy);
                _catchProxy = null;
            }

            Debug.Log("InsectCatchContext.CatchEnd");
        }

        #region InsectCatchProxy

        public void AddCatcher(ICatcher catcher)
        {
            (Catcher as InsectCatchProxy).AddSubCatcher(catcher);
            // Attaching another insect resets the QTE counter, so the target's presses start over
            // from 0.
            _currentCount = 0;
        }

        public void RemoveCatcher(ICatcher catcher)
        {
            (Catcher as InsectCatchProxy).RemoveSubCatcher(catcher);
        }

        #endregion

        private void OnQTEInputButton(InputAction.CallbackContext context)
        {
            // A left mouse press while the pointer is over the HUD is ignored, so clicking UI does
            // not count toward the QTE.
            if (context.action.activeControl.displayName == "Left Button" && InputService.CheckMouseHoverHud())
            {
                return;
            }

            // Counts one press, capped at _targetCount.
            _currentCount = Mathf.Clamp(_currentCount + 1, 0, _targetCount);
        }
    }
}
