/*
 * Drives a four-stage particle effect. Start plays first and then hands over to hold. Stop
 * switches to the end particles, and fade plays the fade particles and deactivates the object when
 * they finish. Each entry point first stops the running start-to-hold coroutine, so hold cannot
 * begin after a stop or fade.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace Undying
{
    public class FXController : MonoBehaviour
    {
        [SerializeField] ParticleSystem particle_Start;
        [SerializeField] ParticleSystem particle_Hold;
        [SerializeField] ParticleSystem particle_End;
        [SerializeField] ParticleSystem particle_Fade;

        Coroutine coroutine;

        public void Play_StartToHold()
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
            coroutine = StartCoroutine(IE_StartToHold());
        }

        public void Play_Stop()
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
            particle_Start.Stop();
            particle_Hold.Stop();
            particle_End.Play();
        }

        public async void Play_Fade()
        {
            if (coroutine != null)
                StopCoroutine(coroutine);

            particle_End.Stop();
            particle_Start.Stop();
            particle_Hold.Stop();

            particle_Fade.Play();
            // Polls with Task.Yield until the fade particles stop playing, and only then hides the
            // GameObject.
            while (particle_Fade.isPlaying)
            {
                await Task.Yield();
            }

            gameObject.SetActive(false);
        }

        private IEnumerator IE_StartToHold()
        {
            particle_Start.Play();

            while (particle_Start.isPlaying)
            {
                yield return null;
            }

            particle_Hold.Play();
        }
    }
}
