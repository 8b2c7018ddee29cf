/*
 * Game system that serves FXService requests for hit effects and for effects by id. On load it
 * registers both implementations and builds a map from attack effect type to a row of the attack
 * effect table. CreateAttackFX looks up that row, picks the effect name for the kind of target
 * hit, and spawns it through GameSpawn at the hit point. CreateAnyFX spawns an effect by id
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying.GameSystem;
using Undying.Service;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/FX/FXSystem")]
    public class FXSystem : GameSystemBase
    {
        [SerializeField] SF.SDataList attackEffectTableDataList;

        Dictionary<int, AttackEffectTableData> _recordMap = new Dictionary<int, AttackEffectTableData>();


        protected override void OnLoad()
        {
            RegistServiceImpl();
            InitRecordMap();
        }

        void RegistServiceImpl()
        {
            FXService.CreateAtkFXImpl = CreateAttackFX;
            FXService.CreateAnyFXImpl = CreateAnyFX;
        }

        void CreateAttackFX(AttackEffectType attackEffectType, AttackTargetType attackTargetType, Vector3 hitPos, Vector3 dir,
            Transform attachTarget)
        {
            var fxName = GetFX(attackEffectType, attackTargetType);
            // FX
            if (fxName == null || GameSpawn.Instance == null) return;
            var fx = GameSpawn.Instance.GetFX(fxName);
            if (fx == null) return;
            fx.transform.position = hitPos;
            // A zero direction leaves the spawned rotation as it is; an attach target becomes the
            // effect's parent, so the effect moves with it.
            if (dir != Vector3.zero)
                fx.transform.forward = dir;
            if (attachTarget != null)
                fx.transform.SetParent(attachTarget);
            fx.Play();
        }

        GameObject CreateAnyFX(string id, Vector3 pos, Transform attachTarget)
        {
            if (GameSpawn.Instance == null) return null;
            var fx = GameSpawn.Instance.GetFX(id);
            if (fx == null) return null;
            fx.transform.position = pos;
            if (attachTarget != null)
                fx.transform.SetParent(attachTarget);
            fx.Play();
            // Returns the spawned GameObject, or null when there is no spawner or no effect for
            // the id.
            return fx.gameObject;
        }

        void InitRecordMap()
        {
            _recordMap.Clear();
            for (var i = 0; i < attackEffectTableDataList.Count; i++)
            {
                var data = attackEffectTableDataList.Get<AttackEffectTableData>(i);
                // Dictionary.Add throws if two rows share an AttackEffectType, so the table must
                // hold each type at most once.
                _recordMap.Add((int)data.AttackEffectType, data);
            }
        }

        string GetFX(AttackEffectType attackEffectType, AttackTargetType attackTargetType)
        {
            if (_recordMap == null) InitRecordMap();
            // The indexer throws KeyNotFoundException for an effect type that has no row in the
            // table.
            var data = _recordMap[(int)attackEffectType];
            // Wood targets and traps use the Wood effect, and stone uses Stone. Thing and
            // ZombieLike use Harmony. Humans, Cody and bosses get Human, and zombies get Zombie,
            // but only when blood is enabled in the game settings; otherwise they get Harmony.
            // None and unlisted types return null, so CreateAttackFX spawns nothing.
            switch (attackTargetType)
            {
                case AttackTargetType.SmallAnimal_Wood:
                case AttackTargetType.BigAnimal_Wood:
                case AttackTargetType.Plant_Move_Wood:
                case AttackTargetType.Plant_MeleeAtk_Wood:
                case AttackTargetType.Plant_MeleeAtk_Trap:
                case AttackTargetType.Plant_Shake_Trap:
                    return data.Wood;
                case AttackTargetType.Stone:
                    return data.Stone;
                case AttackTargetType.Thing:
                    return data.Harmony;
                case AttackTargetType.Human_Enemy:
                case AttackTargetType.Human_Cody:
                case AttackTargetType.Boss:
                    return SingletonData.GameSetting._enableBlood ? data.Human : data.Harmony;
                case AttackTargetType.ZombieLike:
                    return data.Harmony;
                case AttackTargetType.Zombie_Normal:
                case AttackTargetType.Zombie_Mad:
                case AttackTargetType.Zombie_ConfusedIn:
                case AttackTargetType.Zombie_ConfusedOut:
                    return SingletonData.GameSetting._enableBlood ? data.Zombie : data.Harmony;

                case AttackTargetType.None:
                default:
                    return null;
            }
        }
    }
}
