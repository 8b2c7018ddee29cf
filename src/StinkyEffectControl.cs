/*
 * Keeps a particle system playing exactly while the IPlayer on playerObj reports IsStinky, checked
 * every physics step.
 */
using Undying.GameCharacter.Player;
using UnityEngine;

public class StinkyEffectControl : MonoBehaviour
{
    [SerializeField] private ParticleSystem particle;
    [SerializeField] private GameObject playerObj;

    private IPlayer _player;
    void Start()
    {
        _player = playerObj.GetComponent<IPlayer>();
    }

    void FixedUpdate()
    {
        if (_player.IsStinky)
        {
            // Play and Stop are called only on a change, so a running effect is not restarted each
            // step.
            if (!particle.isPlaying)
            {
                particle.Play();
            }
        }
        else
        {
            if (particle.isPlaying)
            {
                particle.Stop();
            }
        }
    }
}
