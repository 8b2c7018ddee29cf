/*
 * Makes a poisoned player cough at random intervals, checked on every physics step.
 */
using UnityEngine;
using Undying.GameCharacter.Player;

namespace Undying
{
    public class FogCoughController : MonoBehaviour
    {
        [SerializeField] private GameObject player;
        
        IPlayer _player;
        Cooldown _coughCooldown;

        private void Start()
        {
            _coughCooldown = new(24f);
            _player = player.GetComponent<IPlayer>();
        }

        private void FixedUpdate()
        {
            if (_player is not IPoisonable poisonable || !poisonable.Poisoned)
                return;
            if(!_coughCooldown.OverTime(Time.fixedDeltaTime))
                return;
            // 客户端重置Interval
            _coughCooldown.Interval = Random.Range(24, 48);
            _coughCooldown.EnterCooldown();
            _player.TryFogCough();
        }
    }
}
