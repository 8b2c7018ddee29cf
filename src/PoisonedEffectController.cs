using Undying.GameCharacter.Player;
using UnityEngine;

/// <summary>
/// Keeps the particle effect in step with the player's poisoned state, each physics step.
/// </summary>
public class PoisonedEffectController : MonoBehaviour
{
    [SerializeField] 
    private ParticleSystem particle;

    [SerializeField] 
    private GameObject playerObj;
    IPlayer _player;
    // Start is called before the first frame update
    void Start()
    {
        _player = playerObj.GetComponent<IPlayer>();
    }

    // Update is called once per frame
    void FixedUpdate()
    {
        if (_player.IsPoisoned)
        {
            // Play and Stop are called only when the state changes, so the particles don't
            // restart.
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
