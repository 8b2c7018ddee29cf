/*
 * Runs a poison area that grows its model from zero to the collider radius when set up and shrinks
 * it back before hiding itself. Players entering the sphere trigger either re-enter an area buff
 * they already carry or receive a fresh damage buff. Each entering player is recorded in a list so
 * that Disable can send the matching exit to everyone still inside. Init must run first, because
 * it fixes the damage override and the radius that the trigger and the animations then use.
 */
using System.Collections;
using System.Collections.Generic;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class AreaBehaviour_VenomPool : MonoBehaviour
    {
        public string buffId = "VenomPoolBuff";

        [SerializeField] private SphereCollider _col;

        [SerializeField] private GameObject _model;

        [SerializeField] float _modelRadiusMultiplier;

        /// <summary>
        /// A value of -1, from Init's default, means the buff keeps its own damage, because the
        /// override in OnTriggerEnter only applies at zero or above.
        /// </summary>
        private float _damageValue;

        private void SetModelSize()
        {
            // The model scale is the collider radius times the multiplier, the same end size
            // IE_Show reaches; for example, radius 2 and multiplier 0.5 give scale 1.
            _model.transform.localScale = Vector3.one * (_col.radius * _modelRadiusMultiplier);
        }

        public void Init(float range = -1, float damage = -1)
        {
            _damageValue = damage;

            //毒池的SphereCollider也應在prefab組件內設好
            //所以不指定range就用prefab內的值
            if (range >= 0)
                _col.radius = range;

            // Grows the model from zero to the chosen radius over IE_Show's fixed 0.3 seconds.
            StartCoroutine(IE_Show(0, _col.radius));
        }

        List<IPlayer> _players = new List<IPlayer>();

        private void OnTriggerEnter(Collider other)
        {
            // An existing area buff is only told the player entered again; otherwise a new
            // instance is created, marked as entered, given one accumulated count and attached.
            if (other.gameObject.TryGetComponent<IPlayer>(out IPlayer player))
            {
                var buff = player.GetBuff(buffId);
                if (buff != null && buff is IAreaBuff)
                {
                    ((IAreaBuff)buff).EnterArea();
                }
                else
                {
                    var newBuff = BuffService.GetBuffInstance(buffId) as AreaDamageBuff;

                    if (_damageValue >= 0)
                        newBuff.damage = _damageValue;

                    newBuff.EnterArea();
                    newBuff.AddOneAccumulatedCount();
                    player.AddBuff(newBuff);
                }
                // The player is added on every enter, so one player can appear in the list more
                // than once.
                _players.Add(player);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.TryGetComponent<IPlayer>(out IPlayer player))
            {
                var buff = player.GetBuff(buffId);
                if (buff != null && buff is IAreaBuff)
                {
                    ((IAreaBuff)buff).ExitArea();
                }
                _players.Remove(player);
            }
        }

        public void Disable()
        {
            // The collider is switched off first; exits are then sent by hand to each recorded
            // player before the list is emptied.
            _col.enabled = false;
            
            foreach (var player in _players)
            {
                var buff = player.GetBuff(buffId);
                if (buff != null && buff is IAreaBuff)
                {
                    ((IAreaBuff)buff).ExitArea();
                }
            }
            _players.Clear();

            System.Action theCallback = () => { gameObject.SetActive(false); };
            // Shrinks from the current radius to zero, and only then deactivates the object
            // through the callback.
            StartCoroutine(IE_Show(_col.radius, 0, theCallback));
        }

        private IEnumerator IE_Show(float startRadius, float radius, System.Action callBack = null)
        {
            float currentRadius = startRadius;
            float targetRadius = radius;

            float time = 0.3f;
            // Each frame scales by the lerped radius; the final assignment after the loop makes
            // sure the exact target is reached even when the last frame overshoots the 0.3 second
            // mark.
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                float progress = t / time;
                var lerpValue = Mathf.Lerp(currentRadius, targetRadius, progress) * _modelRadiusMultiplier;
                _model.transform.localScale = Vector3.one * lerpValue;
                yield return null;
            }
            _model.transform.localScale = Vector3.one * targetRadius * _modelRadiusMultiplier;
            callBack?.Invoke();
        }
    }

}
