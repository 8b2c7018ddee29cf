/*
 * Plays a concrete footstep one-shot at this object's position when FootStep is invoked.
 */
using Undying.Sound;
using UnityEngine;

public class AnimationEventReceiver : MonoBehaviour
{
    private void FootStep()
    {
        SoundPlayer.PlayOneShot("event:/SFX/Footsteps/Concrete_steps",transform.position);
    }
}
