using System;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// Plays the effects of an interaction (hit sparks, dust) set for each effect type, at the
    /// effect's anchor or at this object.
    /// </summary>
    public class InteractEffectCtrl : MonoBehaviour
    {
        [Serializable]
        public class InteractEffect
        {
            public InteractEffectType type;
            public GameObject effectPrefab;
            public Transform anchor;
        }

        [SerializeField]
        private InteractEffect[] effects = Array.Empty<InteractEffect>();

        public void PlayInteractEffect(int type)
        {
            PlayInteractEffect((InteractEffectType)type);
        }

        public void PlayInteractEffect(InteractEffectType type)
        {
            foreach (var effect in effects)
            {
                if (effect == null || effect.type != type || effect.effectPrefab == null)
                {
                    continue;
                }
                var at = effect.anchor != null ? effect.anchor : transform;
                Instantiate(effect.effectPrefab, at.position, at.rotation);
            }
        }
    }
}
