/*
 * Implements three skills for the plant giant boss, each deriving from BossSkillSettingBase, plus
 * a fan-shaped range test and a serialized per-stage data record. Venom spit picks a random point
 * near the main player, snaps it to the navmesh and fires a pooled projectile; the projectile's
 * destroy callback spawns a damaging pool. Vine summon moves a subset of scene vines to the front
 * of the array, raises them and runs a countdown in OnUpdate_SkillCasting until they are hidden
 * again. Slap swaps the inherited _director for a random timeline each time GetDirector is called.
 */
using SF;
using UnityEngine;

using UnityEngine.Playables;
using UnityEngine.AI;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Serialized venom spit settings; both damage values are multiplied by
    /// ZombieService.GetDamageMultiplier() when used, not when stored.
    /// </summary>
    [System.Serializable]
    public class Boss_PlantGiant_SkillSetting_VenomSpit : BossSkillSettingBase
    {
        // 吐毒
        // 生成一顆毒彈射向玩家, 若毒彈射中地面會生成毒池

        [SerializeField] float _offsetRange = 1f;

        /// <summary>
        /// Base projectile damage and push-back force passed to IProjectile.SetDamage.
        /// </summary>
        [SerializeField] float _bulletDamage = 5f;
        [SerializeField] float _bulletPushBackForce = 1f;

        /// <summary>
        /// Radius and base damage given to the venom pool component when it spawns.
        /// </summary>
        [SerializeField] float _areaRadius = 2f;
        [SerializeField] float _areaDamage = 1f;

        [SerializeField] Transform _fireStartTrans;
        [SerializeField] string _hitGroundAudio;

        public override void ApplyAttack(IAttacker atker)
        {
            var player_position = CharacterService.GetMainPlayer().GetTransform().position;

            // 玩家座標 + 隨機範圍內的位置
            var range = _offsetRange;
            // Each axis is drawn separately from [-range, range], so the target lies in a square 2
            // * range wide around the player with the player's Y kept; with range 1 the offset can
            // be up to (±1, 0, ±1).
            var offsetX = UnityEngine.Random.Range(-range, range);
            var offsetZ = UnityEngine.Random.Range(-range, range);
            var pos     = player_position + new Vector3(offsetX, 0f, offsetZ);
            // A search distance of float.MaxValue snaps to the nearest navmesh point anywhere; if
            // SamplePosition finds none, nothing is fired.
            if (NavMesh.SamplePosition(pos, out var _navMeshHit, float.MaxValue, NavMesh.AllAreas))
            {
                var venomBomb = PureSingleton<SAssetsManager>.Instance.Instantiate("Assets/_GameAssets/Groups/Item/ItemPrefabs/Prefab_Item_Weapon_Range_VenomBomb.prefab");
                if (venomBomb.TryGetComponent<IProjectile>(out var _projectile))
                {
                    // The callback captures the unsnapped offset point pos, so the pool is placed
                    // there rather than at the navmesh hit the bullet flies to.
                    var _destroyCallback = new System.Action(() =>
                    {
                        CreateVenomPool(atker, pos);
                    });
                    // The shot starts at _fireStartTrans, which must be assigned in the inspector.
                    _projectile.SetProjectile(atker, _fireStartTrans.position, _navMeshHit.position);
                    _projectile.SetDamage(_bulletDamage * ZombieService.GetDamageMultiplier(), _bulletPushBackForce);
                    // The pool exists only if the projectile invokes the callback passed as the
                    // second argument.
                    _projectile.FireProjectile(null, _destroyCallback);
                }
            }
        }
        /// <summary>
        /// Spawns the pool prefab, plays the hit sound at the impact point, moves the pool there
        /// and initializes radius and scaled damage.
        /// </summary>
        private void CreateVenomPool(IAttacker atker, Vector3 pos)
        {
            var prefabPath = "Prefab_Area_VenomPool.prefab";
            var _venomPoolObj = PureSingleton<SAssetsManager>.Instance.Instantiate(prefabPath);

            Sound.SoundPlayer.PlayOneShot(_hitGroundAudio, pos);

            _venomPoolObj.transform.position = pos;

            if (_venomPoolObj.TryGetComponent<AreaBehaviour_VenomPool>(out var _venomPool))
            {
                _venomPool.Init(_areaRadius, _areaDamage * ZombieService.GetDamageMultiplier());
            }

            // Only a BossController_PlantGiant attacker gets the pool registered through
            // AddVenomPool.
            if (atker is BossController_PlantGiant boss)
            {
                boss.AddVenomPool(_venomPoolObj);
            }
        }
    }

    /// <summary>
    /// Vine summon settings; _currentVine is non-null only while summoned vines are active, which
    /// gates the per-frame update.
    /// </summary>
    [System.Serializable]
    public class Boss_PlantGiant_SkillSetting_SommonVine : BossSkillSettingBase
    {
        // 地蔓
        [SerializeField] EvilVineBehaviour[] _vines;
        [SerializeField] float _vineExistTime = 8f;

        [SerializeField] float _whipDamage = 5f;
        [SerializeField] float _catchDamage = 3f;
        [SerializeField] int _minVineCount = 1;
        [SerializeField] int _maxVineCount = 3;
        [SerializeField] PlayableDirector _summonLoopDirector;
        [SerializeField] PlayableDirector _summonEndDirector;

        /// <summary>
        /// Vines raised by the last ApplyAttack; set back to null once they have all returned to
        /// normal.
        /// </summary>
        private EvilVineBehaviour[] _currentVine;

        /// <summary>
        /// Seconds left before the vines are told to hide; reset to _vineExistTime on every summon.
        /// </summary>
        private float _existCounter = 0;

        /// <summary>
        /// Counts down while vines are active; once the counter reaches zero it calls
        /// StopSummonVine every frame until that call clears _currentVine.
        /// </summary>
        public override void OnUpdate_SkillCasting()
        {
            if (_currentVine == null || _currentVine.Length == 0)
            {
                return;
            }

            if (_existCounter > 0)
            {
                _existCounter -= Time.deltaTime;
            }

            if (_existCounter <= 0)
            {
                StopSummonVine();
            }
        }

        public override void ApplyAttack(IAttacker atker)
        {
            var player_position = CharacterService.GetMainPlayer().GetTransform().position;

            // Integer Random.Range excludes the upper bound, so the +1 makes the count inclusive:
            // min 1 and max 3 give 1, 2 or 3 vines.
            var targetVines = new EvilVineBehaviour[UnityEngine.Random.Range(_minVineCount, _maxVineCount + 1)];

            // 挑選離玩家最近的藤蔓
            for (int i = 0; i < _vines.Length; i++)
            {
                // d1 is the distance of the vine that held slot i when the pass started; every
                // earlier-indexed j (up to the last slot) whose vine is farther than d1 swaps
                // places with slot i, reordering _vines in place.
                var d1 = Vector3.Distance(_vines[i].Position, player_position);
                for (int j = 0; j < _vines.Length - 1; j++)
                {
                    var d2 = Vector3.Distance(_vines[j].Position, player_position);
                    if (d2 > d1)
                    {
                        //switch
                        var temp = _vines[i];
                        _vines[i] = _vines[j];
                        _vines[j] = temp;
                    }
                }
            }

            // 選出距離最近的幾顆
            for (int i = 0; i < targetVines.Length; i++)
            {
                // Takes the first entries of the reordered array, so _vines must hold at least as
                // many vines as the chosen count.
                targetVines[i] = _vines[i];
            }

            // An empty selection is possible only when _minVineCount is 0; the skill then does
            // nothing.
            if (targetVines.Length == 0)
                return;

            _currentVine = targetVines;

            for (int i = 0; i < _currentVine.Length; i++)
            {
                _existCounter = _vineExistTime;

                _currentVine[i].SetDamage(_catchDamage, _whipDamage);
                _currentVine[i].VineSummon();
                // Stops the inherited skill director and starts the looping summon timeline; this
                // runs once per selected vine.
                _director.Stop();
                _summonLoopDirector.Play();
            }
        }

        /// <summary>
        /// Hides only vines that report IsNormal; the loop timeline ends and the end timeline plays
        /// only after every current vine is normal, otherwise the update loop retries next frame.
        /// </summary>
        private void StopSummonVine()
        {
            if (_currentVine == null)
                return;

            for (int i = 0; i < _currentVine.Length; i++)
            {
                if (_currentVine[i].IsNormal)
                {
                    _currentVine[i].VineHide();
                }
            }

            if (CheckAllVinesIsNormal())
            {
                _summonLoopDirector.Stop();
                _summonEndDirector.Play();
                _currentVine = null;
            }
        }

        /// <summary>
        /// Stops the skill director and hides every current vine regardless of IsNormal, then ends
        /// the summon at once.
        /// </summary>
        private void StopSummonVineImmediately()
        {
            _director.Stop();

            if (_currentVine == null)
            {
                return;
            }

            for (int i = 0; i < _currentVine.Length; i++)
            {
                _currentVine[i].VineHide();
            }

            _summonLoopDirector.Stop();
            _summonEndDirector.Play();
            _currentVine = null;
        }

        /// <summary>
        /// Requires a non-null _currentVine; an empty array counts as all normal.
        /// </summary>
        private bool CheckAllVinesIsNormal()
        {
            for (int i = 0; i < _currentVine.Length; i++)
            {
                if (_currentVine[i].IsNormal == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tries the graceful vine stop before the base skill stop runs.
        /// </summary>
        public override void Stop()
        {
            StopSummonVine();
            base.Stop();
        }

        public void StopImmediately()
        {
            StopSummonVineImmediately();
        }
    }

    [System.Serializable]
    public class Boss_PlantGiant_SkillSetting_Slap : BossSkillSettingBase
    {
        [System.Serializable]
        public class SlapSetting
        {
            public PlayableDirector _director;
        }

        [SerializeField] SlapSetting[] _settings;

        public float _damage;

        public float _power;

        public AttackEffectType _atkEffectType;

        /// <summary>
        /// Each call rerolls the slap, so two calls can return different directors.
        /// </summary>
        public override UnityEngine.Playables.PlayableDirector GetDirector()
        {
            PickSlapSetting();
            return _director;
        }

        private void PickSlapSetting()
        {
            // Integer Random.Range excludes the upper bound, so any index is valid, but _settings
            // needs at least one entry.
            int index = Random.Range(0, _settings.Length);
            _director = _settings[index]._director;
        }
    }

    /// <summary>
    /// Fan-shaped hit area measured from a transform, with an angle offset and a positional offset
    /// applied to the origin.
    /// </summary>
    [System.Serializable]
    public class FanSet
    {
        public float angleOffset;
        public Vector3 posOffset;

        public int angle = 80;
        public float maxRadius = 3.5f;
        public float minRadius = 3.5f;

        public bool InRange(Transform starter, Vector3 targetPos)
        {
            // The fan faces backward from the transform (negative forward) turned angleOffset
            // degrees about world up.
            var faceDir = Quaternion.AngleAxis(angleOffset, Vector3.up) * -starter.forward;
            return InFanRange(targetPos, starter, faceDir, minRadius, maxRadius, angle);
        }

        private bool InFanRange(Vector3 targetPos, Transform userTrans, Vector3 faceDir, float minRange, float maxRange, float viewAngle)
        {
            // Only the direction of forward matters because it is normalized; toTarget is measured
            // from the position shifted by posOffset in world space.
            var forward  = faceDir * maxRange;
            var toTarget = targetPos - (userTrans.position + posOffset);
            var dot      = Vector3.Dot(forward.normalized, toTarget.normalized);

            float deltaAngle = 0f;
            // When dot is 1 or above due to rounding, the angle stays 0 instead of passing a value
            // over 1 to Acos.
            if (dot < 1f)
            {
                deltaAngle = Mathf.Acos(dot) * Mathf.Rad2Deg;
            }

            // A target passes when it lies within half the view angle of the facing and between
            // min and max distance; angle 80 accepts up to 40 degrees either side.
            if (deltaAngle <= viewAngle / 2f && toTarget.magnitude <= maxRange && toTarget.magnitude >= minRange)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Draws a ring sector outline with Gizmos, so it must run where Gizmos drawing is allowed.
        /// </summary>
        public static void DrawWireSemicircle(Vector3 origin, Vector3 direction, float minRadius, float maxRadius, int angle, Vector3 axis)
        {
            // Integer division halves the angle: 80 gives ±40, while 75 gives ±37.
            var leftDir  = Quaternion.AngleAxis(-angle / 2, axis) * direction;
            var rightDir = Quaternion.AngleAxis(angle / 2, axis) * direction;

            var outerPos = origin + leftDir * maxRadius;
            var innerPos = origin + leftDir * minRadius;

            if (angle != 360)
            {
                Gizmos.DrawLine(innerPos, outerPos);
            }

            // Arcs are built in 5-degree chords; angle 80 runs 16 steps reaching 75 degrees from
            // the left edge, and the segments after the loop close the gap to the right edge.
            int step = 5;
            for (int i = 0; i < angle / step; i++)
            {
                var dir = Quaternion.AngleAxis(step * i, axis) * leftDir;

                var prevOuter = outerPos;
                outerPos = origin + dir * maxRadius;
                Gizmos.DrawLine(prevOuter, outerPos);

                var prevInner = innerPos;
                innerPos = origin + dir * minRadius;
                Gizmos.DrawLine(prevInner, innerPos);
            }

            var lastOuter = outerPos;
            var lastInner = innerPos;
            outerPos = origin + rightDir * maxRadius;
            innerPos = origin + rightDir * minRadius;
            Gizmos.DrawLine(lastOuter, outerPos);
            Gizmos.DrawLine(lastInner, innerPos);

            // A full 360 circle has no radial edges to draw.
            if (angle != 360)
            {
                Gizmos.DrawLine(outerPos, innerPos);
            }
        }
    }

    [System.Serializable]
    public class PlantGiantBossStage
    {
        public int _maxHp;
        public int _initHp;
        public int _hpBotLimit;
        public string _deathAnim;
        public float _deathCrossFade;
        public string _deathPassTaskId;
        public string _deathPassQuestId;
        public int useSkillBundleIndex;
    }
}
