/*
 * Timeline asset that pairs a hit box behaviour with a melee weapon when the playable is created.
 * A TimelineWeaponBinder on the playing object takes precedence; otherwise the exposed weapon
 * reference is resolved through the graph. Either path can leave the weapon null, and then the
 * behaviour looks the weapon up from its attack unit when the clip plays.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Undying
{
    [System.Serializable]
    public class HitBoxActiveAsset : PlayableAsset
    {
        [SerializeField] private ExposedReference<GameObject> weaponGameObject;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
            var playable = ScriptPlayable<HitBoxActiveBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            AttackPlayableBehaviour.TempList.Add(behaviour);

            MeleeWeaponBehaviour weapon = null;

            if (go.TryGetComponent<TimelineWeaponBinder>(out var weaponBinder)) {
                weapon = weaponBinder.Weapon as MeleeWeaponBehaviour;
            } else {
                var weaponGo = weaponGameObject.Resolve(graph.GetResolver());

                if (weaponGo != null) {
                    weapon = weaponGo.GetComponent<MeleeWeaponBehaviour>();
                }
            }

            behaviour.SetWeapon(weapon);
            return playable;
        }
    }
}
